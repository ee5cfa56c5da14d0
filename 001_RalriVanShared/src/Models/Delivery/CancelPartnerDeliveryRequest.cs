namespace RalriVan.Shared.Models.Delivery;

/// <summary>
/// Cancels the partner delivery. ReasonCode is one of the order's DeliveryCancelReasonResponse
/// codes, or null when the partner lists no reasons.
/// </summary>
public record CancelPartnerDeliveryRequest(string? ReasonCode);
