/*
 * Renders up to three badges for an order, and nothing unless OrderDisplay.IsActive accepts it: a
 * fixed Turbo badge, a "Vaga" badge with the pickup area, and an info badge with the driver text,
 * each shown only when its IFoodOrderDisplay helper reports turbo or returns non-null text.
 */
using RalriVan.Shared.Models.Order;
using RalriVan.Utilities;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace RalriVan.Components.Shared;

public class IFoodOrderBadges : ComponentBase
{
    [Parameter, EditorRequired]
    public OrderResponse Order { get; set; } = null!;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        if (!OrderDisplay.IsActive(Order)) return;

        if (IFoodOrderDisplay.IsTurbo(Order))
            builder.AddMarkupContent(0, "<div class=\"ifood-badge\">Turbo</div>");

        var pickupArea = IFoodOrderDisplay.PickupAreaText(Order);
        if (pickupArea != null)
        {
            builder.OpenElement(1, "div");
            builder.AddAttribute(2, "class", "ifood-badge");
            // The fixed "Vaga " prefix and the pickup area are added as two content nodes, so the
            // area value is HTML-encoded on its own.
            builder.AddContent(3, "Vaga ");
            builder.AddContent(4, pickupArea);
            builder.CloseElement();
        }

        var driver = IFoodOrderDisplay.DriverText(Order);
        if (driver != null)
        {
            builder.OpenElement(5, "div");
            builder.AddAttribute(6, "class", "ifood-badge ifood-badge-info");
            builder.AddContent(7, driver);
            builder.CloseElement();
        }
    }
}
