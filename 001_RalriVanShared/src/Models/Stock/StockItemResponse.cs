using System;
using RalriVan.Shared.Enums;

namespace RalriVan.Shared.Models.Stock;

/// <summary>
/// Represents the details of a stock item, including its identification, quantity, cost, and status.
/// </summary>
/// <param name="Id">The unique identifier of the stock item.</param>
/// <param name="Name">The descriptive name of the stock item.</param>
/// <param name="Unit">The unit of measurement used for the stock item.</param>
/// <param name="Quantity">The current quantity available in stock.</param>
/// <param name="MinimumQuantity">The minimum quantity required to avoid low-stock notifications.</param>
/// <param name="Cost">The cost value associated with the stock item.</param>
/// <param name="Active">A value indicating whether the stock item is currently active and can be used for recipes.</param>
/// <param name="CreatedAt">The date and time when the stock item was created.</param>
/// <param name="UpdatedAt">The date and time of the last update made to the stock item, or null if never updated.</param>
/// <param name="ProductId">The unique identifier of the product linked as a recipe, or null if not a product-based recipe.</param>
public record StockItemResponse(
    Guid                Id,
    string              Name,
    StockUnit           Unit,
    decimal             Quantity,
    decimal             MinimumQuantity,
    decimal             Cost,
    bool                Active,
    DateTimeOffset      CreatedAt,
    DateTimeOffset?     UpdatedAt,
    Guid?               ProductId = null
);
