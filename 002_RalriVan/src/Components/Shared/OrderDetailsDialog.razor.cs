/*
 * Renders a modal order-details dialog entirely in C# through a RenderTreeBuilder. The dialog
 * shell wraps a content fragment and a footer fragment, and the content walks the bound Order
 * through header fields, a delivery accordion, the item list, a payments accordion and the totals.
 * Small static helpers emit the repeated markup, each inside its own region. Payment rows can
 * offer cancel or refund buttons; their handlers share the isCancellingPayment flag, call the
 * payment service, then ask the parent to close the dialog and raise OnChanged. The dialog never
 * assigns Visible itself and only requests changes through VisibleChanged.
 */
using RalriVan.Services.Notification.Interfaces;
using RalriVan.Services.Payment.Interfaces;
using RalriVan.Utilities;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Syncfusion.Blazor.Buttons;
using Syncfusion.Blazor.Navigations;
using Syncfusion.Blazor.Popups;
using RalriVan.Shared.Enums;
using RalriVan.Shared.Models.Item;
using RalriVan.Shared.Models.Order;
using RalriVan.Shared.Models.OrderProduct;
using RalriVan.Shared.Models.Payment;
using RalriVan.Shared.Models.Table;
using RalriVan.Shared.Rules;

namespace RalriVan.Components.Shared;

public class OrderDetailsDialog : ComponentBase
{
    /// <summary>
    /// Added as a valueless attribute to every element this component emits, including the elements
    /// written as raw markup strings below, so all of them carry the same marker.
    /// </summary>
    private const string Scope = "b-yab2bo8wx7";

    /// <summary>
    /// When Order is null, BuildContent returns at once, leaving the content empty, and the print
    /// button is disabled.
    /// </summary>
    [Parameter] public OrderResponse? Order { get; set; }
    /// <summary>
    /// Visible is only read here. Closing is requested by raising VisibleChanged(false), so the
    /// parent owns the value.
    /// </summary>
    [Parameter] public bool Visible { get; set; }
    [Parameter] public EventCallback<bool> VisibleChanged { get; set; }
    /// <summary>
    /// Raised after a successful cancel or refund, once the close request has been sent, so the
    /// parent can react to the changed payment.
    /// </summary>
    [Parameter] public EventCallback OnChanged { get; set; }
    [Parameter] public EventCallback<OrderResponse> OnPrint { get; set; }

    [Inject] private IToastService Toast { get; set; } = default!;
    [Inject] private IPaymentService PaymentService { get; set; } = default!;

    /// <summary>
    /// Set from before the confirmation prompt until the handler's finally block runs. While true
    /// it disables every payment button and makes both payment handlers return immediately.
    /// </summary>
    private bool isCancellingPayment;

