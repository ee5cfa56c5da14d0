/*
 * Carries a company's PIX settings back to callers, with a check for completeness.
 */
namespace RalriVan.Shared.Models.Company;

public record CompanyPixResponse(
    string? Key,
    string? ReceiverName,
    string? ReceiverCity,
    bool Upfront = false)
{
    /// <summary>
    /// True only when the key, receiver name and receiver city all hold non-blank text; Upfront
    /// plays no part.
    /// </summary>
    public bool Configured => !string.IsNullOrWhiteSpace(Key)
        && !string.IsNullOrWhiteSpace(ReceiverName)
        && !string.IsNullOrWhiteSpace(ReceiverCity);
}
