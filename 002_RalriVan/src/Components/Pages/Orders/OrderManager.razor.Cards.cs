/*
 * Builds each kanban card by hand in the render tree and handles the two header switches.
 * RenderOrderCard writes the markup the board script relies on: the om-card class and
 * data-order-id. It then shows the header, customer, accept countdown or alert, items, total and
 * delivery state. Last it adds a button for each action the order allows, and each button calls
 * the move, courier, partner, pickup, payment or tracking handler of the same component. Status
 * buttons share isMoving as their disabled flag and delivery cancels share deliveryBusy, so a tap
 * in flight greys out the related buttons. The switch handlers save on the server and flip the
 * local flag back when the save fails.
 */
using RalriVan.Components.Shared;
using RalriVan.Services.Notification.Interfaces;
using RalriVan.Shared.Enums;
using RalriVan.Shared.Models.Order;
using RalriVan.Shared.Rules;
using RalriVan.Utilities;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Syncfusion.Blazor.Buttons;

namespace RalriVan.Components.Pages.Orders;

/// <summary>
/// Card do kanban e os interruptores do cabeçalho (fechado hoje, aceite automático).
/// </summary>
public partial class OrderManager
{
    // Pedidos novos ficam em destaque até a primeira ação no card.
    private readonly HashSet<Guid> _flash = [];

    // Card de um pedido; showStage mostra a etapa no próprio card (lista única).
    private RenderFragment OrderCard(OrderResponse o, bool showStage) => builder => RenderOrderCard(builder, o, showStage);

