/*
 * Describes a delivery to create: pickup and dropoff addresses, contacts and notes, the item list
 * with its total in cents, and an external id.
 */
namespace RalriVan.Shared.Models.Uber;

/// <summary>
/// Dropoff coordinates and ready time default to null; both flags default to false.
/// </summary>
public record UberDeliveryRequest(
    UberAddress PickupAddress,
    string PickupName,
    string PickupPhone,
    double? PickupLatitude,
    double? PickupLongitude,
    string PickupNotes,
    UberAddress DropoffAddress,
    string DropoffName,
    string DropoffPhone,
    string DropoffNotes,
    List<UberManifestItem> Items,
    long ManifestTotalCents,
    string ExternalId,
    double? DropoffLatitude = null,
    double? DropoffLongitude = null,
    DateTimeOffset? PickupReadyAt = null,
    bool Pincode = false,
    bool ProofPhoto = false,
    string? ManifestReference = null);
