/*
 * Immutable record describing a partner delivery: status, tracking link, fee, address change,
 * courier identity and last position, pickup and dropoff estimates, proof photo, tip, refund and
 * permission flags.
 */
using RalriVan.Shared.Enums;

namespace RalriVan.Shared.Models.Delivery;

/// <summary>
/// Only the first six values are required; the rest default to null or false.
/// </summary>
public record PartnerDeliveryResponse(
    DeliveryPartner Partner,
    PartnerDeliveryStatus Status,
    string? TrackingUrl,
    decimal? Fee,
    bool CancelRequested,
    DeliveryAddressChangeResponse? AddressChange,
    string? CourierName = null,
    string? CourierPhone = null,
    string? CourierVehicle = null,
    string? CourierPhotoUrl = null,
    double? CourierLatitude = null,
    double? CourierLongitude = null,
    DateTimeOffset? CourierLocatedAt = null,
    DateTimeOffset? PickupEta = null,
    DateTimeOffset? DropoffEta = null,
    string? ProofPhotoUrl = null,
    decimal? Tip = null,
    string? CourierNotes = null,
    PartnerDeliveryRefundResponse? Refund = null,
    bool RefundSubmitted = false,
    bool CanEdit = false,
    bool CanRequestRefund = false);
