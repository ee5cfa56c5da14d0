using RalriVan.Models;
using RalriVan.Services.Offline;
using RalriVan.Services.Order.Interfaces;
using RalriVan.Shared.Enums;
using RalriVan.Shared.Models.Order;
using RalriVan.Utilities;
using System.Net;
using System.Text;
using System.Text.Json;

namespace RalriVan.Services.Order
{
    /// <summary>
    /// Serviço de pedidos (REST) com suporte ao Modo Offline: criação e troca de
    /// itens são enfileiradas quando não há conexão; troca de status exige conexão.
    /// </summary>
    public class OrderService : BaseService, IOrderService
    {
        private readonly IHttpClientFactory _httpClientFactory;
        private readonly IConnectivityService _connectivity;
        private readonly IOfflineOrderService _offline;
        private const string BaseUrl = "/api/v1/order";

        public OrderService(
            IHttpClientFactory httpClientFactory,
            IConnectivityService connectivity,
            IOfflineOrderService offline)
        {
            _httpClientFactory = httpClientFactory;
            _connectivity = connectivity;
            _offline = offline;
        }

        /// <summary>
        /// Pesquisa pedidos com filtros e paginação no servidor.
        /// </summary>
        public async Task<PaginationResult<OrderResponse>?> GetAllAsync(int pageIndex = 1, int pageSize = 50, OrderFilterRequest? filters = null)
        {
            var httpClient = _httpClientFactory.CreateClient(ClientName);
            var filter = filters ?? new OrderFilterRequest();
            // The filter is flattened into one anonymous object next to the paging values, so the
            // server sees a single flat body. A null filter still sends every field, with its
            // default value.
            var payload = JsonSerializer.Serialize(new
            {
                pageIndex,
                pageSize,
                filter.SearchTerm,
                filter.Status,
                filter.Source,
                filter.Payment,
                filter.DateFrom,
                filter.DateTo
            }, JsonConfiguration.DefaultOptions);
            var content = new StringContent(payload, Encoding.UTF8, "application/json");

            // Search goes out as a POST with a JSON body rather than as query parameters. Any
            // non-success status returns null, so null means "request failed", not "no results".
            var response = await httpClient.PostAsync($"{BaseUrl}/search", content);
            if (!response.IsSuccessStatusCode)
            {
                return null;
            }

            var json = await response.Content.ReadAsStringAsync();
            return JsonSerializer.Deserialize<PaginationResult<OrderResponse>>(json, JsonConfiguration.DefaultOptions);
        }

        /// <summary>
        /// Lista pedidos por <c>Status</c> (opcional — sem ele traz todos) e devolve o
        /// array inteiro (sem paginação). <paramref name="terminalFrom"/>, quando
        /// informado, segue para o servidor como filtro dos pedidos em status terminais.
        /// </summary>
        public async Task<List<OrderResponse>?> GetByStatusAsync(DateTimeOffset? terminalFrom, params OrderStatus[] statuses)
        {
            var httpClient = _httpClientFactory.CreateClient(ClientName);
            var query = new List<string>();
            if (statuses is { Length: > 0 })
            {
                // Each status becomes its own repeated statuses= parameter, for example
                // statuses=Open&statuses=Ready. With no statuses the parameter is left out and the
                // server lists every status.
                query.AddRange(statuses.Select(s => $"statuses={s}"));
            }
            if (terminalFrom is { } from)
            {
                // The round-trip "o" format keeps the offset, and escaping is needed because "+"
                // and ":" in it would otherwise be misread in a query string.
                query.Add("terminalFrom=" + Uri.EscapeDataString(from.ToString("o")));
            }

            var suffix = query.Count > 0 ? "?" + string.Join("&", query) : string.Empty;
            var response = await httpClient.GetAsync($"{BaseUrl}/list{suffix}");
            if (!response.IsSuccessStatusCode)
            {
                return null;
            }

            var json = await response.Content.ReadAsStringAsync();
            return JsonSerializer.Deserialize<List<OrderResponse>>(json, JsonConfiguration.DefaultOptions);
        }

