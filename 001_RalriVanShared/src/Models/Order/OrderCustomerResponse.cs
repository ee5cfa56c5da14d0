/*
 * Carries one order as a customer sees it: identity, number, status, source, total and items, plus
 * optional delivery tracking, courier position, cancellation and payment details.
 */
using RalriVan.Shared.Enums;

namespace RalriVan.Shared.Models.Order;

/// <summary>
/// Only the first seven parameters are required; the rest default to null or false, so an order
/// that is not delivered can leave out courier and location fields.
/// </summary>
public record OrderCustomerResponse(
    Guid Id,
    int OrderNumber,
    OrderStatus Status,
    OrderSource Source,
    decimal TotalAmount,
    DateTimeOffset CreatedAt,
    List<OrderCustomerItemResponse> Items,
    string? Observation = null,
    string? Fulfillment = null,
    PaymentMethod? PendingOnlineMethod = null,
    string? CancellationReason = null,
    bool IsDelivery = false,
    string? TrackingUrl = null,
    string? CourierName = null,
    string? DropCode = null,
    double? CourierLatitude = null,
    double? CourierLongitude = null,
    DateTimeOffset? CourierLocatedAt = null,
    double? DeliveryLatitude = null,
    double? DeliveryLongitude = null,
    string? PixCode = null,
    List<PaymentMethod>? PaymentMethods = null,
    decimal? ChangeFor = null);
