/*
 * Renders a 99Food order's pending customer requests, its cash confirmation and its order details
 * straight into a render tree, and sends the operator's answers through IFood99ApiService.
 * BuildRenderTree decides from the order's state which blocks appear. The RenderRequest,
 * RenderButton and RenderDetail helpers each emit one block inside its own region. Clicking a
 * button runs AnswerAsync, AnswerRefundAsync or ConfirmCashAsync, which ask for confirmation or a
 * reason when needed, call the service and report the outcome as a toast. The shared busy flag is
 * raised for the length of each service call, and every button rendered while it is set is
 * disabled.
 */
using RalriVan.Models;
using RalriVan.Services.Food99.Interfaces;
using RalriVan.Services.Notification.Interfaces;
using RalriVan.Shared.Enums;
using RalriVan.Shared.Models.Order;
using RalriVan.Shared.Rules;
using RalriVan.Utilities;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Syncfusion.Blazor.Buttons;

namespace RalriVan.Components.Shared;

/// <summary>
/// Detalhe operacional de um pedido da 99Food, para aparecer inline na linha
/// do pedido. Mostra os pedidos de cancelamento e de reembolso do cliente com
/// as ações de aceitar e recusar, a confirmação do dinheiro recebido do
/// entregador e, fora do modo <see cref="Compact"/>, os dados do pedido:
/// identificação, entrega, códigos, talher, contato, previsão e entregador.
/// </summary>
public class Food99OrderInfo : ComponentBase
{
    /// <summary>
    /// Added as a valueless attribute to every rendered element, which is how Blazor's CSS
    /// isolation matches this component's scoped styles.
    /// </summary>
    private const string ScopeId = "b-dpkcv6mnqz";

    /// <summary>
    /// True while a service call is in flight, and RenderButton passes it as Disabled. The click
    /// callbacks are created against this component, so Blazor re-renders after the handler first
    /// awaits and again when it finishes. The buttons therefore grey out during the call and come
    /// back afterwards.
    /// </summary>
    private bool busy;

    /// <summary>
    /// Captured from the ReasonDialog rendered at the top of BuildRenderTree. AnswerRefundAsync
    /// uses it to ask for a refusal reason, so it is only set after the first render.
    /// </summary>
    private ReasonDialog? reasonDialog;

    [Inject] private IToastService Toast { get; set; } = null!;

    [Inject] private IFood99ApiService Food99Service { get; set; } = null!;

    /// <summary>Pedido com <see cref="OrderResponse.Source"/> <c>Food99</c>.</summary>
    [Parameter, EditorRequired] public OrderResponse Order { get; set; } = null!;

    /// <summary>Só o essencial: pedidos do cliente, dinheiro e entregador.</summary>
    [Parameter] public bool Compact { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // The dialog is rendered before the source check, so the reference exists whatever the
        // order is. For any source other than Food99, nothing else is emitted.
        builder.OpenComponent<ReasonDialog>(0);
        builder.AddComponentReferenceCapture(1, value => reasonDialog = (ReasonDialog)value);
        builder.CloseComponent();

        if (Order.Source != OrderSource.Food99)
        {
            return;
        }

        // Each top-level block has its own fixed sequence number, and the helpers wrap their
        // content in regions, so Blazor's diff keeps the blocks apart as they appear and
        // disappear.
        if (OrderDisplay.AwaitsFood99CancellationAnswer(Order))
        {
            // Cancellation and refund cards can both show at once. Each card gets its own answer
            // handler, which receives true for Aceitar and false for Recusar.
            RenderRequest(builder, 2, "Cliente pediu cancelamento", Order.Food99CancelApplyReason, AnswerAsync);
        }

        if (OrderDisplay.AwaitsFood99RefundAnswer(Order))
        {
            RenderRequest(builder, 3, "Cliente pediu reembolso", Order.Food99RefundApplyReason, AnswerRefundAsync);
        }

        if (OrderDisplay.NeedsFood99CashConfirmation(Order))
        {
            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "class", "f99-cash");
            builder.AddAttribute(6, ScopeId);
            // The label is its own fragment, so its sequence numbers restart at 0. When
            // Food99ShopPaidMoney is null, the amount is left out and only the surrounding text
            // shows.
            RenderButton(builder, 7, "e-success e-small", ConfirmCashAsync, content =>
            {
                content.AddContent(0, "Recebi ");
                content.AddContent(1, Order.Food99ShopPaidMoney?.ToString("C", BrazilCulture.Value));
                content.AddContent(2, " do entregador");
            });
            builder.CloseElement();
        }

