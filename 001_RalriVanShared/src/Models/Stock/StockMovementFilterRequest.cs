using RalriVan.Shared.Enums;

namespace RalriVan.Shared.Models.Stock;

/// <summary>
/// Represents the parameters used to filter stock movement records based on pagination, item, type, and date range.
/// </summary>
/// <param name="PageIndex">The index of the page to retrieve. Defaults to 1.</param>
/// <param name="PageSize">The number of items to include per page. Defaults to 20.</param>
/// <param name="StockItemId">The identifier of the stock item to filter movements by, or <see langword="null"/> to include all stock items.</param>
/// <param name="Type">The type of stock movement to filter by, or <see langword="null"/> to include all movement types.</param>
/// <param name="From">The start date and time for the movement range, or <see langword="null"/> to include movements from the earliest
/// available date.</param>
/// <param name="To">The end date and time for the movement range, or <see langword="null"/> to include movements up to the latest available
/// date.</param>
public record StockMovementFilterRequest(
    int PageIndex = 1,
    int PageSize = 20,
    Guid? StockItemId = null,
    StockMovementType? Type = null,
    DateTimeOffset? From = null,
    DateTimeOffset? To = null
);