    /// <summary>
    /// Builds only the dialog shell. The body and footer are separate methods passed as fragments,
    /// so they read Order and isCancellingPayment each time they render.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<SfDialog>(0);
        builder.AddComponentParameter(1, "Visible", Visible);
        // Wraps the parent's callback so that the close icon or a modal dismissal forwards the new
        // visibility straight to the parent rather than changing any state here.
        builder.AddComponentParameter(2, "VisibleChanged", EventCallback.Factory.Create<bool>(this, VisibleChanged));
        builder.AddComponentParameter(3, "IsModal", true);
        builder.AddComponentParameter(4, "ShowCloseIcon", true);
        builder.AddComponentParameter(5, "Header", "Detalhes do Pedido");
        builder.AddComponentParameter(6, "Width", "480px");
        builder.AddAttribute(7, "ChildContent", (RenderFragment)(templates =>
        {
            templates.OpenComponent<DialogTemplates>(0);
            templates.AddAttribute(1, "Content", (RenderFragment)BuildContent);
            templates.AddAttribute(2, "FooterTemplate", (RenderFragment)BuildFooter);
            templates.CloseComponent();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Emits the body in a fixed order: identification and status rows, customer and platform
    /// details, delivery, observation, items, payments and totals. Numbers 0 to 49 are static
    /// sequence positions. Each helper opens a region at its number, so its inner numbering
    /// restarts at 0 without clashing with this method's.
    /// </summary>
    private void BuildContent(RenderTreeBuilder builder)
    {
        // Local copy, so the null check covers every later use in this method.
        var order = Order;
        if (order == null) return;

        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "order-details");
        builder.AddAttribute(2, Scope);

        builder.OpenElement(3, "div");
        builder.AddAttribute(4, "class", "detail-group");
        builder.AddAttribute(5, Scope);
        builder.AddMarkupContent(6, Label("Comanda:"));
        builder.OpenElement(7, "span");
        builder.AddAttribute(8, "title", order.Id);
        builder.AddAttribute(9, Scope);
        builder.AddContent(10, "#");
        // Shows the order number when it is positive, otherwise the id. With OrderNumber 0, the id
        // text follows the "#", and the title attribute holds the id in both cases.
        builder.AddContent(11, order.OrderNumber > 0 ? order.OrderNumber.ToString() : order.Id.ToString());
        builder.CloseElement();
        builder.CloseElement();

        DetailGroup(builder, 12, "Data:", order.CreatedAt.ToLocalTime().ToString("dd/MM/yyyy HH:mm:ss"));
        DetailGroup(builder, 13, "Status:", OrderDisplay.GetStatusText(order.Status, order),
            spanClass: "order-status-badge " + OrderDisplay.GetStatusClass(order.Status));
        DetailGroup(builder, 14, "Tipo:", OrderDisplay.GetFulfillmentLabel(order));

        // The cancellation reason row appears only for cancelled orders whose reason is not blank.
        if (order.Status == OrderStatus.Cancelled && !string.IsNullOrWhiteSpace(order.CancellationReason))
            DetailGroup(builder, 15, "Motivo do cancelamento:", order.CancellationReason);

        DetailGroup(builder, 16, "Cliente:", OrderDisplay.GetCustomerName(order));
        DetailGroup(builder, 17, "Telefone:", order.Customer?.Phone ?? "-");

        // The localizer row appears only when the helper returns non-null text.
        var locator = IFoodOrderDisplay.LocalizerText(order);
        if (locator != null)
            DetailGroup(builder, 18, "Localizador:", locator);

        if (!string.IsNullOrWhiteSpace(order.IFoodCustomerDocument))
            DetailGroup(builder, 19, "CPF/CNPJ:", order.IFoodCustomerDocument);

        // Both platform info components always receive the order. IFoodOrderInfo's ShowTracking
        // parameter follows the dialog's own Visible value.
        builder.OpenComponent<IFoodOrderInfo>(20);
        builder.AddComponentParameter(21, "Order", order);
        builder.AddComponentParameter(22, "ShowTracking", Visible);
        builder.CloseComponent();

        builder.OpenComponent<Food99OrderInfo>(23);
        builder.AddComponentParameter(24, "Order", order);
        builder.CloseComponent();

        if (order.Table != null)
            DetailGroup(builder, 25, "Mesa:", "Mesa " + order.Table.Number);

        // The delivery accordion is created expanded. BuildDelivery reads Order with the
        // null-forgiving operator and is reached only from this branch.
        if (OrderDisplay.HasDeliveryAddress(order))
        {
            builder.OpenElement(26, "div");
            builder.AddAttribute(27, "class", "payments-group");
            builder.AddAttribute(28, Scope);
            AddAccordion(builder, 29, "payments-accordion", true,
                header => header.AddMarkupContent(0, $"<span class=\"pay-acc-header\" {Scope}><span {Scope}>Entrega</span></span>"),
                BuildDelivery);
            builder.CloseElement();
        }

        if (!string.IsNullOrWhiteSpace(order.Observation))
            DetailGroup(builder, 30, "Observações:", order.Observation, spanStyle: "white-space: pre-line");

        builder.OpenElement(31, "div");
        builder.AddAttribute(32, "class", "items-section");
        builder.AddAttribute(33, Scope);
        builder.OpenElement(34, "h3");
        builder.AddAttribute(35, Scope);
        builder.AddContent(36, "Itens do Pedido (");
        // The header counts summed quantities, not lines. Products with quantities 2 and 0.5 give
        // 2.5, which is passed to Qty; a null list gives 0.
        builder.AddContent(37, OrderDisplay.Qty(order.OrderProducts?.Sum(i => i.Quantity) ?? 0m));
        builder.AddContent(38, ")");
        builder.CloseElement();
        builder.OpenElement(39, "ul");
        builder.AddAttribute(40, "class", "items-list");
        builder.AddAttribute(41, Scope);
        // Every product is rendered at sequence 42 inside its own region, so rows are matched by
        // position on re-render. Orders with a table pass true for showPrep, which allows the
        // preparation badges.
        foreach (OrderProductResponse product in order.OrderProducts ?? new List<OrderProductResponse>())
            BuildOrderProduct(builder, 42, product, order.Table != null);
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(43, "div");
        builder.AddAttribute(44, "class", "payments-group");
        builder.AddAttribute(45, Scope);
        var payments = order.Payments;
        // With exactly one payment the accordion opens expanded; with several it starts collapsed.
        // A null or empty list gets a plain "none" row instead.
        if (payments != null && payments.Count > 0)
        {
            AddAccordion(builder, 46, "payments-accordion", payments.Count <= 1, BuildPaymentsHeader, BuildPayments);
        }
        else
        {
            // Raw markup bypasses the builder, so the marker attribute is written into the string
            // by hand.
            builder.AddMarkupContent(47,
                $"<div class=\"detail-group\" {Scope}><label {Scope}>Pagamento:</label>\n" +
                $"<span class=\"payment-none\" {Scope}>Nenhum pagamento registrado</span></div>");
        }
        builder.CloseElement();

        builder.OpenComponent<OrderTotalsDetails>(48);
        builder.AddComponentParameter(49, "Order", order);
        builder.CloseComponent();

        builder.CloseElement();
    }

    /// <summary>
    /// Renders the delivery accordion body. The address line is shown when the address is
    /// non-empty; every other row is optional and added only when its value is present or, for
    /// freight, above zero.
    /// </summary>
    private void BuildDelivery(RenderTreeBuilder builder)
    {
        var order = Order!;

        if (!string.IsNullOrEmpty(order.DeliveryAddress))
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "detail-address");
            builder.AddAttribute(2, "style", "white-space: pre-line");
            builder.AddAttribute(3, Scope);
            builder.AddContent(4, DeliveryAddressRules.Line(order.DeliveryAddress, order.DeliveryNumber));
            builder.CloseElement();
        }

        if (!string.IsNullOrWhiteSpace(order.DeliveryAddressComplement))
            DetailGroup(builder, 5, "Complemento:", order.DeliveryAddressComplement);

        if (!string.IsNullOrWhiteSpace(order.DeliveryReference))
            DetailGroup(builder, 6, "Referência:", order.DeliveryReference);

        var district = OrderDisplay.DeliveryDistrict(order);
        if (district != null)
            DetailGroup(builder, 7, "Bairro:", district);

        var city = OrderDisplay.DeliveryCity(order);
        if (city != null)
            DetailGroup(builder, 8, "Cidade:", city);

        if (!string.IsNullOrWhiteSpace(order.DeliveryZipCode))
            DetailGroup(builder, 9, "CEP:", order.DeliveryZipCode);

        // Freight is nullable. The lifted comparison is false when it is null, so .Value runs only
        // when there is a value above zero.
        if (order.Freight > 0m)
            DetailGroup(builder, 10, "Frete:", "R$ " + order.Freight.Value.ToString("N2"));
    }

