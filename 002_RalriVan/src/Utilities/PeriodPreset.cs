namespace RalriVan.Utilities;

/// <summary>
/// Atalhos de período para os filtros de data.
/// </summary>
public enum PeriodPreset
{
    /// <summary>
    /// Each preset becomes a from and to date for the filters.
    /// </summary>
    Today,
    Last7Days,
    ThisMonth,
    LastMonth,
}
