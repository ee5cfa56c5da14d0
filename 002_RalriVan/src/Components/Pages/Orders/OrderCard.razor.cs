/*
 * Renders one order as a clickable summary card by building the render tree by hand: a header with
 * number, status and time, a row with origin, customer and phone, then either a live accept
 * countdown or an alert, a pending-send notice, badges, and a footer with the total, payment state
 * and action buttons. Every display decision is delegated to OrderDisplay helpers that read the
 * Order parameter, and the computed properties are re-evaluated on each render. A click anywhere
 * on the card raises OnDetails, while the action area stops propagation so its buttons raise only
 * their own callback with the same Order.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using RalriVan.Components.Shared;
using RalriVan.Shared.Models.Order;
using RalriVan.Shared.Enums;
using RalriVan.Utilities;
using Syncfusion.Blazor.Buttons;

namespace RalriVan.Components.Pages.Orders;

public class OrderCard : ComponentBase
{
    /// <summary>
    /// Added as an attribute on every element so the isolated stylesheet's selectors, keyed to this
    /// id, match the card's markup.
    /// </summary>
    private const string CssScope = "b-3jqnok1n3c";

    /// <summary>
    /// Marked null! because the parent must supply it; every property and render step below
    /// dereferences it without a null check.
    /// </summary>
    [Parameter, EditorRequired] public OrderResponse Order { get; set; } = null!;

    [Parameter] public EventCallback<OrderResponse> OnDetails { get; set; }
    [Parameter] public EventCallback<OrderResponse> OnPrint { get; set; }
    [Parameter] public EventCallback<OrderResponse> OnStatus { get; set; }
    [Parameter] public EventCallback<OrderResponse> OnPayment { get; set; }
    [Parameter] public EventCallback<OrderResponse> OnEdit { get; set; }

    /// <summary>
    /// The iFood class text is appended with no separator, so for a cancelled order the result is
    /// "oc oc-cancelled" followed directly by whatever IFoodCardCss returns.
    /// </summary>
    private string CardCss =>
        "oc" + (Order.Status == OrderStatus.Cancelled ? " oc-cancelled" : "")
             + OrderDisplay.IFoodCardCss(Order);

    private bool IsPaid => OrderDisplay.IsFullyPaid(Order);

    private string? PlatformPayment => OrderDisplay.PlatformPaymentText(Order);

    /// <summary>
    /// The status button appears only when OrderDisplay offers more than one selectable status; a
    /// count of zero or one hides it.
    /// </summary>
    private bool CanChangeStatus => OrderDisplay.GetSelectableStatuses(Order).Count > 1;

    private bool CanCollectPayment => OrderDisplay.CanCollect(Order);

    private bool CanEdit => OrderDisplay.CanEdit(Order);

    // Prazo de aceite iFood (null para pedidos nao-iFood). Substitui o aviso estatico
    // "Aceitar ate ..." por uma contagem regressiva viva.
    private DateTimeOffset? AcceptDeadline => OrderDisplay.AcceptDeadline(Order);

    // Cliente/telefone so aparecem quando vieram preenchidos — nunca o "-"
    // (iFood costuma mandar buyer sem telefone, e a linha poluia os cards).
    private string? Customer => Present(OrderDisplay.GetCustomerName(Order));

    private string? Phone => Present(OrderDisplay.GetCustomerPhone(Order));

    /// <summary>
    /// Blank or whitespace input and the placeholder "-" all become null, which the render code
    /// treats as "omit the span"; any other text passes through unchanged.
    /// </summary>
    private static string? Present(string? value) =>
        string.IsNullOrWhiteSpace(value) || value == "-" ? null : value;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "article");
        builder.AddAttribute(1, "class", CardCss);
        // Makes the whole article a click target for details; the buttons' container stops
        // propagation so those clicks do not also reach this handler.
        builder.AddAttribute(2, "onclick",
            EventCallback.Factory.Create<MouseEventArgs>(this, () => OnDetails.InvokeAsync(Order)));
        builder.AddAttribute(3, CssScope);

        // Cabecalho: numero, status e data
        builder.OpenElement(4, "div");
        builder.AddAttribute(5, "class", "oc-top cg-ifood-head");
        builder.AddAttribute(6, CssScope);

        builder.OpenElement(7, "span");
        builder.AddAttribute(8, "class", "oc-num");
        // The full Id is kept in the tooltip because the visible label may be only a shortened
        // form of it.
        builder.AddAttribute(9, "title", Order.Id);
        builder.AddAttribute(10, CssScope);
        builder.AddContent(11, "#");
        // A number of zero or below means the server has not assigned one yet, so a shortened Id
        // is shown instead; e.g. OrderNumber 0 shows "#" plus OrderDisplay.ShortId(Id).
        builder.AddContent(12, Order.OrderNumber > 0
            ? Order.OrderNumber.ToString()
            : OrderDisplay.ShortId(Order.Id));
        builder.CloseElement();
        builder.AddMarkupContent(13, "\n        ");

        builder.OpenElement(14, "span");
        builder.AddAttribute(15, "class", "oc-status");
        builder.AddAttribute(16, CssScope);
        builder.OpenElement(17, "span");
        builder.AddAttribute(18, "class", "oc-dot " + OrderDisplay.GetStatusChipClass(Order.Status));
        builder.AddAttribute(19, CssScope);
        builder.CloseElement();
        builder.AddContent(20, OrderDisplay.GetStatusText(Order.Status, Order));
        builder.CloseElement();
        builder.AddMarkupContent(21, "\n        ");

        builder.OpenElement(22, "span");
        builder.AddAttribute(23, "class", "oc-date " + (OrderDisplay.IsLate(Order) ? "late" : ""));
        builder.AddAttribute(24, CssScope);
        // Active orders show elapsed time, while other orders show their formatted creation date.
        builder.AddContent(25, OrderDisplay.IsActive(Order)
            ? OrderDisplay.Ago(Order)
            : OrderDisplay.FormatOrderDate(Order.CreatedAt));
        builder.CloseElement();

        builder.CloseElement();
        builder.AddMarkupContent(26, "\n\n    ");

        // Origem, cliente e telefone
        builder.OpenElement(27, "div");
        builder.AddAttribute(28, "class", "oc-origin");
        builder.AddAttribute(29, CssScope);

        builder.OpenElement(30, "span");
        builder.AddAttribute(31, "class", "oc-origin-label");
        builder.AddAttribute(32, CssScope);
        builder.AddContent(33, OrderDisplay.OriginLabel(Order));
        builder.CloseElement();

        // The pattern match both tests for null and binds the value, so no empty span is emitted
        // when Present returned null.
        if (Customer is string customer)
        {
            builder.OpenElement(34, "span");
            builder.AddAttribute(35, "class", "oc-muted");
            builder.AddAttribute(36, CssScope);
            builder.AddContent(37, customer);
            builder.CloseElement();
        }

        if (Phone is string phone)
        {
            builder.OpenElement(38, "span");
            builder.AddAttribute(39, "class", "oc-muted");
            builder.AddAttribute(40, CssScope);
            builder.AddMarkupContent(41, "· ");
            builder.AddContent(42, phone);
            builder.CloseElement();
        }

        builder.CloseElement();

        // Prazo de aceite ou alerta
        if (AcceptDeadline is DateTimeOffset deadline)
        {
            // A deadline takes precedence; the alert text is consulted only when AcceptDeadline is
            // null, so a card never shows both.
            builder.OpenComponent<AcceptCountdown>(43);
            builder.AddComponentParameter(44, nameof(AcceptCountdown.Deadline), deadline);
            builder.CloseComponent();
        }
        else if (OrderDisplay.AlertText(Order) is string alert)
        {
            builder.OpenElement(45, "div");
            builder.AddAttribute(46, "class", "oc-alert");
            builder.AddAttribute(47, CssScope);
            builder.AddContent(48, alert);
            builder.CloseElement();
        }

        // Same "not yet numbered" condition as the header fallback, here tested as exactly zero.
        if (Order.OrderNumber == 0)
        {
            builder.AddMarkupContent(49,
                "<div class=\"oc-alert oc-alert-info\" " + CssScope + ">Aguardando envio ao servidor</div>");
        }

        builder.OpenComponent<IFoodOrderBadges>(50);
        builder.AddComponentParameter(51, "Order", Order);
        builder.CloseComponent();
        builder.AddMarkupContent(52, "\n\n    ");

        // Rodape: total, pagamento e acoes
        builder.OpenElement(53, "div");
        builder.AddAttribute(54, "class", "oc-foot");
        builder.AddAttribute(55, CssScope);

        builder.OpenElement(56, "span");
        builder.AddAttribute(57, "class", "oc-total");
        builder.AddAttribute(58, CssScope);
        builder.AddContent(59, "R$ ");
        builder.AddContent(60, Order.TotalAmount.ToString("N2"));
        builder.CloseElement();

        if (Order.Status != OrderStatus.Cancelled)
        {
            builder.OpenElement(61, "span");
            // The class is "paid" when the order is fully paid or when a platform payment text
            // exists, while the label priority is "Pago", then the platform text, then "A pagar".
            builder.AddAttribute(62, "class", "oc-pay " + (IsPaid || PlatformPayment != null ? "paid" : "unpaid"));
            builder.AddAttribute(63, CssScope);
            builder.AddContent(64, IsPaid ? "Pago" : PlatformPayment ?? "A pagar");
            builder.CloseElement();
        }

        builder.OpenElement(65, "div");
        builder.AddAttribute(66, "class", "oc-actions");
        // Keeps button clicks from bubbling up to the article's onclick, which would otherwise
        // also open the details.
        builder.AddEventStopPropagationAttribute(67, "onclick", true);
        builder.AddAttribute(68, CssScope);

        // Outer sequence numbers are spaced by five per button (69, 74, 79, 84), and each call
        // wraps its content in a region, so the fixed numbers stay stable whichever buttons are
        // shown.
        AddActionButton(builder, 69, "e-icons e-print", "Imprimir", OnPrint);
        if (CanEdit)
            AddActionButton(builder, 74, "e-icons e-edit", "Editar", OnEdit);
        if (CanChangeStatus)
            AddActionButton(builder, 79, "e-icons e-refresh", "Mudar status", OnStatus);
        if (CanCollectPayment)
            AddActionButton(builder, 84, "e-icons e-circle-check", "Registrar pagamento", OnPayment);

        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// Opens a region so the button's inner sequence numbers 0 to 4 are local to it; every call
    /// therefore needs its own distinct outer sequence, and the click handler passes this card's
    /// Order to the given callback.
    /// </summary>
    private void AddActionButton(RenderTreeBuilder builder, int sequence, string iconCss, string title,
        EventCallback<OrderResponse> callback)
    {
        builder.OpenRegion(sequence);
        builder.OpenComponent<SfButton>(0);
        builder.AddComponentParameter(1, "IconCss", iconCss);
        builder.AddComponentParameter(2, "CssClass", "e-flat");
        builder.AddComponentParameter(3, "Title", title);
        builder.AddComponentParameter(4, "OnClick",
            EventCallback.Factory.Create<MouseEventArgs>(this, () => callback.InvokeAsync(Order)));
        builder.CloseComponent();
        builder.CloseRegion();
    }
}
