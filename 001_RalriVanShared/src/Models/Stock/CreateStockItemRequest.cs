/*
 * Carries the fields for creating a stock item; minimum quantity, cost and initial quantity
 * default to zero, and validation rejects negatives.
 */
using System.ComponentModel.DataAnnotations;
using RalriVan.Shared.Enums;

namespace RalriVan.Shared.Models.Stock;

public record CreateStockItemRequest(
    [Required][MaxLength(100)] string Name,
    [Required] StockUnit Unit,
    [Range(0, double.MaxValue)] decimal MinimumQuantity = 0,
    [Range(0, double.MaxValue)] decimal Cost = 0,
    [Range(0, double.MaxValue)] decimal InitialQuantity = 0
);
