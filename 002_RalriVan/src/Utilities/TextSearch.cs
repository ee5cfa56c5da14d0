namespace RalriVan.Utilities;

using System.Globalization;

using RalriVan.Shared.Rules;

/// <summary>
/// Searching pt-BR text so case and accents do not have to match.
/// </summary>
public static class TextSearch
{
    private static readonly CompareInfo Compare = BrazilCulture.Value.CompareInfo;

    private const CompareOptions Loose = CompareOptions.IgnoreCase | CompareOptions.IgnoreNonSpace;

    /// <summary>
    /// A null text never matches; IgnoreNonSpace drops accents, so "acai" finds "Açaí".
    /// </summary>
    public static bool Contains(string? text, string term) => text is not null && Compare.IndexOf(text, term, Loose) >= 0;
}
