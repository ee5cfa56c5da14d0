/*
 * Carries PIX settings for an update; any of the three text fields may be null.
 */
namespace RalriVan.Shared.Models.Company;

public record UpdateCompanyPixRequest(
    string? Key,
    string? ReceiverName,
    string? ReceiverCity,
    bool Upfront);
