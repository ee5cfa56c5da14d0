using RalriVan.Shared.Enums;

namespace RalriVan.Shared.Models.Order;

/// <summary>
/// Offline order sent for sync. BaseUpdatedAt and BaseProductIds describe the state last fetched,
/// so the server can reject a concurrent edit with 409 instead of overwriting it. Leaving them null
/// omits that baseline. ExternalId identifies the order from the client side.
/// </summary>
public record OrderSyncRequest(
    Guid ExternalId,
    OrderSource Source,
    OrderStatus Status,
    string CustomerName,
    string? CustomerPhone,
    Guid? TableId,
    string? DeliveryAddress,
    string? DeliveryAddressComplement,
    Guid? NeighborhoodId,
    decimal? Discount,
    string? Observation,
    DateTimeOffset CreatedAt,
    List<OrderSyncProduct> Products,
    /// <summary>
    /// Timestamp do servidor visto na última sincronização (GET Historico) do estabelecimento.
    /// O servidor compara com o <c>UpdatedAt</c> atual do pedido para detectar edição concorrente
    /// e devolver 409 em vez de sobrescrever às cegas.
    /// </summary>
    DateTimeOffset? BaseUpdatedAt = null,
    /// <summary>ProductIds presentes na última sincronização (GET Historico); para detectar acréscimo remoto.</summary>
    List<Guid>? BaseProductIds = null,
    /// <summary>Motivo do desconto manual (limitado em tamanho no servidor).</summary>
    string? DiscountReason = null,
    string? DeliveryNumber = null);
