namespace RalriVan.Utilities;

/// <summary>Nomes das abas dentro do Marketing.</summary>
public static class MarketingTabs
{
    /// <summary>A aba do menu.</summary>
    public const string Tab = "Marketing";

    /// <summary>
    /// These strings are shown in the UI, so a rename changes what the tabs display.
    /// </summary>
    public const string Promotions = "Promoções";
    public const string Coupons = "Cupons";
}
