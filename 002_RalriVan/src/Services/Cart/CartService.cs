/*
 * Searches carts through the API using a named HTTP client from the factory. The filter is
 * serialized to a JSON body and POSTed. The paged result is read back with the same JSON options.
 */
using System.Net.Http.Json;
using System.Text;
using System.Text.Json;
using RalriVan.Utilities;
using RalriVan.Models;
using RalriVan.Services.Cart.Interfaces;
using RalriVan.Shared.Models.Cart;

namespace RalriVan.Services.Cart;

public class CartService : BaseService, ICartService
{
    private readonly IHttpClientFactory _httpClientFactory;
    private const string BaseUrl = "/api/v1/cart";

    public CartService(IHttpClientFactory httpClientFactory)
    {
        _httpClientFactory = httpClientFactory;
    }

    public async Task<PaginationResult<CartResponse>?> SearchAsync(CartFilterRequest filter)
    {
        var client = _httpClientFactory.CreateClient(ClientName);
        var jsonContent = new StringContent(JsonSerializer.Serialize(filter, JsonConfiguration.DefaultOptions), Encoding.UTF8, "application/json");
        var response = await client.PostAsync("/api/v1/cart/search", jsonContent);
        // A non-success status gives null instead of error detail. Exceptions from the send or
        // from parsing are not caught here and reach the caller.
        if (!response.IsSuccessStatusCode) return null;

        var content = await response.Content.ReadAsStringAsync();
        return JsonSerializer.Deserialize<PaginationResult<CartResponse>>(content, JsonConfiguration.DefaultOptions);
    }
}
