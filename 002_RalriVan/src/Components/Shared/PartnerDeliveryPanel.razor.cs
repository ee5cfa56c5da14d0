/*
 * Renders a partner delivery card for one order and handles its edit and refund requests.
 * BuildRenderTree reads the Delivery parameter and the private mode field to choose between the
 * info card with action buttons, the edit form and the refund form. The Start methods fill the
 * form fields and switch mode. The Save and Send methods go through RunAsync, which calls the
 * injected Uber service, shows a toast and passes the returned delivery to the parent through
 * DeliveryChanged. This component never assigns Delivery itself, so the card shows new data only
 * once the parent passes it back.
 */
using System.Linq.Expressions;
using RalriVan.Models;
using RalriVan.Services.Notification.Interfaces;
using RalriVan.Services.Offline;
using RalriVan.Services.Uber.Interfaces;
using RalriVan.Shared.Models.Delivery;
using RalriVan.Shared.Models.Uber;
using RalriVan.Shared.Rules;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Syncfusion.Blazor.Buttons;
using Syncfusion.Blazor.DropDowns;
using Syncfusion.Blazor.Inputs;

namespace RalriVan.Components.Shared;

/// <summary>
/// Card do delivery parceiro num pedido: corrida, entregador, links e ações.
/// Editar a entrega abre o formulário; reembolsar abre o seu (motivo, valor,
/// observação). Toda chamada cai na API da loja, que fala com a Uber.
/// </summary>
public class PartnerDeliveryPanel : ComponentBase
{
    /// <summary>
    /// View shows the info card with action buttons; Edit and Refund replace the buttons with the
    /// matching form, while the info lines above stay visible.
    /// </summary>
    private enum Mode { View, Edit, Refund }

    /// <summary>
    /// Added as a bare attribute, with no value, to each HTML element this class opens; Syncfusion
    /// components rendered here do not receive it.
    /// </summary>
    private const string Scope = "b-bgrox1i8sl";

    /// <summary>
    /// Starts as View; OnParametersSet sets it back to View when OrderId changes, so a form left
    /// open does not carry over to another order.
    /// </summary>
    private Mode mode;
    /// <summary>
    /// True only while RunAsync awaits the service; the Voltar and confirm buttons are rendered
    /// disabled while it is set.
    /// </summary>
    private bool busy;
    /// <summary>
    /// Edit and refund form fields, bound two-way to the inputs; StartEdit and StartRefund reset
    /// them before each form opens.
    /// </summary>
    private string? notes;
    private decimal? tipValue;
    private string? refundReason;
    private decimal? refundAmount;
    private string? refundNotes;
    /// <summary>
    /// The last OrderId seen by OnParametersSet, used to detect a switch to another order.
    /// </summary>
    private Guid shownOrderId;

    [Parameter] public Guid OrderId { get; set; }
    [Parameter] public PartnerDeliveryResponse? Delivery { get; set; }
    [Parameter] public EventCallback<PartnerDeliveryResponse> DeliveryChanged { get; set; }

    [Inject] private IUberApiService UberService { get; set; } = null!;
    [Inject] private IConnectivityService Connectivity { get; set; } = null!;
    [Inject] private IToastService Toast { get; set; } = null!;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        var delivery = Delivery;
        if (delivery is null)
            return;

