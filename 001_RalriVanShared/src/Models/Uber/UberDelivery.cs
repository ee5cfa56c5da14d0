/*
 * Holds one delivery's id, status, tracking link, nullable fee in cents, and optional courier,
 * ETAs, PIN and photo link.
 */
namespace RalriVan.Shared.Models.Uber;

public record UberDelivery(
    string Id,
    string Status,
    string TrackingUrl,
    long? FeeCents,
    UberCourier? Courier = null,
    DateTimeOffset? PickupEta = null,
    DateTimeOffset? DropoffEta = null,
    string? PinCode = null,
    string? ProofPhotoUrl = null);
