/*
 * Renders an order's iFood and partner-delivery details, either as a few plain paragraphs when
 * Compact is set or as a column of labelled detail groups. The full view first shows the partner
 * drop code, the live tracking panel and the pickup code for an order of any source, then stops
 * unless the order came from iFood. Each remaining group appears only when its field is non-blank
 * or its IFoodOrderDisplay or OrderDisplay helper returns a value. The tracking panel is embedded
 * only when ShowTracking is set and IFoodShippingRules.Trackable accepts the order's status
 * fields.
 */
using RalriVan.Shared.Enums;
using RalriVan.Shared.Rules;
using RalriVan.Shared.Models.Order;
using RalriVan.Utilities;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace RalriVan.Components.Shared;

public class IFoodOrderInfo : ComponentBase
{
    /// <summary>
    /// Read without null checks on every render path, in both the full and the compact view.
    /// </summary>
    [Parameter, EditorRequired]
    public OrderResponse Order { get; set; } = null!;

    /// <summary>
    /// When true, only the compact paragraphs are rendered; every detail group, including the
    /// tracking panel, is skipped.
    /// </summary>
    [Parameter]
    public bool Compact { get; set; }

    /// <summary>
    /// Shows the live courier panel. Only the expanded view of the customer's
    /// own order sets this — the collapsed line and the restaurant's screen
    /// stay payload-only.
    /// </summary>
    [Parameter]
    public bool ShowTracking { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        if (Compact)
        {
            BuildCompact(builder);
            return;
        }

        // Null, empty and whitespace-only values count as absent here and in every string check
        // below, so a blank field never produces an empty group.
        if (!string.IsNullOrWhiteSpace(Order.PartnerDropCode))
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "detail-group");
            // Fixed labels go in as raw markup because they are constant text; order values always
            // go through AddContent, which HTML-encodes them.
            builder.AddMarkupContent(2, "<label>Código de confirmação:</label>\n");
            builder.OpenElement(3, "span");
            builder.OpenElement(4, "strong");
            builder.AddContent(5, Order.PartnerDropCode);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }

        // Trackable is given the order status, who delivers it, the driver status and the partner
        // fields; once embedded, the panel loads and polls its own data for this order.
        if (ShowTracking && IFoodShippingRules.Trackable(Order.Status, Order.IFoodDeliveredBy,
                Order.IFoodDriverStatus, Order.DeliveryPartner, Order.PartnerDeliveryStatus))
        {
            // Sequence numbers are constant per source position and unique within this method, so
            // Blazor's diff can match each conditional block across renders; new blocks need fresh
            // numbers, not reused ones.
            builder.OpenComponent<IFoodTrackingPanel>(6);
            builder.AddComponentParameter(7, nameof(IFoodTrackingPanel.Order), Order);
            builder.CloseComponent();
        }

        if (!string.IsNullOrWhiteSpace(Order.IFoodPickupCode))
        {
            builder.OpenElement(8, "div");
            builder.AddAttribute(9, "class", "detail-group");
            builder.AddMarkupContent(10, "<label>Código de coleta:</label>\n");
            builder.OpenElement(11, "span");
            builder.AddContent(12, Order.IFoodPickupCode);
            // Appends " · confirmado" once IFoodPickupConfirmedAt has a value, so a confirmed code
            // 1234 reads "1234 · confirmado"; otherwise an empty string is added.
            builder.AddContent(13, Order.IFoodPickupConfirmedAt.HasValue ? " · confirmado" : "");
            builder.CloseElement();
            builder.CloseElement();
        }

        // Everything below is iFood-only; orders from any other source end after the drop code,
        // tracking panel and pickup code.
        if (Order.Source != OrderSource.IFood) return;

        if (!string.IsNullOrWhiteSpace(Order.IFoodDisplayId))
        {
            builder.OpenElement(14, "div");
            builder.AddAttribute(15, "class", "detail-group");
            builder.AddMarkupContent(16, "<label>Pedido iFood:</label>\n");
            builder.OpenElement(17, "span");
            builder.AddContent(18, "#");
            builder.AddContent(19, Order.IFoodDisplayId);
            builder.CloseElement();
            builder.CloseElement();
        }

        if (!string.IsNullOrWhiteSpace(Order.IFoodReturnCode))
        {
            builder.OpenElement(20, "div");
            builder.AddAttribute(21, "class", "detail-group");
            builder.AddMarkupContent(22, "<label>Código de devolução:</label>\n");
            builder.OpenElement(23, "span");
            builder.OpenElement(24, "strong");
            builder.AddContent(25, Order.IFoodReturnCode);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }

        var turbo = IFoodOrderDisplay.IsTurbo(Order);
        // Shown when there is a description or the order is turbo. With turbo and a null
        // description the pill reads "Turbo"; with a description that text is shown, and turbo
        // only adds the promo pill classes.
        if (!string.IsNullOrWhiteSpace(Order.IFoodDeliveryDescription) || turbo)
        {
            builder.OpenElement(26, "div");
            builder.AddAttribute(27, "class", "detail-group");
            builder.AddMarkupContent(28, "<label>Entrega:</label>\n");
            builder.OpenElement(29, "span");
            builder.AddAttribute(30, "class", turbo ? "detail-pill detail-pill-promo" : "");
            builder.AddContent(31, Order.IFoodDeliveryDescription ?? "Turbo");
            builder.CloseElement();
            builder.CloseElement();
        }

        // Same driver text the badges use; here it gets its own labelled row instead of a badge.
        var driver = IFoodOrderDisplay.DriverText(Order);
        if (driver != null)
        {
            builder.OpenElement(32, "div");
            builder.AddAttribute(33, "class", "detail-group");
            builder.AddMarkupContent(34, "<label>Entregador iFood:</label>\n");
            builder.OpenElement(35, "span");
            builder.AddContent(36, driver);
            builder.CloseElement();
            builder.CloseElement();
        }

        var takeoutMode = IFoodOrderDisplay.TakeoutModeText(Order);
        if (takeoutMode != null)
        {
            builder.OpenElement(37, "div");
            builder.AddAttribute(38, "class", "detail-group");
            builder.AddMarkupContent(39, "<label>Retirada:</label>\n");
            builder.OpenElement(40, "span");
            builder.AddContent(41, takeoutMode);
            builder.CloseElement();
            builder.CloseElement();
        }

        var pickupArea = IFoodOrderDisplay.PickupAreaText(Order);
        if (pickupArea != null)
        {
            builder.OpenElement(42, "div");
            builder.AddAttribute(43, "class", "detail-group");
            builder.AddMarkupContent(44, "<label>Vaga:</label>\n");
            builder.OpenElement(45, "span");
            builder.OpenElement(46, "strong");
            builder.AddContent(47, pickupArea);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }

        if (!string.IsNullOrWhiteSpace(Order.IFoodTakeoutObservations))
        {
            builder.OpenElement(48, "div");
            builder.AddAttribute(49, "class", "detail-group");
            builder.AddMarkupContent(50, "<label>Obs. da retirada:</label>\n");
            builder.OpenElement(51, "span");
            builder.AddContent(52, Order.IFoodTakeoutObservations);
            builder.CloseElement();
            builder.CloseElement();
        }

        // The label text comes from the helper, so it is built as an encoded label element rather
        // than fixed markup; the value is IFoodScheduledFor in device local time as day/month
        // hours:minutes.
        var expectedLabel = IFoodOrderDisplay.ExpectedTimeLabel(Order);
        if (expectedLabel != null)
        {
            builder.OpenElement(53, "div");
            builder.AddAttribute(54, "class", "detail-group");
            builder.OpenElement(55, "label");
            builder.AddContent(56, expectedLabel);
            builder.AddContent(57, ":");
            builder.CloseElement();
            builder.AddMarkupContent(58, "\n");
            builder.OpenElement(59, "span");
            // The null-forgiving access expects IFoodScheduledFor to be set whenever
            // ExpectedTimeLabel returns a label; a null value here would throw during rendering.
            builder.AddContent(60, Order.IFoodScheduledFor!.Value.ToLocalTime().ToString("dd/MM HH:mm"));
            builder.CloseElement();
            builder.CloseElement();
        }

        // Separate from the iFood expected time above: this row relies on OrderDisplay's own
        // scheduled check and text.
        if (OrderDisplay.IsScheduled(Order))
        {
            builder.OpenElement(61, "div");
            builder.AddAttribute(62, "class", "detail-group");
            builder.AddMarkupContent(63, "<label>Agendamento:</label>\n");
            builder.OpenElement(64, "span");
            builder.AddContent(65, OrderDisplay.ScheduledText(Order));
            builder.CloseElement();
            builder.CloseElement();
        }

        // The pattern match both tests for a value and unwraps it; a null preparation start
        // renders no row.
        if (IFoodOrderDisplay.PreparationStart(Order) is DateTimeOffset prepareAt)
        {
            builder.OpenElement(66, "div");
            builder.AddAttribute(67, "class", "detail-group");
            builder.AddMarkupContent(68, "<label>Preparar às:</label>\n");
            builder.OpenElement(69, "span");
            builder.AddContent(70, prepareAt.ToLocalTime().ToString("dd/MM HH:mm"));
            builder.CloseElement();
            builder.CloseElement();
        }
    }

    /// <summary>
    /// Up to three one-line paragraphs: the driver text prefixed with "iFood: ", the partner drop
    /// code and the return code, with no labels, no tracking panel and none of the iFood-source
    /// check used by the full view.
    /// </summary>
    private void BuildCompact(RenderTreeBuilder builder)
    {
        var driver = IFoodOrderDisplay.DriverText(Order);
        if (driver != null)
        {
            builder.OpenElement(0, "p");
            builder.AddAttribute(1, "class", "ifood-info-line");
            builder.AddContent(2, "iFood: ");
            builder.AddContent(3, driver);
            builder.CloseElement();
        }

        if (!string.IsNullOrWhiteSpace(Order.PartnerDropCode))
        {
            builder.OpenElement(4, "p");
            builder.AddAttribute(5, "class", "ifood-info-line");
            builder.AddMarkupContent(6, "Código de confirmação: ");
            builder.OpenElement(7, "strong");
            builder.AddContent(8, Order.PartnerDropCode);
            builder.CloseElement();
            builder.CloseElement();
        }

        if (!string.IsNullOrWhiteSpace(Order.IFoodReturnCode))
        {
            builder.OpenElement(9, "p");
            builder.AddAttribute(10, "class", "ifood-info-line");
            builder.AddMarkupContent(11, "Código de devolução: ");
            builder.OpenElement(12, "strong");
            builder.AddContent(13, Order.IFoodReturnCode);
            builder.CloseElement();
            builder.CloseElement();
        }
    }
}