        /// <summary>
        /// Cria um pedido no servidor e, offline/indisponível, enfileira-o para envio
        /// posterior. A external key de cada produto é gerada no cliente antes do
        /// POST/enfileiramento para o servidor poder deduplicar reenvios.
        /// </summary>
        public async Task<ApiResult<OrderResponse>> CreateAsync(CreateOrderRequest request)
        {
            // External ids are stamped before any branch so the online POST and every queued
            // fallback send the same ids, letting the server drop a resend of a product it already
            // has. Ids already set are kept, so a retry never mints new ones.
            var products = request.Products?
                .Select(p => p with { ExternalId = p.ExternalId ?? Guid.NewGuid() })
                .ToList();
            var stamped = request with { Products = products };

            if (!_connectivity.IsOnline)
            {
                return await _offline.CreateOfflineAsync(stamped);
            }

            try
            {
                var httpClient = _httpClientFactory.CreateClient(ClientName);
                var content = new StringContent(JsonSerializer.Serialize(stamped, JsonConfiguration.DefaultOptions), Encoding.UTF8, "application/json");
                var response = await httpClient.PostAsync(BaseUrl, content);

                // Connectivity is checked again after the await because it can drop while the
                // request is in flight; a 503 is treated the same way, so the order is queued
                // rather than shown as an error.
                if ((!_connectivity.IsOnline) || response.StatusCode == HttpStatusCode.ServiceUnavailable)
                {
                    return await _offline.CreateOfflineAsync(stamped);
                }

                if (!response.IsSuccessStatusCode)
                {
                    // The message, the per-field detail for the form and the error code (a taken
                    // table, mesa_indisponivel, makes the form reload the tables) all go back.
                    return ApiResult<OrderResponse>.From(await ExtractErrorAsync(response));
                }

                var json = await response.Content.ReadAsStringAsync();
                var created = JsonSerializer.Deserialize<OrderResponse>(json, JsonConfiguration.DefaultOptions);
                // A success status with a body that deserializes to null is reported as a failure,
                // not as an empty success, so callers never get Ok with a null value.
                return created is not null ? ApiResult<OrderResponse>.Ok(created) : ApiResult<OrderResponse>.Fail("O servidor respondeu de um jeito inesperado. Tente de novo.");
            }
            catch (Exception ex) when (ex is HttpRequestException or TaskCanceledException)
            {
                return await _offline.CreateOfflineAsync(stamped);
            }
            catch (Exception ex)
            {
                return ApiResult<OrderResponse>.Fail("Erro ao criar pedido. " + ErrorText.Of(ex));
            }
        }

        /// <inheritdoc />
        /// <remarks>
        /// Offline, só a troca de itens do pedido é enfileirada; os demais campos
        /// exigem conexão.
        /// </remarks>
        public async Task<ApiResult<OrderResponse>> UpdateAsync(Guid id, UpdateOrderRequest request)
        {
            // While offline only item changes can be queued; any other field in the request makes
            // UpdateOfflineAsync fail.
            if (!_connectivity.IsOnline)
            {
                return await UpdateOfflineAsync(id, request);
            }

            try
            {
                var httpClient = _httpClientFactory.CreateClient(ClientName);
                var content = new StringContent(JsonSerializer.Serialize(request, JsonConfiguration.DefaultOptions), Encoding.UTF8, "application/json");
                var response = await httpClient.PatchAsync($"{BaseUrl}/{id}", content);

                // Servidor indisponível: salva offline em vez de mostrar "tente novamente".
                if ((!_connectivity.IsOnline) || response.StatusCode == HttpStatusCode.ServiceUnavailable)
                {
                    return await UpdateOfflineAsync(id, request);
                }

                if (!response.IsSuccessStatusCode)
                {
                    var (detail, fields) = await ExtractErrorDetailAsync(response);
                    return fields is { Count: > 0 } ? ApiResult<OrderResponse>.FailWithFields(detail, fields) : ApiResult<OrderResponse>.Fail(detail);
                }

                var json = await response.Content.ReadAsStringAsync();
                var updated = JsonSerializer.Deserialize<OrderResponse>(json, JsonConfiguration.DefaultOptions);
                return updated is not null ? ApiResult<OrderResponse>.Ok(updated) : ApiResult<OrderResponse>.Fail("O servidor respondeu de um jeito inesperado. Tente de novo.");
            }
            catch (Exception ex) when (ex is HttpRequestException or TaskCanceledException)
            {
                return await UpdateOfflineAsync(id, request);
            }
            catch (Exception ex)
            {
                return ApiResult<OrderResponse>.Fail("Erro ao atualizar pedido. " + ErrorText.Of(ex));
            }
        }

