/*
 * Contract for stock. It covers inventory items, movements that are registered through entries and
 * searched by page, and a report over an optional period. It also covers global settings, and the
 * per-product stock and per-option recipe lines that link menu items to inventory.
 */
using RalriVan.Models;
using RalriVan.Shared.Models.Stock;

namespace RalriVan.Services.Stock.Interfaces;

public interface IStockService
{
    Task<List<StockItemResponse>> GetItemsAsync();
    Task<ApiResult<StockItemResponse>> CreateItemAsync(CreateStockItemRequest request);
    Task<ApiResult<StockItemResponse>> UpdateItemAsync(Guid id, UpdateStockItemRequest request);

    Task<ApiResult<StockMovementResponse>> RegisterAsync(StockEntryRequest request);
    Task<PaginationResult<StockMovementResponse>> SearchMovementsAsync(StockMovementFilterRequest filter);
    Task<StockReportResponse> GetReportAsync(DateTimeOffset? from, DateTimeOffset? to);

    /// <summary>
    /// Settings are read and saved as one object through a request and response pair.
    /// </summary>
    Task<StockSettingsResponse> GetSettingsAsync();
    Task<ApiResult<StockSettingsResponse>> SaveSettingsAsync(StockSettingsRequest request);

    // Estoque do produto do cardápio.
    Task<ProductStockResponse?> GetProductStockAsync(Guid productId);
    /// <summary>
    /// The product stock lookup is nullable, so a product may have no stock record. Saving is keyed
    /// by the product Guid.
    /// </summary>
    Task<ApiResult<ProductStockResponse>> SaveProductStockAsync(Guid productId, SaveProductStockRequest request);

    // Ficha técnica de uma opção.
    Task<List<RecipeLineResponse>> GetOptionRecipeAsync(Guid itemId);
    Task<ApiResult<List<RecipeLineResponse>>> SaveOptionRecipeAsync(Guid itemId, SaveRecipeRequest request);
}
