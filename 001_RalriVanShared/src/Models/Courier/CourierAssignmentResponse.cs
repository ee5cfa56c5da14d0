/*
 * Defines an immutable record describing one courier assignment for an order: its status and
 * timestamps, store and customer details, delivery address, amounts, payment method and item list.
 */
using RalriVan.Shared.Enums;

namespace RalriVan.Shared.Models.Courier
{
    /// <summary>
    /// SentAt is required while the accepted, picked-up and delivered times may be null; the last
    /// six parameters have defaults, so callers may omit them.
    /// </summary>
    public record CourierAssignmentResponse(
        Guid Id,
        Guid OrderId,
        int OrderNumber,
        CourierAssignmentStatus Status,
        DateTimeOffset SentAt,
        DateTimeOffset? AcceptedAt,
        DateTimeOffset? PickedUpAt,
        DateTimeOffset? DeliveredAt,
        string StoreName,
        string StoreAddress,
        string CustomerName,
        string CustomerPhone,
        string DeliveryAddress,
        string? DeliveryAddressComplement,
        string Neighborhood,
        string City,
        string? Observation,
        decimal TotalAmount,
        decimal AmountToCollect,
        PaymentMethod? PaymentMethod,
        decimal? ChangeFor,
        List<CourierAssignmentItemResponse> Items,
        List<CourierPaymentResponse>? Payments = null,
        double? DeliveryLatitude = null,
        double? DeliveryLongitude = null,
        bool AsksDeliveryCode = false,
        string? DeliveryReference = null,
        string? DeliveryZipCode = null);
}
