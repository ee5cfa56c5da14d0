/*
 * Immutable record that carries a product's data outward, nesting its category, side dishes,
 * optional sale hours and optional pizza setup, plus flags for sync, sale channels, pausing and
 * featuring.
 */
using RalriVan.Shared.Enums;
using RalriVan.Shared.Models.Category;
using RalriVan.Shared.Models.Company;
using RalriVan.Shared.Models.SideDish;

namespace RalriVan.Shared.Models.Product;

/// <summary>
/// Positional record: the parameters with defaults are optional and must stay after the required
/// ones; unset, kitchen sending is on, channels are All, and the other flags are off or null.
/// </summary>
public record ProductResponse(
    Guid Id,
    string Name,
    string Description,
    decimal Price,
    bool Active,
    string ImageUrl,
    CategoryResponse Category,
    List<SideDishResponse> SideDishes,
    DateTimeOffset CreatedAt,
    DateTimeOffset? UpdatedAt,
    bool IFoodSynced = false,
    bool SendToKitchen = true,
    bool SoldOut = false,
    List<OpeningShiftResponse>? SaleHours = null,
    bool OutsideSaleHours = false,
    string? IntegrationWarning = null,
    bool Food99Synced = false,
    SaleChannel SaleChannels = SaleChannel.All,
    DateTimeOffset? PausedUntil = null,
    bool Featured = false,
    bool CartSuggestion = false,
    PizzaResponse? Pizza = null
);
