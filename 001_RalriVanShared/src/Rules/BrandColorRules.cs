using System.Text.RegularExpressions;

namespace RalriVan.Shared.Rules;

/// <summary>Cor da marca/estabelecimento. Opcional.</summary>
public static partial class BrandColorRules
{
    // #RRGGBB ou #RRGGBBAA.
    [GeneratedRegex("^#[0-9A-Fa-f]{6}([0-9A-Fa-f]{2})?$")]
    private static partial Regex HexColor();

    /// <summary>Vazia ou no formato hex.</summary>
    public static bool IsValid(string? color) =>
        string.IsNullOrWhiteSpace(color) || HexColor().IsMatch(color);
}
