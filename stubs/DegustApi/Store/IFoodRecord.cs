// Stand-in for the backend API, written for RalriVan: the store's iFood link and what iFood holds
// for it.
using RalriVan.Shared.Enums;
using RalriVan.Shared.Models.IFood;
using RalriVan.Shared.Rules;

namespace DegustApi.Store;

/// <summary>
/// The link is made by support and released on iFood's partner portal, outside the app: only
/// POST /stub/ifood/connection changes it. Until then the store is not linked. Pauses, prices and
/// the catalog are what the app sent; the reviews are the ones iFood sent (POST /stub/ifood/reviews).
/// </summary>
public sealed class IFoodRecord
{
    public string? MerchantId { get; set; }
    public IFoodConnectionStatus Status { get; set; } = IFoodConnectionStatus.NotLinked;
    public List<IFoodPauseRecord> Pauses { get; } = [];
    public IFoodPricingResponse Pricing { get; set; } = new(0, MarketplacePriceRules.DefaultRounding, []);
    public List<IFoodCatalogEntry> Catalog { get; } = [];
    public List<IFoodReviewResponse> Reviews { get; } = [];
}

/// <summary>A pause of the store on iFood, with the reason the app gave.</summary>
public sealed class IFoodPauseRecord
{
    public string Id { get; init; } = Guid.NewGuid().ToString();
    public string Description { get; init; } = "";
    public DateTimeOffset Start { get; init; }
    public DateTimeOffset End { get; init; }

    public IFoodPauseResponse ToResponse() => new(Id, Description, Start, End);
}

/// <summary>
/// An item of the store's iFood catalog: sent from a PDV product (ProductId) or made on iFood
/// itself (POST /stub/ifood/catalog). Channels lists the channels it is sold on, with its price and
/// whether it is available there.
/// </summary>
public sealed class IFoodCatalogEntry
{
    public string Category { get; set; } = "";
    public string Name { get; set; } = "";
    public string? Description { get; set; }
    public Guid? ProductId { get; init; }
    public List<IFoodContextStateResponse> Channels { get; set; } = [];
}
