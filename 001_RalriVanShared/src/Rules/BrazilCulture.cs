using System.Globalization;

namespace RalriVan.Shared.Rules;

/// <summary>Formatação brasileira (R$ 1.250,90 — vírgula decimal, ponto de milhar) independente da cultura do servidor.</summary>
public static class BrazilCulture
{
    /// <summary>
    /// A fixed culture makes formatting independent of server settings: 1250.9 renders "1.250,90".
    /// </summary>
    public static readonly CultureInfo Value = CultureInfo.GetCultureInfo("pt-BR");
}
