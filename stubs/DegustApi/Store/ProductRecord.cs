// Stand-in for the backend API, written for RalriVan: a product of the menu.
using RalriVan.Shared.Enums;
using RalriVan.Shared.Models.Company;
using RalriVan.Shared.Models.Product;
using RalriVan.Shared.Rules;

namespace DegustApi.Store;

/// <summary>
/// What was saved for a product; its category and option groups are kept by id, so a response
/// always shows them as they are now. The pizza's own groups (one per part) are kept apart from
/// the groups picked in the product form.
/// </summary>
public sealed class ProductRecord
{
    public Guid Id { get; init; } = Guid.NewGuid();
    public string Name { get; set; } = "";
    public string Description { get; set; } = "";
    public decimal Price { get; set; }
    public bool Active { get; set; } = true;
    public string ImageUrl { get; set; } = "";
    public Guid CategoryId { get; set; }
    public List<Guid> SideDishIds { get; set; } = [];
    public bool SendToKitchen { get; set; } = true;
    public SaleChannel SaleChannels { get; set; } = SaleChannel.All;
    public List<OpeningShiftResponse> SaleHours { get; set; } = [];
    public DateTimeOffset? PausedUntil { get; set; }
    public bool Featured { get; set; }
    public bool CartSuggestion { get; set; }
    public PizzaResponse? Pizza { get; set; }
    public List<Guid> PizzaSideDishIds { get; set; } = [];
    public DateTimeOffset CreatedAt { get; init; }
    public DateTimeOffset? UpdatedAt { get; set; }

    /// <summary>
    /// The product as the app reads it at <paramref name="now"/>: outside its sale hours by the
    /// Brazil clock, sold out when stock blocks sales and its resale item has run out (a pause is
    /// PausedUntil, apart), its groups (the pizza's after the picked ones).
    /// </summary>
    public ProductResponse ToResponse(DataStore store, DateTimeOffset now)
    {
        var category = store.Categories.First(c => c.Id == CategoryId);
        var groups = SideDishIds.Concat(PizzaSideDishIds)
            .Select(id => store.SideDishes.FirstOrDefault(s => s.Id == id))
            .OfType<SideDishRecord>()
            .Select(s => s.ToResponse(store))
            .ToList();
        var resale = store.StockItems.FirstOrDefault(i => i.ProductId == Id && i.Active);
        return new ProductResponse(
            Id, Name, Description, Price, Active, ImageUrl, category, groups, CreatedAt, UpdatedAt,
            IFoodSynced: InIFood(store),
            SendToKitchen: SendToKitchen,
            SoldOut: store.StockMode == StockMode.Block && resale is not null && resale.Balance(store) <= 0,
            SaleHours: [.. SaleHours],
            OutsideSaleHours: !ProductSaleHours.IsOnSale(SaleHours, StoreRules.ToBrazil(now)),
            Food99Synced: InFood99(store),
            SaleChannels: SaleChannels,
            PausedUntil: PausedUntil,
            Featured: Featured,
            CartSuggestion: CartSuggestion,
            Pizza: Pizza);
    }

    /// <summary>Whether the store's iFood catalog holds this product (sent from here).</summary>
    public bool InIFood(DataStore store) => store.IFood.Catalog.Any(e => e.ProductId == Id);

    /// <summary>Whether the store's 99Food menu holds this product (sent from here).</summary>
    public bool InFood99(DataStore store) => store.Food99.Menu.Any(m => m.ProductId == Id);
}
