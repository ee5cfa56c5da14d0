using RalriVan.Shared.Enums;

namespace RalriVan.Shared.Models.Delivery;

/// <summary>
/// Quote from a delivery partner. A non-null <see cref="Error"/>
/// indicates that the partner could not provide a quote.
/// </summary>
public record PartnerQuoteResponse(
    DeliveryPartner Partner,
    string QuoteId,
    decimal? Fee,
    int? DurationMinutes,
    DateTimeOffset? ExpiresAt,
    string? Error = null,
    double? LocatedLatitude = null,
    double? LocatedLongitude = null);
