using RalriVan.Shared.Enums;

namespace RalriVan.Shared.Models.Delivery;

/// <summary>
/// Request to create the actual courier job. Provide the partner and the
/// previously obtained quote id.
/// </summary>
public record RequestPartnerDeliveryRequest(
    DeliveryPartner Partner,
    string QuoteId);
