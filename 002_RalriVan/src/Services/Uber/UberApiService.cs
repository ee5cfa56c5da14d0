/*
 * Forwards each call to a path under /api/v1/uber and returns the answer as an ApiResult. The
 * BaseService helpers receive the Portuguese message to show when a call fails.
 */
using RalriVan.Models;
using RalriVan.Services.Uber.Interfaces;
using RalriVan.Shared.Models.Delivery;
using RalriVan.Shared.Models.Uber;

namespace RalriVan.Services.Uber;

/// <summary>
/// Client for the store API's Uber calls: the link (credentials and settings) and the changes to a
/// delivery already requested for an order. The store API is the one that talks to Uber.
/// </summary>
public class UberApiService(IHttpClientFactory httpClientFactory) : BaseService, IUberApiService
{
    private readonly IHttpClientFactory _httpClientFactory = httpClientFactory;

    private const string BaseUrl = "/api/v1/uber";

    /// <summary>
    /// The factory builds a new client on each access, using the name in ClientName, so every call
    /// gets that client's configured setup.
    /// </summary>
    private HttpClient Client => _httpClientFactory.CreateClient(ClientName);

    public Task<ApiResult<UberStatusResponse>> GetStatusAsync()
        => GetResultAsync<UberStatusResponse>(Client, $"{BaseUrl}/status", "Erro ao consultar a integração com a Uber.");

    public Task<ApiResult<UberStatusResponse>> SaveCredentialsAsync(UberCredentialsRequest request)
        => SendJsonAsync<UberStatusResponse>(Client, HttpMethod.Put, $"{BaseUrl}/credentials", request,
            "Erro ao salvar as credenciais da Uber.");

    /// <summary>
    /// The answer is only a bool, so the page has no status to show after disconnecting unless it
    /// fetches one again with GetStatusAsync.
    /// </summary>
    public Task<ApiResult<bool>> RemoveCredentialsAsync()
        => DeleteJsonAsync(Client, $"{BaseUrl}/credentials", "Erro ao desconectar a Uber.");

    public Task<ApiResult<UberStatusResponse>> SaveSettingsAsync(UberSettingsRequest request)
        => SendJsonAsync<UberStatusResponse>(Client, HttpMethod.Put, $"{BaseUrl}/settings", request,
            "Erro ao salvar as configurações da Uber.");

    /// <summary>
    /// The order's Guid goes into the path, so this changes only the delivery already requested for
    /// that order.
    /// </summary>
    public Task<ApiResult<PartnerDeliveryResponse>> EditDeliveryAsync(Guid orderId, UberDeliveryEditRequest request)
        => SendJsonAsync<PartnerDeliveryResponse>(Client, HttpMethod.Patch, $"{BaseUrl}/order/{orderId}", request,
            "Erro ao alterar a entrega na Uber.");

    public Task<ApiResult<PartnerDeliveryResponse>> RequestRefundAsync(Guid orderId, UberRefundRequest request)
        => SendJsonAsync<PartnerDeliveryResponse>(Client, HttpMethod.Post, $"{BaseUrl}/order/{orderId}/refund", request,
            "Erro ao pedir o reembolso à Uber.");
}
