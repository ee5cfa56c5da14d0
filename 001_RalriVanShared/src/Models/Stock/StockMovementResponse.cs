/*
 * Immutable record describing one stock movement, with its item's name and unit and an optional
 * order reference.
 */
using RalriVan.Shared.Enums;

namespace RalriVan.Shared.Models.Stock;

public record StockMovementResponse(
    Guid Id,
    Guid StockItemId,
    string StockItemName,
    StockUnit Unit,
    StockMovementType Type,
    decimal Quantity,
    decimal? UnitCost,
    Guid? OrderId,
    int? OrderNumber,
    string UserName,
    string Note,
    DateTimeOffset CreatedAt);
