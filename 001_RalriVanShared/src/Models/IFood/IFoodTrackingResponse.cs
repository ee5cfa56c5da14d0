/*
 * Holds an availability flag, an optional position, times and ETAs in seconds, plus a non-null
 * tracking URL.
 */
namespace RalriVan.Shared.Models.IFood;

public record IFoodTrackingResponse(
    bool Available,
    double? Latitude,
    double? Longitude,
    DateTimeOffset? ExpectedDelivery,
    int? PickupEtaSeconds,
    int? DeliveryEtaSeconds,
    DateTimeOffset? TrackedAt,
    string TrackingUrl);