    // O script do board arrasta o .om-card e lê o pedido em data-order-id; o toque duplo abre os detalhes.
    private void RenderOrderCard(RenderTreeBuilder builder, OrderResponse o, bool showStage)
    {
        // CardCss adds om-card-new while the id is in _flash and om-card-cancelled for cancelled
        // orders. The data-order-id string is what OnCardDoubleTap and OnCardDropped parse back
        // into a Guid.
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", CardCss(o));
        builder.AddAttribute(2, "data-order-id", o.Id.ToString());

        // Cabeçalho: comanda, etapa (só na lista única), origem e tempo.
        builder.OpenElement(3, "div");
        builder.AddAttribute(4, "class", "om-card-head");
        builder.OpenElement(5, "strong");
        builder.AddAttribute(6, "class", "om-card-code");
        // Code(o) comes from OrderDisplay.OrderCode and is shown with a leading #.
        builder.AddContent(7, "#" + Code(o));
        builder.CloseElement();
        // showStage is true only in list mode, where no column tells the stage; StageLabel looks
        // the text up in the static columns list.
        if (showStage)
        {
            builder.OpenElement(8, "span");
            builder.AddAttribute(9, "class", "om-card-stage");
            builder.AddContent(10, StageLabel(o.Status));
            builder.CloseElement();
        }
        builder.OpenElement(11, "span");
        builder.AddAttribute(12, "class", "om-card-origin");
        builder.AddContent(13, OrderDisplay.OriginLabel(o));
        builder.CloseElement();
        builder.OpenElement(14, "span");
        // The late class is added only when OrderDisplay.IsLate is true; otherwise the class is
        // om-card-age followed by a space.
        builder.AddAttribute(15, "class", "om-card-age " + (OrderDisplay.IsLate(o) ? "late" : ""));
        builder.AddContent(16, OrderDisplay.Ago(o));
        builder.CloseElement();
        builder.CloseElement();

        // CustomerName returns null for a blank name or a dash, so the customer line is left out
        // instead of showing a placeholder.
        if (CustomerName(o) is { } customer)
        {
            builder.OpenElement(17, "div");
            builder.AddAttribute(18, "class", "om-card-customer");
            builder.AddContent(19, customer);
            builder.CloseElement();
        }

        // Prazo de aceite ou o aviso do card; o pedido offline avisa que ainda não subiu.
        if (OrderDisplay.AcceptDeadline(o) is { } deadline)
        {
            // A pending accept deadline takes precedence: when one exists the countdown is shown
            // and OrderDisplay.AlertText is not consulted.
            builder.OpenComponent<AcceptCountdown>(20);
            builder.AddComponentParameter(21, nameof(AcceptCountdown.Deadline), deadline);
            builder.CloseComponent();
        }
        else if (OrderDisplay.AlertText(o) is { } alert)
        {
            builder.OpenElement(22, "div");
            builder.AddAttribute(23, "class", "om-card-alert");
            builder.AddContent(24, alert);
            builder.CloseElement();
        }
        // An order number of zero marks an order created offline that has not reached the server;
        // this notice is added on top of any countdown or alert above.
        if (o.OrderNumber == 0)
            builder.AddMarkupContent(25, "<div class=\"om-card-alert om-card-info\">Aguardando envio ao servidor</div>");

        builder.OpenComponent<IFoodOrderBadges>(26);
        builder.AddComponentParameter(27, "Order", o);
        builder.CloseComponent();

        builder.OpenElement(28, "ul");
        builder.AddAttribute(29, "class", "om-card-items");
        // ItemLines turns each product into a quantity such as 2× and a name, empty when the
        // product has none; a null product list gives an empty ul.
        foreach (var line in ItemLines(o))
        {
            builder.OpenElement(30, "li");
            builder.OpenElement(31, "span");
            builder.AddAttribute(32, "class", "om-card-qty");
            builder.AddContent(33, line.Qty);
            builder.CloseElement();
            builder.AddContent(34, " " + line.Name);
            builder.CloseElement();
        }
        builder.CloseElement();

        builder.OpenElement(35, "div");
        builder.AddAttribute(36, "class", "om-card-total");
        // N2 formats with two decimals and the current culture's separators, e.g. 1234.5 shows as
        // R$ 1.234,50 under a pt-BR culture.
        builder.AddContent(37, "R$ " + o.TotalAmount.ToString("N2"));
        builder.CloseElement();

        // Entrega: o parceiro abre o diálogo da corrida; o entregador da loja mostra o passo.
        if (o.DeliveryPartner is not null)
        {
            // Only partner deliveries get a clickable button; OpenPartnerDelivery shows the dialog
            // at once and fetches the partner details in the background.
            builder.OpenElement(38, "button");
            builder.AddAttribute(39, "type", "button");
            builder.AddAttribute(40, "class", "om-card-partner");
            builder.AddAttribute(41, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OpenPartnerDelivery(o)));
            builder.AddContent(42, PartnerDeliveryRules.Name(o.DeliveryPartner) + " · " + OrderDisplay.PartnerStatus(o.PartnerDeliveryStatus));
            builder.CloseElement();
        }
        if (o.CourierStatus is { } courierStatus)
        {
            // Any courier status gets a read-only line, with Entregador as the name when the order
            // has none.
            builder.OpenElement(43, "div");
            builder.AddAttribute(44, "class", "om-card-courier");
            builder.AddContent(45, (o.CourierName ?? "Entregador") + " · " + OrderDisplay.CourierStatus(courierStatus));
            builder.CloseElement();
        }

