using RalriVan.Models;
using RalriVan.Shared.Enums;
using RalriVan.Shared.Models.Order;
using RalriVan.Shared.Models.Payment;

namespace RalriVan.Services.Offline;

/// <summary>
/// Ponte entre o serviço de pedidos e a fila offline.
/// </summary>
public interface IOfflineOrderService
{
    /// <summary>Enfileira o pedido para subir assim que a internet voltar.</summary>
    Task<ApiResult<OrderResponse>> CreateOfflineAsync(CreateOrderRequest request);

    /// <summary>Pedidos salvos localmente que ainda não subiram.</summary>
    Task<List<OrderResponse>> GetPendingLocalOrdersAsync();

    /// <summary>
    /// Guarda a lista de pedidos do servidor para aparecerem quando não houver rede.
    /// </summary>
    Task CacheServerOrdersAsync(IReadOnlyList<OrderResponse> orders, IReadOnlyCollection<OrderStatus>? complete = null);

    /// <summary>
    /// Merges the cached server orders with orders that are queued locally, so lists still fill in
    /// with no network.
    /// </summary>
    Task<List<OrderResponse>> GetOfflineOrdersAsync();
    /// <summary>
    /// Item edits are queued against an order that already exists, and the returned response
    /// reflects the edit applied locally.
    /// </summary>
    Task<ApiResult<OrderResponse>> QueueEditItemsAsync(Guid orderId, IReadOnlyList<OrderItemEdit> edits);

    /// <summary>Fila a inclusão/alteração de produtos para quando a rede voltar.</summary>
    Task<ApiResult<OrderResponse>> QueueUpdateProductsAsync(Guid orderId, UpdateOrderRequest request);

    /// <summary>Enfileira a cobrança para ser repetida quando a rede voltar.</summary>
    Task<PaymentProviderResponse> QueuePaymentAsync(CreatePaymentRequest request);
}
