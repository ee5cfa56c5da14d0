/*
 * Describes a recipe line, adding the stock item's name and unit.
 */
using RalriVan.Shared.Enums;

namespace RalriVan.Shared.Models.Stock;

public record RecipeLineResponse(
    Guid StockItemId,
    string StockItemName,
    StockUnit Unit,
    decimal Quantity
);