    /// <summary>
    /// Renders one list item inside a region at the given sequence. The header holds the name, the
    /// quantity, an optional prep badge and the line total; the body holds an optional promotion
    /// pill, an optional observation and an accordion of the chosen options.
    /// </summary>
    private void BuildOrderProduct(RenderTreeBuilder builder, int sequence, OrderProductResponse product, bool showPrep)
    {
        builder.OpenRegion(sequence);

        builder.OpenElement(0, "li");
        builder.AddAttribute(1, "class", "detail-item");
        builder.AddAttribute(2, Scope);

        builder.OpenElement(3, "div");
        builder.AddAttribute(4, "class", "detail-item-header");
        builder.AddAttribute(5, Scope);
        builder.OpenElement(6, "div");
        builder.AddAttribute(7, "class", "detail-item-title");
        builder.AddAttribute(8, Scope);
        builder.OpenElement(9, "strong");
        builder.AddAttribute(10, Scope);
        builder.AddContent(11, product.Product.Name);
        builder.CloseElement();
        builder.AddMarkupContent(12, "\n");
        builder.OpenElement(13, "span");
        builder.AddAttribute(14, "class", "detail-item-qty");
        builder.AddAttribute(15, Scope);
        builder.AddContent(16, "x" + OrderDisplay.Qty(product.Quantity));
        builder.CloseElement();
        // The prep badge needs both showPrep and a non-null label from GetItemPrepLabel. Its CSS
        // class comes from GetItemPrepClass.
        if (showPrep)
        {
            var prep = OrderDisplay.GetItemPrepLabel(product);
            if (prep != null)
            {
                builder.OpenElement(17, "span");
                builder.AddAttribute(18, "class", "item-prep " + OrderDisplay.GetItemPrepClass(product));
                builder.AddAttribute(19, Scope);
                builder.AddContent(20, prep);
                builder.CloseElement();
            }
        }
        builder.CloseElement();
        builder.AddMarkupContent(21, "\n");
        builder.OpenElement(22, "span");
        builder.AddAttribute(23, "class", "detail-item-price");
        builder.AddAttribute(24, Scope);
        builder.AddContent(25, "R$ ");
        // The line total comes from OrderTotals.Line, using the unit price, the unit discount and
        // the quantity, formatted with N2.
        builder.AddContent(26, OrderTotals.Line(product.Price, product.UnitDiscount, product.Quantity).ToString("N2"));
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(27, "div");
        builder.AddAttribute(28, "class", "detail-item-body");
        builder.AddAttribute(29, Scope);
        // The promotion pill appears only when the per-unit discount is positive. The amount shown
        // is OrderTotals.LineDiscount over the whole quantity.
        if (product.UnitDiscount > 0m)
        {
            builder.OpenElement(30, "span");
            builder.AddAttribute(31, "class", "detail-pill detail-pill-promo");
            builder.AddAttribute(32, Scope);
            builder.AddContent(33, product.PromotionName);
            builder.AddContent(34, " · − R$ ");
            builder.AddContent(35, OrderTotals.LineDiscount(product.UnitDiscount, product.Quantity).ToString("N2"));
            builder.CloseElement();
        }
        if (!string.IsNullOrWhiteSpace(product.Observation))
        {
            builder.OpenElement(36, "div");
            builder.AddAttribute(37, "class", "detail-item-obs");
            builder.AddAttribute(38, Scope);
            builder.AddContent(39, product.Observation);
            builder.CloseElement();
        }
        // Options are taken in the order OptionDisplay.Ordered returns them. A null or empty
        // result skips the accordion. Passing null for expanded leaves the accordion item's
        // default open state.
        List<ItemResponse> chosenItems = OptionDisplay.Ordered(product.Items);
        if (chosenItems != null && chosenItems.Count > 0)
        {
            AddAccordion(builder, 40, "sides-accordion", null,
                header =>
                {
                    header.OpenElement(0, "span");
                    header.AddAttribute(1, "class", "sides-acc-header");
                    header.AddAttribute(2, Scope);
                    header.AddContent(3, "Complementos (");
                    header.AddContent(4, chosenItems.Count);
                    header.AddContent(5, ")");
                    header.CloseElement();
                },
                content =>
                {
                    content.OpenElement(0, "ul");
                    content.AddAttribute(1, "class", "sides-list");
                    content.AddAttribute(2, Scope);
                    foreach (ItemResponse item in chosenItems)
                    {
                        content.OpenElement(3, "li");
                        // Highlighted options get the sides-strong class; the others get an empty
                        // class attribute.
                        content.AddAttribute(4, "class", item.Highlight ? "sides-strong" : "");
                        content.AddAttribute(5, Scope);
                        content.OpenElement(6, "span");
                        content.AddAttribute(7, Scope);
                        content.AddContent(8, OptionDisplay.Text(item));
                        content.CloseElement();
                        // A price appears only when the option's own price is positive. The amount
                        // displayed is OptionDisplay.Total(item), not the raw price.
                        if (item.Price > 0m)
                        {
                            content.OpenElement(9, "span");
                            content.AddAttribute(10, "class", "sides-price");
                            content.AddAttribute(11, Scope);
                            content.AddContent(12, "+ R$ ");
                            content.AddContent(13, OptionDisplay.Total(item).ToString("N2"));
                            content.CloseElement();
                        }
                        content.CloseElement();
                    }
                    content.CloseElement();
                });
        }
        builder.CloseElement();

        builder.CloseElement();

        builder.CloseRegion();
    }

