/*
 * Wraps the 99Food integration endpoints of the server. These cover answers to cancellation and
 * refund requests, cash confirmation, the connection status, store status and settings, pricing
 * and the menu. Each method is one call to an inherited BaseService helper. Actions with no data
 * post an empty object as the body. Every ApiResult call passes the same IntegrationError text, so
 * a failure message here does not say which operation failed.
 */
using System.Net.Http.Json;
using System.Text.Json;
using RalriVan.Models;
using RalriVan.Services.Food99.Interfaces;
using RalriVan.Shared.Models.Food99;
using RalriVan.Utilities;

namespace RalriVan.Services.Food99;

public class Food99ApiService(IHttpClientFactory httpClientFactory) : BaseService, IFood99ApiService
{
    private readonly IHttpClientFactory _httpClientFactory = httpClientFactory;

    private const string BaseUrl = "/api/v1/food99";

    /// <summary>
    /// This shared failure text is used by every method that returns an ApiResult.
    /// GetConnectionAsync does not use it and yields a nullable value instead.
    /// </summary>
    private const string IntegrationError = "Não foi possível falar com o servidor da integração 99Food agora. Tente de novo.";

    private HttpClient Client => _httpClientFactory.CreateClient(ClientName);

    /// <summary>
    /// The agree flag is the only payload; the order id in the path selects which cancellation
    /// request is answered.
    /// </summary>
    public Task<ApiResult<bool>> AnswerCancellationAsync(Guid orderId, bool agree) =>
        SendJsonAsync<bool>(Client, HttpMethod.Post, $"{BaseUrl}/orders/{orderId}/cancellation-request", new Food99CancellationAnswerRequest(agree),
            IntegrationError);

    /// <summary>
    /// reasonId travels in the body alongside agree, whether agree is true or false.
    /// </summary>
    public Task<ApiResult<bool>> AnswerRefundAsync(Guid orderId, bool agree, string reasonId) =>
        SendJsonAsync<bool>(Client, HttpMethod.Post, $"{BaseUrl}/orders/{orderId}/refund-request", new Food99RefundAnswerRequest(agree, reasonId),
            IntegrationError);

    public Task<ApiResult<bool>> ConfirmCashAsync(Guid orderId) =>
        SendJsonAsync<bool>(Client, HttpMethod.Post, $"{BaseUrl}/orders/{orderId}/cash-received", new { }, IntegrationError);

    /// <summary>Consulta o vínculo da integração</summary>
    /// <returns>Status do vínculo</returns>
    public Task<Food99ConnectionResponse?> GetConnectionAsync() => GetJsonAsync<Food99ConnectionResponse?>(Client, "/api/v1/food99/connection");

    /// <summary>
    /// Reads use GetResultAsync, so they report failures through the ApiResult, unlike
    /// GetConnectionAsync.
    /// </summary>
    public Task<ApiResult<Food99StoreResponse>> GetStoreAsync() => GetResultAsync<Food99StoreResponse>(Client, "/api/v1/food99/store", IntegrationError);

    public Task<ApiResult<Food99StoreResponse>> SetStatusAsync(Food99StoreStatusRequest request) =>
        SendJsonAsync<Food99StoreResponse>(Client, HttpMethod.Post, "/api/v1/food99/store/status", request, IntegrationError);

    public Task<ApiResult<Food99StoreResponse>> SetBusyAsync(Food99BusyRequest request) =>
        SendJsonAsync<Food99StoreResponse>(Client, HttpMethod.Post, "/api/v1/food99/store/busy", request, IntegrationError);

    public Task<ApiResult<Food99StoreResponse>> ApplySettingsAsync(Food99SettingsRequest request) =>
        SendJsonAsync<Food99StoreResponse>(Client, HttpMethod.Post, "/api/v1/food99/store/settings", request, IntegrationError);

    public Task<ApiResult<Food99PricingResponse>> GetPricingAsync() =>
        GetResultAsync<Food99PricingResponse>(Client, "/api/v1/food99/pricing", IntegrationError);

    /// <summary>
    /// The whole pricing request is sent with PUT, while SetPriceRuleAsync below sends one rule
    /// change with PATCH. Both expect a Food99PricingResponse back.
    /// </summary>
    public Task<ApiResult<Food99PricingResponse>> SavePricingAsync(Food99PricingRequest request) =>
        SendJsonAsync<Food99PricingResponse>(Client, HttpMethod.Put, "/api/v1/food99/pricing", request, IntegrationError);

    public Task<ApiResult<Food99PricingResponse>> SetPriceRuleAsync(Food99PriceRuleChangeRequest request) =>
        SendJsonAsync<Food99PricingResponse>(Client, HttpMethod.Patch, "/api/v1/food99/pricing/rule", request, IntegrationError);

    public Task<ApiResult<Food99MenuResponse>> GetMenuAsync() =>
        GetResultAsync<Food99MenuResponse>(Client, "/api/v1/food99/menu", IntegrationError);

    /// <summary>
    /// SendMenuAsync and ImportMenuAsync both post an empty body. They differ only in path and in
    /// the response type they decode.
    /// </summary>
    public Task<ApiResult<Food99MenuResponse>> SendMenuAsync() =>
        SendJsonAsync<Food99MenuResponse>(Client, HttpMethod.Post, "/api/v1/food99/menu", new { }, IntegrationError);

    public Task<ApiResult<Food99MenuImportResponse>> ImportMenuAsync() =>
        SendJsonAsync<Food99MenuImportResponse>(Client, HttpMethod.Post, "/api/v1/food99/menu/import", new { }, IntegrationError);
}
