namespace RalriVan.Utilities;

using RalriVan.Shared.Enums;

/// <summary>The choices shared by the product and option forms — an option only offers the ones it can use.</summary>
public static class StockTrackingOptions
{
    /// <summary>
    /// Resale is offered for products only; options are limited to none or recipe.
    /// </summary>
    public static readonly IReadOnlyList<(StockTracking Mode, string Label)> Product =
    [
        (StockTracking.None, "Não controlar"),
        (StockTracking.Resale, "Revenda"),
        (StockTracking.Recipe, "Ficha técnica"),
    ];

    public static readonly IReadOnlyList<(StockTracking Mode, string Label)> Option =
    [
        (StockTracking.None, "Não controlar"),
        (StockTracking.Recipe, "Ficha técnica"),
    ];
}
