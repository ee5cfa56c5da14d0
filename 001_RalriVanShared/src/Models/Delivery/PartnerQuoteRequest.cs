namespace RalriVan.Shared.Models.Delivery;

/// <summary>
/// Request to obtain a delivery quote.
/// </summary>
public record PartnerQuoteRequest(int? ReadyInMinutes = null);