    /// <summary>
    /// Used only as the header of the accordion created when Payments is non-null and non-empty, so
    /// reading Count does not meet a null list.
    /// </summary>
    private void BuildPaymentsHeader(RenderTreeBuilder builder)
    {
        var order = Order!;

        builder.OpenElement(0, "span");
        builder.AddAttribute(1, "class", "pay-acc-header");
        builder.AddAttribute(2, Scope);
        builder.OpenElement(3, "span");
        builder.AddAttribute(4, Scope);
        builder.AddContent(5, "Pagamentos (");
        builder.AddContent(6, order.Payments.Count);
        builder.AddContent(7, ")");
        builder.CloseElement();
        builder.AddMarkupContent(8, "\n");
        builder.OpenElement(9, "span");
        builder.AddAttribute(10, "class", "pay-acc-paid");
        builder.AddAttribute(11, Scope);
        builder.AddContent(12, "Pago R$ ");
        builder.AddContent(13, OrderDisplay.GetPaidAmount(order).ToString("N2"));
        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// Lists one row per payment, each at sequence 3 in its own region. A remaining-balance summary
    /// is added when the order can still be collected.
    /// </summary>
    private void BuildPayments(RenderTreeBuilder builder)
    {
        var order = Order!;

        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "payments-list");
        builder.AddAttribute(2, Scope);
        foreach (PaymentResponse payment in order.Payments)
            BuildPaymentRow(builder, 3, order, payment);
        builder.CloseElement();

        if (OrderDisplay.CanCollect(order))
        {
            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "class", "payments-summary");
            builder.AddAttribute(6, Scope);
            builder.OpenElement(7, "span");
            builder.AddAttribute(8, "class", "payment-remaining");
            builder.AddAttribute(9, Scope);
            builder.AddContent(10, "Restante: R$ ");
            // Remaining equals TotalAmount minus the paid amount. A total of 50 with 30 paid shows
            // 20, formatted with N2.
            builder.AddContent(11, (order.TotalAmount - OrderDisplay.GetPaidAmount(order)).ToString("N2"));
            builder.CloseElement();
            builder.CloseElement();
        }
    }

    /// <summary>
    /// Renders a payment row with the method text, the amount and a status badge, plus at most one
    /// action button chosen from the payment's status.
    /// </summary>
    private void BuildPaymentRow(RenderTreeBuilder builder, int sequence, OrderResponse order, PaymentResponse payment)
    {
        builder.OpenRegion(sequence);

        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "payment-row");
        builder.AddAttribute(2, Scope);

        builder.OpenElement(3, "span");
        builder.AddAttribute(4, "class", "detail-pill");
        builder.AddAttribute(5, Scope);
        builder.AddContent(6, IFoodOrderDisplay.PaymentText(payment));
        var change = IFoodOrderDisplay.ChangeText(payment);
        // The change text is appended after a bullet only when the helper returns non-null;
        // otherwise an empty string is added.
        builder.AddContent(7, change != null ? " • " + change : "");
        builder.CloseElement();
        builder.AddMarkupContent(8, "\n");

        builder.OpenElement(9, "span");
        builder.AddAttribute(10, "class", "payment-amount");
        builder.AddAttribute(11, Scope);
        builder.AddContent(12, "R$ ");
        builder.AddContent(13, payment.Amount.ToString("N2"));
        builder.CloseElement();
        builder.AddMarkupContent(14, "\n");

        builder.OpenElement(15, "span");
        builder.AddAttribute(16, "class", "da-status " + OrderDisplay.PaymentStatusTone(payment.Status));
        builder.AddAttribute(17, Scope);
        builder.AddContent(18, PaymentStatusNames.Of(payment.Status));
        builder.CloseElement();

        // Pending payments get a cancel button. Approved payments with no Gateway on an order that
        // is not cancelled get a refund button. Any other case gets no button. The distinct
        // sequences 19 and 20 keep the two button kinds apart when the row re-renders.
        if (payment.Status == PaymentStatus.Pending)
        {
            // The lambda captures this row's payment, so the click acts on that payment's Id.
            AddPaymentButton(builder, 19, "e-flat e-small e-danger pay-cancel-btn", "e-icons e-circle-close",
                () => CancelPayment(payment), "Cancelar este pagamento");
        }
        else if (payment.Status == PaymentStatus.Approved && payment.Gateway == null && order.Status != OrderStatus.Cancelled)
        {
            AddPaymentButton(builder, 20, "e-flat e-small e-warning pay-cancel-btn", "e-icons e-refresh",
                () => RefundPayment(payment), "Estornar (devolver) este pagamento");
        }

        builder.CloseElement();

        builder.CloseRegion();
    }

    /// <summary>
    /// Emits one small icon button inside a region. Disabled reads the shared isCancellingPayment
    /// flag, so every payment button locks together while any cancel or refund is running.
    /// </summary>
    private void AddPaymentButton(RenderTreeBuilder builder, int sequence, string cssClass, string iconCss, Func<Task> onClick, string title)
    {
        builder.OpenRegion(sequence);
        builder.OpenComponent<SfButton>(0);
        builder.AddComponentParameter(1, "CssClass", cssClass);
        builder.AddComponentParameter(2, "IconCss", iconCss);
        builder.AddComponentParameter(3, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, onClick));
        builder.AddComponentParameter(4, "Disabled", isCancellingPayment);
        builder.AddComponentParameter(5, "Title", title);
        builder.CloseComponent();
        builder.CloseRegion();
    }

    /// <summary>
    /// Print forwards the current Order to the parent's OnPrint callback. Close only asks the
    /// parent to hide the dialog.
    /// </summary>
    private void BuildFooter(RenderTreeBuilder builder)
    {
        builder.OpenComponent<SfButton>(0);
        builder.AddComponentParameter(1, "IconCss", "e-icons e-print");
        builder.AddComponentParameter(2, "CssClass", "e-flat");
        // The null-forgiving operator pairs with Disabled below: the button can be clicked only
        // when Order is set.
        builder.AddComponentParameter(3, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnPrint.InvokeAsync(Order!)));
        builder.AddComponentParameter(4, "Disabled", Order == null);
        builder.AddAttribute(5, "ChildContent", (RenderFragment)(content => content.AddContent(0, "Imprimir")));
        builder.CloseComponent();
        builder.AddMarkupContent(6, "\n");
        builder.OpenComponent<SfButton>(7);
        builder.AddComponentParameter(8, "CssClass", "e-primary");
        builder.AddComponentParameter(9, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => VisibleChanged.InvokeAsync(false)));
        builder.AddAttribute(10, "ChildContent", (RenderFragment)(content => content.AddContent(0, "Fechar")));
        builder.CloseComponent();
    }

    /// <summary>
    /// Builds a one-item SfAccordion from a header fragment and a content fragment, wrapped in a
    /// region so callers can place it at any single sequence number.
    /// </summary>
    private static void AddAccordion(RenderTreeBuilder builder, int sequence, string cssClass, bool? expanded, RenderFragment header, RenderFragment content)
    {
        builder.OpenRegion(sequence);
        builder.OpenComponent<SfAccordion>(0);
        builder.AddComponentParameter(1, "CssClass", cssClass);
        builder.AddAttribute(2, "ChildContent", (RenderFragment)(items =>
        {
            items.OpenComponent<AccordionItems>(0);
            items.AddAttribute(1, "ChildContent", (RenderFragment)(item =>
            {
                item.OpenComponent<AccordionItem>(0);
                // When expanded is null, the Expanded parameter is omitted entirely, so the
                // AccordionItem keeps its own default.
                if (expanded.HasValue)
                    item.AddComponentParameter(1, "Expanded", expanded.Value);
                item.AddAttribute(2, "HeaderTemplate", header);
                item.AddAttribute(3, "ContentTemplate", content);
                item.CloseComponent();
            }));
            items.CloseComponent();
        }));
        builder.CloseComponent();
        builder.CloseRegion();
    }

    /// <summary>
    /// Emits a labelled row. The class and style attributes are added only when they are supplied,
    /// each at its own fixed sequence, and a null value renders an empty span.
    /// </summary>
    private static void DetailGroup(RenderTreeBuilder builder, int sequence, string label, string? value, string? spanClass = null, string? spanStyle = null)
    {
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "detail-group");
        builder.AddAttribute(2, Scope);
        builder.AddMarkupContent(3, Label(label));
        builder.OpenElement(4, "span");
        if (spanClass != null)
            builder.AddAttribute(5, "class", spanClass);
        if (spanStyle != null)
            builder.AddAttribute(6, "style", spanStyle);
        builder.AddAttribute(7, Scope);
        builder.AddContent(8, value);
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseRegion();
    }

    /// <summary>
    /// The text is inserted into raw markup without encoding; every caller here passes a fixed
    /// label string.
    /// </summary>
    private static string Label(string text) => $"<label {Scope}>{text}</label>\n";

    /// <summary>
    /// Refund flow: block re-entry, confirm, call RefundAsync, report the result, and on success
    /// request the dialog close before raising OnChanged. The finally block clears the flag and
    /// re-renders on every exit path, including a declined prompt.
    /// </summary>
    private async Task RefundPayment(PaymentResponse payment)
    {
        if (Order == null || isCancellingPayment) return;
        // The flag is set before the confirmation await, so a second click while the prompt is
        // open also returns at the guard above.
        isCancellingPayment = true;
        try
        {
            if (!await Toast.ConfirmAsync(OrderDisplay.RefundConfirmText(payment), "Estornar", "Estornar", "Voltar")) return;
            // Re-renders after confirmation so the buttons show as disabled during the service
            // call.
            StateHasChanged();

            var result = await PaymentService.RefundAsync(payment.Id);
            if (!result.Success)
            {
                // Uses the service's error message when one is given, otherwise a fixed fallback
                // text.
                Toast.Error(result.ErrorMessage ?? "Não foi possível estornar o pagamento.");
                return;
            }

            Toast.Success(OrderDisplay.RefundDoneText(payment));
            // The close request comes first, then OnChanged, so the parent receives both in that
            // order.
            await VisibleChanged.InvokeAsync(false);
            await OnChanged.InvokeAsync();
        }
        finally
        {
            isCancellingPayment = false;
            StateHasChanged();
        }
    }

    /// <summary>
    /// Follows the same guard, confirm, call, report and close sequence as RefundPayment, but with
    /// a fixed prompt, no title, and PaymentService.CancelAsync.
    /// </summary>
    private async Task CancelPayment(PaymentResponse payment)
    {
        if (Order == null || isCancellingPayment) return;
        isCancellingPayment = true;
        try
        {
            if (!await Toast.ConfirmAsync("Tem certeza que deseja cancelar este pagamento?", null, "Confirmar", "Cancelar")) return;
            StateHasChanged();

            var result = await PaymentService.CancelAsync(payment.Id);
            if (!result.Success)
            {
                Toast.Error(result.ErrorMessage ?? "Não foi possível cancelar o pagamento.");
                return;
            }

            Toast.Success("Pagamento cancelado.");
            await VisibleChanged.InvokeAsync(false);
            await OnChanged.InvokeAsync();
        }
        finally
        {
            // Runs after a declined prompt, a failure or a success alike, so the buttons are
            // re-enabled on the next render.
            isCancellingPayment = false;
            StateHasChanged();
        }
    }
}
