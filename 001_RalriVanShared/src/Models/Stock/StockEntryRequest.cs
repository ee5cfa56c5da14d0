using System.ComponentModel.DataAnnotations;
using RalriVan.Shared.Enums;

namespace RalriVan.Shared.Models.Stock;

/// <summary>
/// Represents a request to record a stock movement entry, such as purchases or waste, for a specific item.
/// </summary>
/// <param name="StockItemId">The unique identifier of the stock item to be moved.</param>
/// <param name="Type">The type of stock movement to record (for example, purchase or waste). Determines how the movement affects inventory
/// levels.</param>
/// <param name="Quantity">The quantity of the stock item to move. Must be a positive value representing the amount affected by the movement.</param>
/// <param name="UnitCost">The cost per unit for this stock movement, or null if the cost is not specified. Used to calculate the total value of
/// the movement when applicable.</param>
/// <param name="Note">Optional. A note or description providing additional context for the stock movement.</param>
public record StockEntryRequest(
    [property: Required] Guid StockItemId,
    [property: Required] StockMovementType Type,
    [property: Required] decimal Quantity,
    decimal? UnitCost = null,
    string? Note = null
);
