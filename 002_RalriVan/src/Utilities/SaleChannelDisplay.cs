namespace RalriVan.Utilities;

using RalriVan.Shared.Enums;
using RalriVan.Shared.Models.Product;
using RalriVan.Shared.Rules;

/// <summary>How the place picker's channels read. The list lives in <see cref="SaleChannelRules"/>.</summary>
public static class SaleChannelDisplay
{
    /// <summary>
    /// Unknown channels get no class rather than throwing, so a new enum value still renders.
    /// </summary>
    public static string Css(SaleChannel channel) => channel switch
    {
        SaleChannel.Counter => "ch-counter",
        SaleChannel.Table => "ch-table",
        SaleChannel.Delivery => "ch-delivery",
        SaleChannel.IFood => "ch-ifood",
        SaleChannel.Food99 => "ch-food99",
        _ => string.Empty,
    };

    /// <summary>The platform channels this product may be on — its <c>IFoodSynced</c> / <c>Food99Synced</c> flags, gated on the venue being connected at all.</summary>
    public static IReadOnlyList<SaleChannel> Available(ProductResponse? product, bool iFoodConnected, bool food99Connected) =>
        Available(iFoodConnected && (product?.IFoodSynced ?? false), food99Connected && (product?.Food99Synced ?? false));

    /// <summary>
    /// Every channel other than the two platforms is always kept; the order is the one
    /// SaleChannelRules gives.
    /// </summary>
    public static IReadOnlyList<SaleChannel> Available(bool iFood, bool food99) =>
        SaleChannelRules.Channels
            .Where(channel => channel switch
            {
                SaleChannel.IFood => iFood,
                SaleChannel.Food99 => food99,
                _ => true,
            })
            .ToList();
}
