/*
 * Stock client whose methods only choose the HTTP verb, path, request body and failure text. All
 * transport and parsing is delegated to the BaseService helpers GetJsonAsync, SendJsonAsync and
 * SearchJsonAsync. Reads return a nullable value, and saves return an ApiResult with the given
 * error message.
 */
using System.Net.Http;
using System.Text.Json;
using RalriVan.Models;
using RalriVan.Services.Stock.Interfaces;
using RalriVan.Shared.Models.Stock;

namespace RalriVan.Services.Stock;

public class StockService : BaseService, IStockService
{
    private readonly IHttpClientFactory _httpClientFactory;
    private const string BaseUrl = "/api/v1/stock";

    public StockService(IHttpClientFactory httpClientFactory)
        => _httpClientFactory = httpClientFactory;

    /// <summary>
    /// Each access asks the factory for a client, so every call gets its own HttpClient built from
    /// ClientName.
    /// </summary>
    private HttpClient Client => _httpClientFactory.CreateClient(ClientName);

    /// <summary>
    /// Some paths are written out in full and others use BaseUrl; both start with "/api/v1/stock".
    /// </summary>
    public Task<List<StockItemResponse>?> GetItemsAsync()
        => GetJsonAsync<List<StockItemResponse>>(Client, "/api/v1/stock/items");

    public Task<StockSettingsResponse?> GetSettingsAsync()
        => GetJsonAsync<StockSettingsResponse>(Client, "/api/v1/stock/settings");

    public Task<ApiResult<StockSettingsResponse>> SaveSettingsAsync(StockSettingsRequest request)
        => SendJsonAsync<StockSettingsResponse>(Client, HttpMethod.Put, "/api/v1/stock/settings", request,
            "Erro ao salvar o modo do estoque.");

    public Task<ProductStockResponse?> GetProductStockAsync(Guid productId)
        => GetJsonAsync<ProductStockResponse>(Client, $"{BaseUrl}/product/{productId}");

    public Task<ApiResult<ProductStockResponse>> SaveProductStockAsync(Guid productId, SaveProductStockRequest request)
        => SendJsonAsync<ProductStockResponse>(Client, HttpMethod.Put, $"{BaseUrl}/product/{productId}", request,
            "Erro ao salvar a ficha técnica.");

    public Task<List<RecipeLineResponse>?> GetOptionRecipeAsync(Guid itemId)
        => GetJsonAsync<List<RecipeLineResponse>>(Client, $"{BaseUrl}/option/{itemId}");

    public Task<ApiResult<List<RecipeLineResponse>>> SaveOptionRecipeAsync(Guid itemId, SaveRecipeRequest request)
        => SendJsonAsync<List<RecipeLineResponse>>(Client, HttpMethod.Put, $"{BaseUrl}/option/{itemId}", request,
            "Erro ao salvar a ficha técnica.");

    public Task<PaginationResult<StockMovementResponse>?> SearchMovementsAsync(StockMovementFilterRequest filter)
        => SearchJsonAsync<StockMovementResponse>(Client, "/api/v1/stock/movements/search", filter);

    public Task<StockReportResponse?> GetReportAsync(DateTimeOffset? from, DateTimeOffset? to)
    {
        // Only the bounds that have a value become query parts. Each is written in the round-trip
        // "o" format, which keeps the offset, and is escaped so that '+' and ':' survive in the
        // query.
        var parts = new[] { ("from", from), ("to", to) }
            .Where(p => p.Item2.HasValue)
            .Select(p => $"{p.Item1}={Uri.EscapeDataString(p.Item2!.Value.ToString("o"))}")
            .ToList();
        // With no bounds the URL has no '?'. With only "to" set, it becomes ".../report?to=…", and
        // both bounds are joined with '&'.
        var url = "/api/v1/stock/report" + (parts.Count > 0 ? "?" + string.Join("&", parts) : "");
        return GetJsonAsync<StockReportResponse>(Client, url);
    }

    public Task<ApiResult<StockItemResponse>> CreateItemAsync(CreateStockItemRequest request)
        => SendJsonAsync<StockItemResponse>(Client, HttpMethod.Post, "/api/v1/stock/items", request,
            "Erro ao criar insumo.");

    public Task<ApiResult<StockItemResponse>> UpdateItemAsync(Guid id, UpdateStockItemRequest request)
        => SendJsonAsync<StockItemResponse>(Client, HttpMethod.Put, $"{BaseUrl}/items/{id}", request,
            "Erro ao atualizar insumo.");

    /// <summary>
    /// A movement is posted to the singular "movement" path, while searches go to
    /// "movements/search".
    /// </summary>
    public Task<ApiResult<StockMovementResponse>> RegisterAsync(StockEntryRequest request)
        => SendJsonAsync<StockMovementResponse>(Client, HttpMethod.Post, "/api/v1/stock/movement", request,
            "Erro ao lançar no estoque.");
}