        // Gates the ETA lines and the map link; tip, proof, notes and refund lines show whatever
        // the status is.
        var active = PartnerDeliveryRules.IsActive(delivery.Status);

        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "pdp");
        builder.AddAttribute(2, Scope);

        // Each optional block gets its own fixed sequence number, so the diff stays stable when
        // blocks appear or disappear between renders.
        if (!string.IsNullOrWhiteSpace(delivery.CourierName))
        {
            // A region resets sequence numbering, so RenderCourier can number its own frames from
            // 0.
            builder.OpenRegion(3);
            RenderCourier(builder, delivery);
            builder.CloseRegion();
        }

        if (delivery.PickupEta is DateTimeOffset pickup && active)
            RenderLine(builder, 4, "pdp-line", "Chega na loja às ",
                pickup.ToLocalTime().ToString("HH:mm"));

        if (delivery.DropoffEta is DateTimeOffset dropoff && active)
            RenderLine(builder, 5, "pdp-line", "Entrega prevista às ",
                dropoff.ToLocalTime().ToString("HH:mm"));

        if (delivery.CourierLatitude is double latitude &&
            delivery.CourierLongitude is double longitude &&
            active)
        {
            // The suffix is the local time of the last courier position, e.g. " (14:05)", or empty
            // when no position time was sent.
            var locatedAt = delivery.CourierLocatedAt is DateTimeOffset located
                ? $" ({located.ToLocalTime():HH:mm})"
                : "";
            RenderLink(builder, 6, "Ver entregador no mapa", locatedAt,
                MapLinks.Search(latitude, longitude));
        }

        // Only absolute https URLs pass; anything else hides the proof link.
        var proof = SafeUrl(delivery.ProofPhotoUrl);
        if (proof is not null)
            RenderLink(builder, 7, "Comprovante de entrega", "", proof);

        if (delivery.Tip is decimal tip)
            RenderLine(builder, 8, "pdp-line", "Gorjeta R$ ", tip.ToString("N2"));

        if (!string.IsNullOrWhiteSpace(delivery.CourierNotes))
            RenderLine(builder, 9, "pdp-line", "Observação: ", delivery.CourierNotes);

        var refund = delivery.Refund;
        if (refund is not null)
        {
            // PartnerAmount is shown whenever present, zero included, while StoreAmount appears
            // only above zero. With reason "X", PartnerAmount 10 and StoreAmount 0, the line reads
            // "Reembolso: X · <partner name> devolve R$ 10,00", with the number formatted by N2 in
            // the current culture.
            var partnerPart = refund.PartnerAmount is decimal partnerAmount
                ? $" · {PartnerDeliveryRules.Name(delivery.Partner)} devolve R$ {partnerAmount:N2}"
                : "";
            var storePart = refund.StoreAmount is decimal storeAmount && storeAmount > 0
                ? $" · loja devolve ao cliente R$ {storeAmount:N2}"
                : "";
            RenderLine(builder, 10, "pdp-line pdp-warn", "Reembolso: ",
                refund.Reason + partnerPart + storePart);
        }

        if (delivery.RefundSubmitted)
            RenderLine(builder, 11, "pdp-line", "Reembolso pedido à ",
                PartnerDeliveryRules.Name(delivery.Partner));

        // While a form is open, the Editar and Pedir reembolso buttons are not rendered, so only
        // one form can be open at a time.
        if (mode == Mode.Edit)
        {
            builder.OpenRegion(12);
            RenderEditForm(builder);
            builder.CloseRegion();
        }
        else if (mode == Mode.Refund)
        {
            builder.OpenRegion(13);
            RenderRefundForm(builder);
            builder.CloseRegion();
        }
        else if (delivery.CanEdit || delivery.CanRequestRefund)
        {
            builder.OpenElement(14, "div");
            builder.AddAttribute(15, "class", "pdp-actions");
            builder.AddAttribute(16, Scope);
            if (delivery.CanEdit)
                RenderButton(builder, 17, "e-outline", "e-icons e-edit",
                    EventCallback.Factory.Create<MouseEventArgs>(this, StartEdit),
                    null, "Editar entrega");
            if (delivery.CanRequestRefund)
                RenderButton(builder, 18, "e-outline", "e-icons e-undo",
                    EventCallback.Factory.Create<MouseEventArgs>(this, StartRefund),
                    null, "Pedir reembolso");
            builder.CloseElement();
        }

        builder.CloseElement();
    }

    private static void RenderCourier(RenderTreeBuilder builder, PartnerDeliveryResponse delivery)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "pdp-courier");
        builder.AddAttribute(2, Scope);

        // The photo is dropped unless SafeUrl accepts it; the name and details still render.
        var photo = SafeUrl(delivery.CourierPhotoUrl);
        if (photo is not null)
        {
            builder.OpenElement(3, "img");
            builder.AddAttribute(4, "class", "pdp-photo");
            builder.AddAttribute(5, "src", photo);
            // An alt attribute with no value.
            builder.AddAttribute(6, "alt");
            builder.AddAttribute(7, Scope);
            builder.CloseElement();
        }

        builder.OpenElement(8, "div");
        builder.AddAttribute(9, "class", "pdp-info");
        builder.AddAttribute(10, Scope);
        builder.OpenElement(11, "strong");
        builder.AddAttribute(12, Scope);
        builder.AddContent(13, delivery.CourierName);
        builder.CloseElement();
        builder.AddMarkupContent(14, " ");
        builder.OpenElement(15, "span");
        builder.AddAttribute(16, Scope);
        // Joins only non-blank parts: vehicle "Moto" and a null phone give "Moto"; if both are
        // blank, the span is empty.
        builder.AddContent(17, string.Join(" · ",
            new[] { delivery.CourierVehicle, delivery.CourierPhone }
                .Where(v => !string.IsNullOrWhiteSpace(v))));
        builder.CloseElement();
        builder.CloseElement();

        builder.CloseElement();
    }

    private static void RenderLine(
        RenderTreeBuilder builder, int sequence, string cssClass, string label, string? value)
    {
        // The caller's sequence opens a region, so each call can reuse the inner numbers 0 to 4
        // without clashing with other lines.
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "span");
        builder.AddAttribute(1, "class", cssClass);
        builder.AddAttribute(2, Scope);
        builder.AddContent(3, label);
        builder.AddContent(4, value);
        builder.CloseElement();
        builder.CloseRegion();
    }

    private void RenderLink(
        RenderTreeBuilder builder, int sequence, string label, string suffix, string url)
    {
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "button");
        builder.AddAttribute(1, "type", "button");
        builder.AddAttribute(2, "class", "pdp-link");
        // The lambda captures this link's url, so each button opens its own target.
        builder.AddAttribute(3, "onclick",
            EventCallback.Factory.Create<MouseEventArgs>(this, () => OpenAsync(url)));
        builder.AddAttribute(4, Scope);
        builder.AddContent(5, label);
        builder.AddContent(6, suffix);
        builder.CloseElement();
        builder.CloseRegion();
    }

    private static void RenderButton(
        RenderTreeBuilder builder, int sequence, string cssClass, string? iconCss,
        EventCallback<MouseEventArgs> onClick, bool? disabled, string text)
    {
        builder.OpenRegion(sequence);
        builder.OpenComponent<SfButton>(0);
        builder.AddComponentParameter(1, "CssClass", cssClass);
        // A null iconCss or disabled leaves that parameter unset, so SfButton keeps its own
        // default instead of receiving null.
        if (iconCss is not null)
            builder.AddComponentParameter(2, "IconCss", iconCss);
        builder.AddComponentParameter(3, "OnClick", onClick);
        if (disabled is bool isDisabled)
            builder.AddComponentParameter(4, "Disabled", isDisabled);
        builder.AddComponentParameter(5, "ChildContent",
            (RenderFragment)(content => content.AddContent(0, text)));
        builder.CloseComponent();
        builder.CloseRegion();
    }

    private void RenderFormActions(
        RenderTreeBuilder builder, int sequence, Func<Task> confirm, string confirmText)
    {
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "pdp-actions");
        builder.AddAttribute(2, Scope);
        // Both buttons take the same busy flag, so Voltar is also disabled during a request.
        RenderButton(builder, 3, "e-flat", null,
            EventCallback.Factory.Create<MouseEventArgs>(this, Cancel), busy, "Voltar");
        builder.AddMarkupContent(4, " ");
        RenderButton(builder, 5, "e-primary", null,
            EventCallback.Factory.Create<MouseEventArgs>(this, confirm), busy, confirmText);
        builder.CloseElement();
        builder.CloseRegion();
    }

    private void RenderEditForm(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "pdp-form");
        builder.AddAttribute(2, Scope);

        builder.OpenComponent<SfTextBox>(3);
        builder.AddComponentParameter(4, "Placeholder", "Observação para o entregador");
        builder.AddComponentParameter(5, "FloatLabelType", FloatLabelType.Auto);
        builder.AddComponentParameter(6, "Multiline", true);
        // Limits the notes to 280 characters in the input; the value bound through ValueChanged is
        // sent as typed.
        builder.AddComponentParameter(7, "MaxLength", "280");
        builder.AddComponentParameter(8, "Value", notes);
        builder.AddComponentParameter(9, "ValueChanged",
            EventCallback.Factory.Create<string>(this, (string value) => notes = value));
        // ValueExpression supplies the same field accessor that @bind-Value would generate for
        // these inputs.
        builder.AddComponentParameter(10, "ValueExpression",
            (Expression<Func<string?>>)(() => notes));
        builder.CloseComponent();

        builder.OpenComponent<SfNumericTextBox<decimal?>>(11);
        // The input accepts tips from 0.01 to 500 with two decimals; leaving it empty keeps
        // tipValue null.
        builder.AddComponentParameter(12, "Min", (decimal?)0.01m);
        builder.AddComponentParameter(13, "Max", (decimal?)500m);
        builder.AddComponentParameter(14, "Format", "N2");
        builder.AddComponentParameter(15, "Decimals", (int?)2);
        builder.AddComponentParameter(16, "Placeholder", "Gorjeta (R$)");
        builder.AddComponentParameter(17, "FloatLabelType", FloatLabelType.Auto);
        builder.AddComponentParameter(18, "Value", tipValue);
        builder.AddComponentParameter(19, "ValueChanged",
            EventCallback.Factory.Create<decimal?>(this, (decimal? value) => tipValue = value));
        builder.AddComponentParameter(20, "ValueExpression",
            (Expression<Func<decimal?>>)(() => tipValue));
        builder.CloseComponent();

        RenderFormActions(builder, 21, SaveEditAsync, "Salvar");

        builder.CloseElement();
    }

    private void RenderRefundForm(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "pdp-form");
        builder.AddAttribute(2, Scope);

        // The list is built from UberRefundReasons.All; the field settings below show each item's
        // Label and store its Code in refundReason.
        builder.OpenComponent<SfDropDownList<string, UberRefundReason>>(3);
        builder.AddComponentParameter(4, "DataSource",
            (IEnumerable<UberRefundReason>)UberRefundReasons.All);
        builder.AddComponentParameter(5, "Placeholder", "Motivo");
        builder.AddComponentParameter(6, "FloatLabelType", FloatLabelType.Auto);
        builder.AddComponentParameter(7, "Value", refundReason);
        builder.AddComponentParameter(8, "ValueChanged",
            EventCallback.Factory.Create<string>(this, (string value) => refundReason = value));
        builder.AddComponentParameter(9, "ValueExpression",
            (Expression<Func<string?>>)(() => refundReason));
        builder.AddComponentParameter(10, "ChildContent", (RenderFragment)(content =>
        {
            content.OpenComponent<DropDownListFieldSettings>(0);
            content.AddComponentParameter(1, "Text", "Label");
            content.AddComponentParameter(2, "Value", "Code");
            content.CloseComponent();
        }));
        builder.CloseComponent();

        builder.OpenComponent<SfNumericTextBox<decimal?>>(11);
        builder.AddComponentParameter(12, "Min", (decimal?)0.01m);
        // The refund amount input allows 0.01 to 10000 with two decimals.
        builder.AddComponentParameter(13, "Max", (decimal?)10000m);
        builder.AddComponentParameter(14, "Format", "N2");
        builder.AddComponentParameter(15, "Decimals", (int?)2);
        builder.AddComponentParameter(16, "Placeholder", "Valor (R$)");
        builder.AddComponentParameter(17, "FloatLabelType", FloatLabelType.Auto);
        builder.AddComponentParameter(18, "Value", refundAmount);
        builder.AddComponentParameter(19, "ValueChanged",
            EventCallback.Factory.Create<decimal?>(this, (decimal? value) => refundAmount = value));
        builder.AddComponentParameter(20, "ValueExpression",
            (Expression<Func<decimal?>>)(() => refundAmount));
        builder.CloseComponent();

        builder.OpenComponent<SfTextBox>(21);
        builder.AddComponentParameter(22, "Placeholder", "Observação");
        builder.AddComponentParameter(23, "FloatLabelType", FloatLabelType.Auto);
        builder.AddComponentParameter(24, "Multiline", true);
        builder.AddComponentParameter(25, "MaxLength", "500");
        builder.AddComponentParameter(26, "Value", refundNotes);
        builder.AddComponentParameter(27, "ValueChanged",
            EventCallback.Factory.Create<string>(this, (string value) => refundNotes = value));
        builder.AddComponentParameter(28, "ValueExpression",
            (Expression<Func<string?>>)(() => refundNotes));
        builder.CloseComponent();

        RenderFormActions(builder, 29, SendRefundAsync, "Pedir reembolso");

        builder.CloseElement();
    }

    protected override void OnParametersSet()
    {
        // On the first render shownOrderId is Guid.Empty, so any non-empty OrderId takes this
        // branch. A Delivery update for the same order keeps an open form open.
        if (shownOrderId != OrderId)
        {
            shownOrderId = OrderId;
            mode = Mode.View;
        }
    }

    private void StartEdit()
    {
        // The notes field is prefilled with the current courier notes, while the tip always starts
        // empty, so saving without typing a tip sends null.
        notes = Delivery?.CourierNotes;
        tipValue = null;
        mode = Mode.Edit;
    }

    private void StartRefund()
    {
        refundReason = null;
        refundAmount = null;
        refundNotes = null;
        mode = Mode.Refund;
    }

    /// <summary>
    /// Leaves the form values in the fields; the next StartEdit or StartRefund overwrites them.
    /// </summary>
    private void Cancel() => mode = Mode.View;

    /// <summary>Aplica o retorno e devolve ao cartão. Falha ou resposta
    /// sem dados vira aviso e mantém o formulário aberto.</summary>
    private async Task RunAsync(
        Func<Task<ApiResult<PartnerDeliveryResponse>>> action, string success)
    {
        // When offline, it returns before busy is set and before any call, so the form stays as it
        // is.
        if (!Connectivity.IsOnline)
        {
            Toast.Error("Sem conexão com o servidor.");
            return;
        }

        // busy is set before the await, so when the event callback re-renders at the first yield,
        // the buttons appear disabled.
        busy = true;
        try
        {
            var result = await action();
            // A success flag with no Data counts as failure, so DeliveryChanged never receives
            // null. The mode is left unchanged, so the form stays open with what the user typed.
            if (!result.Success || result.Data is null)
            {
                Toast.Error(
                    result.ErrorMessage ??
                    "Não foi possível falar com a Uber agora. Tente de novo.");
                return;
            }

            // The mode switches back to View before the parent is notified, so the card is closed
            // by the time the parent re-renders with the new delivery.
            mode = Mode.View;
            Toast.Success(success);
            await DeliveryChanged.InvokeAsync(result.Data);
        }
        finally
        {
            // Runs on success, failure and any exception from the action, so the buttons are never
            // left disabled after a call.
            busy = false;
        }
    }

    /// <summary>
    /// Sends the current notes and tip; a null tip is passed as null.
    /// </summary>
    private Task SaveEditAsync() => RunAsync(
        () => UberService.EditDeliveryAsync(OrderId,
            new UberDeliveryEditRequest(notes, tipValue)),
        "Entrega atualizada.");

    /// <summary>
    /// A missing reason becomes an empty string and a missing amount becomes 0; this method does no
    /// other check before sending.
    /// </summary>
    private Task SendRefundAsync() => RunAsync(
        () => UberService.RequestRefundAsync(OrderId,
            new UberRefundRequest(refundReason ?? string.Empty,
                refundAmount ?? 0, refundNotes)),
        "Reembolso pedido.");

    private static string? SafeUrl(string? url) =>
        Uri.TryCreate(url, UriKind.Absolute, out var uri) &&
        uri.Scheme == Uri.UriSchemeHttps
            ? uri.AbsoluteUri
            : null;

    /// <summary>
    /// Opens the URL with the device's default browser through MAUI; any exception is swallowed so
    /// a failed open does not break the page.
    /// </summary>
    private static async Task OpenAsync(string url)
    {
        try
        {
            await Microsoft.Maui.ApplicationModel.Browser.Default.OpenAsync(url);
        }
        catch
        {
            // sem navegador disponível: a loja segue
        }
    }
}
