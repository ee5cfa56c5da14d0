/*
 * Wraps the courier endpoints of the server API. Each public method is a single call to an
 * inherited BaseService helper, with a path under BaseUrl, an optional JSON body and a Portuguese
 * error text passed along for failures. Searches and reads hand back the decoded body directly,
 * while writes return an ApiResult that carries either the value or the failure message.
 */
using System.Net.Http.Json;
using RalriVan.Models;
using RalriVan.Services.Courier.Interfaces;
using RalriVan.Shared.Models.Courier;
using RalriVan.Shared.Models.Order;
using RalriVan.Utilities;

namespace RalriVan.Services.Courier;

public class CourierService(IHttpClientFactory httpClientFactory) : BaseService, ICourierService
{
    private readonly IHttpClientFactory _httpClientFactory = httpClientFactory;

    private const string BaseUrl = "/api/v1/courier";

    /// <summary>
    /// Builds a fresh client from the factory on every access, using the ClientName inherited from
    /// BaseService. Each method call therefore gets its own instance, and no client is kept in a
    /// field.
    /// </summary>
    private HttpClient Client => _httpClientFactory.CreateClient(ClientName);

    public Task<PaginationResult<CourierResponse>?> SearchAsync(CourierFilterRequest filter) => SearchJsonAsync<CourierResponse>(Client, "/api/v1/courier/search", filter);

    public Task<List<CourierResponse>> GetActiveAsync() => GetJsonAsync<List<CourierResponse>>(Client, "/api/v1/courier/active");

    public Task<ApiResult<CourierResponse>> CreateAsync(CreateCourierRequest request)
        => SendJsonAsync<CourierResponse>(Client, HttpMethod.Post, BaseUrl, request, "Erro ao cadastrar o entregador.");

    public Task<ApiResult<CourierResponse>> UpdateAsync(Guid id, UpdateCourierRequest request)
        => SendJsonAsync<CourierResponse>(Client, HttpMethod.Patch, $"{BaseUrl}/{id}", request, "Erro ao salvar o entregador.");

    /// <summary>
    /// The order and courier ids travel in the JSON body of a POST to the shared assign path, not
    /// in the URL.
    /// </summary>
    public Task<ApiResult<OrderResponse>> AssignAsync(Guid orderId, Guid courierId)
        => SendJsonAsync<OrderResponse>(Client, HttpMethod.Post, $"{BaseUrl}/assign", new AssignCourierRequest(orderId, courierId),
            "Erro ao chamar o entregador.");

    public Task<CourierStatementResponse?> GetStatementAsync(Guid courierId) => GetJsonAsync<CourierStatementResponse>(Client, $"{BaseUrl}/{courierId}/statement");

    public Task<ApiResult<CourierSettlementResponse>> SettleAsync(Guid courierId, bool paidFromCashRegister)
        => SendJsonAsync<CourierSettlementResponse>(Client, HttpMethod.Post, $"{BaseUrl}/{courierId}/settle", new SettleCourierRequest(paidFromCashRegister),
            "Erro ao fazer o acerto.");

    /// <summary>
    /// An empty object is sent as the body so the helper still posts JSON. The order id, not a
    /// courier id, picks the target.
    /// </summary>
    public Task<ApiResult<OrderResponse>> CancelAsync(Guid orderId)
        => SendJsonAsync<OrderResponse>(Client, HttpMethod.Post, $"{BaseUrl}/order/{orderId}/cancel", new { }, "Erro ao cancelar o entregador.");
}
