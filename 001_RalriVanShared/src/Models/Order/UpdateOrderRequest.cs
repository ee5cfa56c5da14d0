using RalriVan.Shared.Enums;
using RalriVan.Shared.Models.OrderProduct;

namespace RalriVan.Shared.Models.Order;

/// <summary>Request para atualizar um pedido</summary>
public record UpdateOrderRequest(
     string? CustomerName = null,
     string? CustomerPhone = null,
     string? DeliveryAddress = null,
     string? Observation = null,
     Guid? TableId = null,
     Guid? NeighborhoodId = null,
     decimal? Discount = null,
     OrderStatus? Status = null,
     List<UpdateOrderProductRequest>? Products = null,
     string? CancellationReasonCode = null,
     string? CancellationReason = null,
     string? DeliveryAddressComplement = null,
     string? DiscountReason = null,
     string? DeliveryNumber = null,
     string? DeliveryCancelReasonCode = null);
