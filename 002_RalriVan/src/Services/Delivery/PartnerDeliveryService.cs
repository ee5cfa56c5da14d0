/*
 * Wraps the partner delivery endpoints for one order: listing partners, getting quotes, requesting
 * a courier with a chosen quote, reading the delivery, cancelling it and answering an address
 * change. Each method is one call to an inherited BaseService helper, on a path built from BaseUrl
 * and the order id. Reads return a nullable value or a list, while actions return an ApiResult.
 */
using System.Net.Http.Json;
using System.Text.Json;
using RalriVan.Models;
using RalriVan.Services.Delivery.Interfaces;
using RalriVan.Shared.Enums;
using RalriVan.Shared.Models.Delivery;
using RalriVan.Shared.Models.Order;
using RalriVan.Utilities;

namespace RalriVan.Services.Delivery;

public class PartnerDeliveryService(IHttpClientFactory httpClientFactory) : BaseService, IPartnerDeliveryService
{
    private readonly IHttpClientFactory _httpClientFactory = httpClientFactory;

    private const string BaseUrl = "/api/v1/delivery";

    private HttpClient Client => _httpClientFactory.CreateClient(ClientName);

    /// <summary>
    /// A null answer from GetJsonAsync becomes an empty list, so callers can enumerate the result
    /// without a null check.
    /// </summary>
    public async Task<IReadOnlyList<DeliveryPartner>> GetPartnersAsync()
        => await GetJsonAsync<List<DeliveryPartner>>(Client, $"/api/v1/delivery/partners") ?? [];

    /// <summary>
    /// readyInMinutes defaults to null and is passed unchanged into PartnerQuoteRequest as the POST
    /// body.
    /// </summary>
    public Task<ApiResult<List<PartnerQuoteResponse>>> QuoteAsync(Guid orderId, int? readyInMinutes = null)
        => SendJsonAsync<List<PartnerQuoteResponse>>(Client, HttpMethod.Post,
            $"{BaseUrl}/order/{orderId}/quotes", new PartnerQuoteRequest(readyInMinutes),
            "Erro ao cotar a entrega.");

    /// <summary>
    /// The partner and quoteId are forwarded unchanged in the body. Nothing here checks that the
    /// quote belongs to this order.
    /// </summary>
    public Task<ApiResult<OrderResponse>> RequestAsync(Guid orderId, DeliveryPartner partner, string quoteId)
        => SendJsonAsync<OrderResponse>(Client, HttpMethod.Post,
            $"{BaseUrl}/order/{orderId}/request", new RequestPartnerDeliveryRequest(partner, quoteId),
            "Erro ao chamar o entregador.");

    public Task<PartnerDeliveryResponse?> GetAsync(Guid orderId)
        => GetJsonAsync<PartnerDeliveryResponse>(Client, $"{BaseUrl}/order/{orderId}");

    /// <summary>
    /// Unlike GetAsync, this read goes through GetResultAsync, so it returns an ApiResult that can
    /// carry the failure message instead of a bare nullable value.
    /// </summary>
    public Task<ApiResult<List<DeliveryCancelReasonResponse>>> GetCancelReasonsAsync(Guid orderId)
        => GetResultAsync<List<DeliveryCancelReasonResponse>>(Client, $"{BaseUrl}/order/{orderId}/cancel-reasons",
            "Erro ao buscar os motivos de cancelamento.");

    public Task<ApiResult<OrderResponse>> CancelAsync(Guid orderId, string reasonCode)
        => SendJsonAsync<OrderResponse>(Client, HttpMethod.Post,
            $"{BaseUrl}/order/{orderId}/cancel", new CancelPartnerDeliveryRequest(reasonCode),
            "Erro ao cancelar a entrega.");

    /// <summary>
    /// The flag picks the last path segment: true posts to address-change/accept and false to
    /// address-change/deny, both with an empty object as the body.
    /// </summary>
    public Task<ApiResult<OrderResponse>> AnswerAddressChangeAsync(Guid orderId, bool accept)
        => SendJsonAsync<OrderResponse>(Client, HttpMethod.Post,
            $"{BaseUrl}/order/{orderId}/address-change/{(accept ? "accept" : "deny")}", new { },
            "Erro ao responder a mudança de endereço.");
}