        builder.OpenElement(46, "div");
        builder.AddAttribute(47, "class", "om-actions");
        // QuickTargets is non-empty only for pending orders and keeps at most InPreparation and
        // Cancelled, so a pending card shows Aceitar and/or Recusar. Because NextStatus is null
        // for pending, no advance button appears next to them.
        foreach (var target in QuickTargets(o))
            AddCardButton(builder, 48, target == OrderStatus.Cancelled ? "e-outline e-danger" : "e-success",
                target == OrderStatus.Cancelled ? "Recusar" : "Aceitar", isMoving, () => QuickMoveAsync(o, target));
        // For other statuses NextStatus is the first selectable target that is neither Cancelled
        // nor waiting for a pickup code. For example, if OrderDisplay lists ReadyForDelivery first
        // for an order in preparation, the button reads → Pronto.
        if (NextStatus(o) is { } next)
            AddCardButton(builder, 49, "e-primary", "→ " + StageLabel(next), isMoving, () => QuickMoveAsync(o, next));
        // ValidatePickup checks the connection itself before opening the code dialog, so this
        // button is never disabled.
        if (OrderDisplay.CanValidatePickup(o))
            AddCardButton(builder, 50, "e-outline", "Validar retirada", false, () => ValidatePickup(o));
        if (OrderDisplay.CanCallCourier(o, partners))
            AddCardButton(builder, 51, "e-outline", "Chamar entregador", false, () => courierDialog.OpenAsync(o));
        // Both cancel buttons are disabled by deliveryBusy, and CancelCourier and CancelPartner
        // also return on entry when it is set, so a second tap during a call does nothing.
        if (CourierRules.IsActive(o.CourierStatus))
            AddCardButton(builder, 52, "e-outline e-danger", "Cancelar entregador", deliveryBusy, () => CancelCourier(o));
        if (OrderDisplay.CanCancelPartner(o))
            AddCardButton(builder, 53, "e-outline e-danger", "Cancelar entrega", deliveryBusy, () => CancelPartner(o));
        if (OrderDisplay.CanCollect(o))
            AddCardButton(builder, 54, "e-outline", "Cobrar", false, () => paymentModal.Open(o));
        if (CanSendTrackingWhatsApp(o))
            AddCardButton(builder, 55, "e-outline", "Acompanhamento", trackingBusy, () => ShareTracking(o));
        // CanCancelOrder excludes pending orders, whose refusal is already the Recusar quick
        // button, so a card never shows both.
        if (CanCancelOrder(o))
            AddCardButton(builder, 56, "e-flat e-danger", "Cancelar", isMoving, () => QuickMoveAsync(o, OrderStatus.Cancelled));
        builder.CloseElement();

        builder.CloseElement();
    }

    // Cada botão numa região própria, para os botões que somem não mexerem nos outros.
    private void AddCardButton(RenderTreeBuilder builder, int sequence, string css, string label, bool disabled, Func<Task> action)
    {
        // Inside the region sequence numbers start again at zero, which is why the button can use
        // 0 to 5 whatever sequence the caller passed.
        builder.OpenRegion(sequence);
        builder.OpenComponent<SfButton>(0);
        builder.AddComponentParameter(1, "CssClass", css);
        builder.AddComponentParameter(2, "Disabled", disabled);
        // Creating the callback against this component makes Blazor re-render the page after the
        // action, so the busy flags the action sets appear on the buttons.
        builder.AddComponentParameter(3, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, action));
        builder.AddAttribute(4, "ChildContent", (RenderFragment)(content => content.AddContent(5, label)));
        builder.CloseComponent();
        builder.CloseRegion();
    }

    /// <summary>
    /// Overload for synchronous handlers: it wraps the action in a lambda that returns a completed
    /// task, so both kinds share one render path.
    /// </summary>
    private void AddCardButton(RenderTreeBuilder builder, int sequence, string css, string label, bool disabled, Action action) =>
        AddCardButton(builder, sequence, css, label, disabled, () => { action(); return Task.CompletedTask; });

    private async Task OnClosedChanged(ChangeEventArgs<bool> e)
    {
        // savingClosed disables the Fechado hoje switch while the server call runs, so it cannot
        // be toggled again before the answer.
        savingClosed = true;
        var result = await CompanyService.UpdateClosedAsync(e.Checked);
        savingClosed = false;

        if (!result.Success)
        {
            // O SfSwitch ja trocou o estado de exibicao; volta pro valor anterior na mao
            closedToday = !e.Checked;
            Toast.Error(result.ErrorMessage ?? "Não foi possível alterar o fechamento de hoje.");
            return;
        }

        // On success closedToday already holds the new value through the switch's CheckedChanged
        // binding; only the toast is left to do.
        Toast.Success(e.Checked ? "Loja fechada." : "Loja reaberta.");
    }

    private async Task OnAutoAcceptChanged(ChangeEventArgs<bool> e)
    {
        // Same pattern as OnClosedChanged: the switch is disabled while saving, and on failure
        // autoAccept is set back to the value before the click.
        savingAutoAccept = true;
        var result = await CompanyService.UpdateAutoAcceptOrdersAsync(e.Checked);
        savingAutoAccept = false;

        if (!result.Success)
        {
            autoAccept = !e.Checked;
            Toast.Error(result.ErrorMessage ?? "Não foi possível alterar o aceite automático.");
            return;
        }

        Toast.Success(e.Checked
            ? "Novos pedidos serão aceitos automaticamente."
            : "Aceite automático desligado.");
    }
}
