/*
 * Immutable positional record describing a menu product, with its side dishes, sale channels and
 * optional pizza details.
 */
using RalriVan.Shared.Enums;
using RalriVan.Shared.Models.Product;
using RalriVan.Shared.Models.SideDish;

namespace RalriVan.Shared.Models.Menu
{
    /// <summary>
    /// The trailing flags default to false and Pizza defaults to null, so callers may omit them.
    /// </summary>
    public record MenuProductResponse(
        Guid Id,
        string Name,
        string Description,
        decimal Price,
        string ImageUrl,
        Guid? CategoryId,
        List<SideDishResponse> SideDishes,
        SaleChannel SaleChannels,
        bool SoldOut = false,
        bool OutsideSaleHours = false,
        bool Featured = false,
        bool CartSuggestion = false,
        PizzaResponse Pizza = null
    );
};
