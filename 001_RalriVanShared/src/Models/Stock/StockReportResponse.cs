/*
 * Immutable report records: one line per stock item with quantities and costs, plus a wrapper
 * adding report-wide figures.
 */
using RalriVan.Shared.Enums;

namespace RalriVan.Shared.Models.Stock;

public record StockReportLineResponse(
    Guid Id,
    string Name,
    StockUnit Unit,
    bool Resale,
    bool Active,
    decimal Balance,
    decimal MinimumQuantity,
    decimal Cost,
    decimal Purchased,
    decimal Consumed,
    decimal Lost,
    decimal Adjusted,
    decimal ConsumptionCost,
    decimal LossCost,
    decimal StockValue);

/// <summary>
/// Wraps the lines with summary totals; BelowMinimum is an integer count, unlike the decimal
/// amounts.
/// </summary>
public record StockReportResponse(
    List<StockReportLineResponse> Lines,
    decimal StockValue,
    decimal ConsumptionCost,
    decimal LossCost,
    int BelowMinimum);
