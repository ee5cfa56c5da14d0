/*
 * One recipe line: a stock item and its non-negative quantity.
 */
using System.ComponentModel.DataAnnotations;

namespace RalriVan.Shared.Models.Stock;

public record RecipeLineRequest(
    [Required] Guid StockItemId,
    [Range(0, double.MaxValue)] decimal Quantity
);
