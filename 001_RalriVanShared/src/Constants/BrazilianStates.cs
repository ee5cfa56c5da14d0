/*
 * Holds the 27 two-letter state codes and compares input against them after trimming and
 * upper-casing, so " sp " counts as valid.
 */
namespace RalriVan.Shared.Constants;

public static class BrazilianStates
{
    public static readonly IReadOnlyList<string> All =
    [
        "AC", "AL", "AP", "AM", "BA", "CE", "DF", "ES", "GO", "MA", "MT", "MS", "MG",
        "PA", "PB", "PR", "PE", "PI", "RJ", "RN", "RS", "RO", "RR", "SC", "SP", "SE", "TO"
    ];

    public static bool IsValid(string state) => !string.IsNullOrWhiteSpace(state) && All.Contains(state.Trim().ToUpperInvariant());

    /// <summary>
    /// Null becomes an empty string, and unlike IsValid this makes no membership check.
    /// </summary>
    public static string Normalize(string state) => (state ?? string.Empty).Trim().ToUpperInvariant();
}
