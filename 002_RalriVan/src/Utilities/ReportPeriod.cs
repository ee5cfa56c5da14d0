namespace RalriVan.Utilities;

/// <summary>
/// The date ranges the period picker offers, and the ranges it can recognise again — because a shared
/// link can carry any two dates, and if none of the buttons match, the page opens with none of them
/// lit up, which reads as if the filter was lost.
/// </summary>
public static class ReportPeriod
{
    /// <summary>The first day of the current month, in local time.</summary>
    public static DateTime MonthStart => new(Today.Year, Today.Month, 1);

    /// <summary>In local time.</summary>
    public static DateTime Today => DateTime.Today;

    /// <summary>Inclusive, through the end of the day.</summary>
    public static (DateTime From, DateTime To) Range(PeriodPreset preset) => preset switch
    {
        PeriodPreset.Today => (Today, Today),
        PeriodPreset.Last7Days => (Today.AddDays(-6), Today),
        PeriodPreset.LastMonth => (MonthStart.AddMonths(-1), MonthStart.AddDays(-1)),
        // The current month, up to and including today.
        _ => (MonthStart, Today),
    };

    /// <summary>
    /// Detect tries presets in this order and takes the first match, so where two ranges coincide
    /// the earlier label wins.
    /// </summary>
    public static readonly IReadOnlyList<(PeriodPreset Preset, string Label)> Presets =
    [
        (PeriodPreset.Today, "Hoje"),
        (PeriodPreset.Last7Days, "7 dias"),
        (PeriodPreset.ThisMonth, "Este mês"),
        (PeriodPreset.LastMonth, "Mês passado"),
    ];

    /// <summary>The period a saved range corresponds to, or none when it matches no button.</summary>
    public static PeriodPreset? Detect(DateTime? from, DateTime? to)
    {
        // An open-ended range, with either side missing, never counts as a preset.
        if (from is not { } start || to is not { } end)
            return null;
        return Presets
            .Select(p => p.Preset)
            .Where(p =>
            {
                // Ranges are recomputed from today on every call, so a link saved yesterday as
                // "Hoje" no longer matches today.
                var (f, t) = Range(p);
                // Times of day are dropped from the saved dates; on the 1st, "Hoje" and "Este mês"
                // are both (1st, 1st) and "Hoje" is returned.
                return f == start.Date && t == end.Date;
            })
            .Cast<PeriodPreset?>()
            .FirstOrDefault();
    }
}
