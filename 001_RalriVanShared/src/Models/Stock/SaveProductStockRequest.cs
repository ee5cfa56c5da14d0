/*
 * Sends a product's recipe lines and resale-tracking flag for saving.
 */
namespace RalriVan.Shared.Models.Stock;

public record SaveProductStockRequest(List<RecipeLineRequest> Recipe, bool TrackResale);