        /// <summary>Offline: só itens; outros campos só online.</summary>
        private async Task<ApiResult<OrderResponse>> UpdateOfflineAsync(Guid id, UpdateOrderRequest request)
        {
            // A non-null Products means the request carries an item change; an empty list still
            // counts and is queued.
            if (request.Products is not null)
            {
                return await _offline.QueueUpdateProductsAsync(id, request);
            }

            return ApiResult<OrderResponse>.Fail("Sem conexão — offline só é possível alterar os itens do pedido.");
        }

        /// <inheritdoc />
        /// <remarks>
        /// Somente online. Com conexão mas o servidor indisponível, mostra o motivo,
        /// nunca o texto cru do handler HTTP.
        /// </remarks>
        public async Task<ApiResult<OrderResponse>> UpdateStatusAsync(Guid id, OrderStatus status, string? cancellationReasonCode = null, string? cancellationReason = null, string? deliveryCancelReasonCode = null)
        {
            // Status changes are never queued, because replaying them later could apply them out
            // of order with changes made on the server.
            if (!_connectivity.IsOnline)
            {
                return StatusRequiresConnection();
            }

            try
            {
                var httpClient = _httpClientFactory.CreateClient(ClientName);
                // Only the status and cancellation fields are set; the other fields stay null, so
                // this PATCH leaves them alone.
                var request = new UpdateOrderRequest(
                    Status: status,
                    CancellationReasonCode: cancellationReasonCode,
                    CancellationReason: cancellationReason,
                    DeliveryCancelReasonCode: deliveryCancelReasonCode
                );
                var content = new StringContent(JsonSerializer.Serialize(request, JsonConfiguration.DefaultOptions), Encoding.UTF8, "application/json");
                var response = await httpClient.PatchAsync($"{BaseUrl}/{id}", content);

                // Servidor indisponível: alterar status exige conexão.
                if ((!_connectivity.IsOnline) || response.StatusCode == HttpStatusCode.ServiceUnavailable)
                {
                    return StatusRequiresConnection();
                }

                if (!response.IsSuccessStatusCode)
                {
                    var (detail, fields) = await ExtractErrorDetailAsync(response);
                    return fields is { Count: > 0 } ? ApiResult<OrderResponse>.FailWithFields(detail, fields) : ApiResult<OrderResponse>.Fail(detail);
                }

                var json = await response.Content.ReadAsStringAsync();
                var updated = JsonSerializer.Deserialize<OrderResponse>(json, JsonConfiguration.DefaultOptions);
                return updated is not null ? ApiResult<OrderResponse>.Ok(updated) : ApiResult<OrderResponse>.Fail("O servidor respondeu de um jeito inesperado. Tente de novo.");
            }
            catch (Exception ex) when (ex is HttpRequestException or TaskCanceledException)
            {
                return StatusRequiresConnection();
            }
            catch (Exception ex)
            {
                return ApiResult<OrderResponse>.Fail("Erro ao atualizar status. " + ErrorText.Of(ex));
            }
        }

        private static ApiResult<OrderResponse> StatusRequiresConnection() =>
            ApiResult<OrderResponse>.Fail("Alterar o status do pedido só é possível com conexão com o servidor.");