        // Compact mode stops after the requests and the cash block. It adds only the courier line,
        // and only when CourierText returns one, and it skips the full list of details.
        if (Compact)
        {
            var courier = Food99OrderDisplay.CourierText(Order);
            if (courier is not null)
            {
                builder.OpenElement(8, "p");
                builder.AddAttribute(9, "class", "f99-line");
                builder.AddAttribute(10, ScopeId);
                builder.AddContent(11, "99Food: ");
                builder.AddContent(12, courier);
                builder.CloseElement();
            }

            return;
        }

        // Each detail below is skipped when its source value is missing or blank, except Entrega.
        if (Order.Food99OrderIndex is int index)
        {
            RenderDetail(builder, 20, "Pedido 99Food:", "#" + index);
        }

        if (!string.IsNullOrWhiteSpace(Order.Food99OrderId))
        {
            RenderDetail(builder, 21, "ID 99Food:", Order.Food99OrderId);
        }

        // Entrega is always rendered. If DeliveryText returns null, the label appears with an
        // empty value.
        RenderDetail(builder, 22, "Entrega:", Food99OrderDisplay.DeliveryText(Order));

        if (!string.IsNullOrWhiteSpace(Order.Food99HandoverCode))
        {
            // The handover code needs both a non-blank code and a label from CodeLabel. With a
            // null label, the code is not shown at all.
            var codeLabel = Food99OrderDisplay.CodeLabel(Order);
            if (codeLabel is not null)
            {
                RenderDetail(builder, 23, codeLabel + ":", Order.Food99HandoverCode, strong: true);
            }
        }

        if (!string.IsNullOrWhiteSpace(Order.Food99Locator))
        {
            RenderDetail(builder, 24, "Localizador:", Order.Food99Locator, strong: true);
        }

        var cutlery = Food99OrderDisplay.CutleryText(Order);
        if (cutlery is not null)
        {
            RenderDetail(builder, 25, "Enviar talher:", cutlery, strong: true);
        }

        var contact = Food99OrderDisplay.ContactText(Order);
        if (contact is not null)
        {
            RenderDetail(builder, 26, "Contato do cliente:", contact);
        }

        if (Order.Food99ExpectedArrival is DateTimeOffset arrival)
        {
            // The offset is converted to the local time zone of the process running this code,
            // then formatted as day/month hour:minute.
            RenderDetail(builder, 27, "Previsão de entrega:", arrival.ToLocalTime().ToString("dd/MM HH:mm"));
        }

