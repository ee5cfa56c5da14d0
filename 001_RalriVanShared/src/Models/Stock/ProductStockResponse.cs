/*
 * Returns a product's recipe lines together with its resale-tracking flag.
 */
namespace RalriVan.Shared.Models.Stock;

public record ProductStockResponse(List<RecipeLineResponse> Recipe, bool TrackResale);
