namespace RalriVan.Shared.Models.Delivery;

/// <summary>
/// Partner delivery quote. The caller passes <c>QuoteId</c> back into
/// <see cref="RequestPartnerDeliveryRequest"/>.
/// </summary>
public record PartnerQuote(
    string QuoteId,
    decimal Fee,
    int? DurationMinutes,
    DateTimeOffset? ExpiresAt,
    DateTimeOffset? ReadyAt = null);
