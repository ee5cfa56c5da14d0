using RalriVan.Models;
using RalriVan.Shared.Enums;
using RalriVan.Shared.Models.Order;

namespace RalriVan.Services.Order.Interfaces;

/// <summary>
/// Server-backed order operations; the offline queue is a separate service.
/// </summary>
public interface IOrderService
{
    /// <summary>
    /// Page indexes start at 1.
    /// </summary>
    Task<PaginationResult<OrderResponse>> GetAllAsync(int pageIndex = 1, int pageSize = 10, OrderFilterRequest? filters = null);

    /// <summary>
    /// Pedidos cujo status bate com algum dos <paramref name="statuses"/> dados, em uma só consulta.
    /// </summary>
    Task<List<OrderResponse>> GetByStatusAsync(DateTimeOffset? terminalFrom = null, params OrderStatus[] statuses);

    /// <summary>
    /// Needs the network; when offline, orders go through IOfflineOrderService.CreateOfflineAsync.
    /// </summary>
    Task<ApiResult<OrderResponse>> CreateAsync(CreateOrderRequest request);

    /// <summary>Atualiza o pedido.</summary>
    Task<ApiResult<OrderResponse>> UpdateAsync(Guid id, UpdateOrderRequest request);

    /// <summary>Atualiza o <paramref name="status"/> do pedido.</summary>
    Task<ApiResult<OrderResponse>> UpdateStatusAsync(Guid id, OrderStatus status, string? cancellationReasonCode = null, string? cancellationReason = null, string? deliveryCancelReasonCode = null);

    /// <summary>Edita os itens já lançados no pedido.</summary>
    Task<ApiResult<OrderResponse>> EditItemsAsync(Guid orderId, IReadOnlyList<OrderItemEdit> items);

    /// <summary>Marca os itens indicados do pedido como preparados.</summary>
    Task<ApiResult<OrderResponse>> MarkPreparedAsync(Guid orderId, IReadOnlyList<Guid> orderProductIds);

    /// <summary>
    /// Gives the customer-facing tracking link for the order.
    /// </summary>
    Task<ApiResult<OrderTrackingLinkResponse>> GetTrackingLinkAsync(Guid orderId);
}
