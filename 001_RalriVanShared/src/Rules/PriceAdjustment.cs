using RalriVan.Shared.Enums;

namespace RalriVan.Shared.Rules;

/// <summary>Promotion arithmetic; shared so an adjusted price shows in the portal too.</summary>
public static class PriceAdjustment
{
    /// <summary>The price after an adjustment: a percentage of it, otherwise an amount added.</summary>
    public static decimal Apply(decimal price, PriceAdjustmentKind kind, decimal value)
        => kind == PriceAdjustmentKind.Percent ? Math.Round(price * (1 + value / 100m), 2, MidpointRounding.AwayFromZero)
            : Math.Round(price + value, 2, MidpointRounding.AwayFromZero);
}