        /// <summary>
        /// Edição itemizada do pedido (<c>POST {BaseUrl}/{orderId}/items/edit</c>), o
        /// array INTEIRO:
        /// <list type="bullet">
        ///   <item>Online → manda ao servidor. Se a conexão cair no meio e o envio
        ///   falhar, enfileira a transação inteira offline para ser drenada depois.</item>
        ///   <item>Offline → enfileira a transação inteira para drenagem posterior.</item>
        /// </list>
        /// </summary>
        public async Task<ApiResult<OrderResponse>> EditItemsAsync(Guid orderId, IReadOnlyList<OrderItemEdit> items)
        {
            if (!_connectivity.IsOnline)
            {
                return await _offline.QueueEditItemsAsync(orderId, items);
            }

            // The whole array is sent as one transaction; the server gets every item together,
            // never part of the list.
            var result = await PostItemsAsync(orderId, "edit", new OrderItemsEditRequest(items.ToList()));

            // Queda de conexão no meio da transação: não some a edição —
            // enfileira o array inteiro para ser drenado depois.
            if (!_connectivity.IsOnline && !result.Success)
            {
                return await _offline.QueueEditItemsAsync(orderId, items);
            }

            return result;
        }

        /// <summary>
        /// Marca itens como prontos. Somente online.
        /// </summary>
        public async Task<ApiResult<OrderResponse>> MarkPreparedAsync(Guid orderId, IReadOnlyList<Guid> orderProductIds)
        {
            if (!_connectivity.IsOnline)
            {
                return ApiResult<OrderResponse>.Fail("Marcar itens como prontos só é possível com conexão com o servidor.");
            }

            // Marking items prepared has no offline queue, so a dropped connection here is
            // returned as a plain failure.
            return await PostItemsAsync(orderId, "prepare", new OrderItemRequest(orderProductIds.ToList()));
        }

        /// <summary>Link de acompanhamento do pedido para o cliente. Somente online.</summary>
        public async Task<ApiResult<OrderTrackingLinkResponse>> GetTrackingLinkAsync(Guid orderId)
        {
            if (!_connectivity.IsOnline)
            {
                return ApiResult<OrderTrackingLinkResponse>.Fail("O link de acompanhamento só pode ser gerado com conexão com o servidor.");
            }

            var client = _httpClientFactory.CreateClient(ClientName);
            return await GetResultAsync<OrderTrackingLinkResponse>(client, $"{BaseUrl}/{orderId}/tracking-link", "Não foi possível gerar o link de acompanhamento.");
        }

        /// <summary>POST dos endpoints de itens, lendo a mensagem específica do body do erro.</summary>
        private async Task<ApiResult<OrderResponse>> PostItemsAsync(Guid orderId, string action, object payload)
        {
            try
            {
                var httpClient = _httpClientFactory.CreateClient(ClientName);
                // The runtime type is passed because payload is typed as object; without it the
                // serializer would write only the members of object, which is an empty body.
                var content = new StringContent(JsonSerializer.Serialize(payload, payload.GetType(), JsonConfiguration.DefaultOptions), Encoding.UTF8, "application/json");
                var response = await httpClient.PostAsync($"{BaseUrl}/{orderId}/items/{action}", content);

                if (!response.IsSuccessStatusCode)
                {
                    var (detail, fields) = await ExtractErrorDetailAsync(response);
                    return fields is { Count: > 0 } ? ApiResult<OrderResponse>.FailWithFields(detail, fields) : ApiResult<OrderResponse>.Fail(detail);
                }

                var json = await response.Content.ReadAsStringAsync();
                var updated = JsonSerializer.Deserialize<OrderResponse>(json, JsonConfiguration.DefaultOptions);
                return updated is not null ? ApiResult<OrderResponse>.Ok(updated) : ApiResult<OrderResponse>.Fail("O servidor respondeu de um jeito inesperado. Tente de novo.");
            }
            catch (Exception ex)
            {
                return ApiResult<OrderResponse>.Fail("Erro ao atualizar itens do pedido. " + ErrorText.Of(ex));
            }
        }
    }
}