        var courierText = Food99OrderDisplay.CourierText(Order);
        if (courierText is not null)
        {
            RenderDetail(builder, 28, "Entregador 99:", courierText);
        }
    }

    /// <summary>
    /// Emits one request card holding a title, an optional reason and two buttons, all inside a
    /// region opened at the caller's sequence. This lets the inner numbering 0–18 repeat for a
    /// second card. A null or blank reason drops the span entirely.
    /// </summary>
    private void RenderRequest(
        RenderTreeBuilder builder,
        int sequence,
        string title,
        string? reason,
        Func<bool, Task> answer)
    {
        builder.OpenRegion(sequence);

        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "f99-request");
        builder.AddAttribute(2, ScopeId);

        builder.OpenElement(3, "div");
        builder.AddAttribute(4, "class", "f99-request-text");
        builder.AddAttribute(5, ScopeId);
        builder.OpenElement(6, "strong");
        builder.AddAttribute(7, ScopeId);
        builder.AddContent(8, title);
        builder.CloseElement();
        if (!string.IsNullOrWhiteSpace(reason))
        {
            builder.OpenElement(9, "span");
            builder.AddAttribute(10, ScopeId);
            builder.AddContent(11, reason);
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.AddMarkupContent(12, "\n");

        builder.OpenElement(13, "div");
        builder.AddAttribute(14, "class", "f99-request-actions");
        builder.AddAttribute(15, ScopeId);
        // Both buttons call the same handler and differ only in the flag it receives.
        RenderButton(builder, 16, "e-danger e-small", () => answer(true), content => content.AddContent(0, "Aceitar"));
        builder.AddMarkupContent(17, "\n");
        RenderButton(builder, 18, "e-outline e-small", () => answer(false), content => content.AddContent(0, "Recusar"));
        builder.CloseElement();

        builder.CloseElement();

        builder.CloseRegion();
    }

    /// <summary>
    /// Wraps one SfButton in a region at the given sequence. The busy flag is read at render time
    /// to set Disabled. The callback's receiver is this component, so the component re-renders
    /// around the click.
    /// </summary>
    private void RenderButton(
        RenderTreeBuilder builder,
        int sequence,
        string cssClass,
        Func<Task> onClick,
        RenderFragment content)
    {
        builder.OpenRegion(sequence);
        builder.OpenComponent<SfButton>(0);
        builder.AddComponentParameter(1, "CssClass", cssClass);
        builder.AddComponentParameter(2, "Disabled", busy);
        builder.AddComponentParameter(3, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, onClick));
        builder.AddComponentParameter(4, "ChildContent", content);
        builder.CloseComponent();
        builder.CloseRegion();
    }

    /// <summary>
    /// Renders a label/value pair as a detail-group div. With strong set, the value is wrapped in a
    /// strong element. The two branches use different sequence numbers (9–11 versus 12), so a
    /// switch between them is diffed as a replacement.
    /// </summary>
    private static void RenderDetail(
        RenderTreeBuilder builder,
        int sequence,
        string label,
        string? value,
        bool strong = false)
    {
        builder.OpenRegion(sequence);

        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "detail-group");
        builder.AddAttribute(2, ScopeId);

        builder.OpenElement(3, "label");
        builder.AddAttribute(4, ScopeId);
        builder.AddContent(5, label);
        builder.CloseElement();
        builder.AddMarkupContent(6, "\n");

        builder.OpenElement(7, "span");
        builder.AddAttribute(8, ScopeId);
        if (strong)
        {
            builder.OpenElement(9, "strong");
            builder.AddAttribute(10, ScopeId);
            builder.AddContent(11, value);
            builder.CloseElement();
        }
        else
        {
            builder.AddContent(12, value);
        }
        builder.CloseElement();

        builder.CloseElement();

        builder.CloseRegion();
    }

    /// <summary>
    /// Responde ao pedido de reembolso da 99. Aceitar pede confirmação;
    /// recusar pede a razão de uma lista fechada e manda o código escolhido.
    /// </summary>
    private async Task AnswerRefundAsync(bool agree)
    {
        // Stays null when accepting, because only a refusal carries a reason code.
        string? reasonId = null;

        if (agree)
        {
            if (!await Toast.ConfirmAsync(
                    "A 99Food vai devolver o valor ao cliente.",
                    "Aceitar reembolso",
                    "Aceitar",
                    "Voltar"))
            {
                return;
            }
        }
        else
        {
            // Every entry of Food99RefundReasons.All is offered as an Id/Label option. A null
            // result means the operator backed out, and nothing is sent.
            var chosen = await reasonDialog!.ChooseAsync(
                Food99RefundReasons.All.Select(r => new ReasonOption(r.Id, r.Label)).ToList(),
                "Recusar reembolso",
                "Recusar");

            if (chosen is null)
            {
                return;
            }

            reasonId = chosen.Code;
        }

        // The success toast text follows the answer given, and failures are reported inside
        // RunAsync.
        await RunAsync(
            () => Food99Service.AnswerRefundAsync(Order.Id, agree, reasonId),
            agree ? "Reembolso aceito." : "Reembolso recusado.");
    }

    private Task ConfirmCashAsync()
        => RunAsync(
            () => Food99Service.ConfirmCashAsync(Order.Id),
            "Dinheiro confirmado na 99Food.");

    /// <summary>
    /// Runs a service call returning ApiResult&lt;bool&gt;. On Success it shows the given message.
    /// Otherwise it shows the result's ErrorMessage, or a fixed text when that is null. Because
    /// busy is cleared in finally, an exception from the call still re-enables the buttons, though
    /// the exception itself propagates.
    /// </summary>
    private async Task RunAsync(Func<Task<ApiResult<bool>>> action, string success)
    {
        busy = true;
        try
        {
            var result = await action();

            if (result.Success)
            {
                Toast.Success(success);
            }
            else
            {
                Toast.Error(result.ErrorMessage
                            ?? "Não foi possível falar com o servidor da integração 99Food agora. Tente de novo.");
            }
        }
        finally
        {
            busy = false;
        }
    }

    /// <summary>
    /// Answers the cancellation request. Accepting asks for confirmation first, while refusing
    /// sends at once with no reason. The success text depends on the answer, so this method does
    /// not go through RunAsync's single message.
    /// </summary>
    private async Task AnswerAsync(bool agree)
    {
        if (agree
            && !await Toast.ConfirmAsync(
                "O pedido será cancelado na 99Food.",
                "Aceitar cancelamento",
                "Aceitar",
                "Voltar"))
        {
            return;
        }

        busy = true;
        try
        {
            var result = await Food99Service.AnswerCancellationAsync(Order.Id, agree);
            if (!result.Success)
            {
                Toast.Error(result.ErrorMessage
                            ?? "Não foi possível falar com o servidor da integração 99Food agora. Tente de novo.");
                return;
            }

            Toast.Success(agree
                ? "Cancelamento aceito. A 99Food vai cancelar o pedido."
                : "Cancelamento recusado. O pedido continua valendo.");
        }
        finally
        {
            busy = false;
        }
    }
}
