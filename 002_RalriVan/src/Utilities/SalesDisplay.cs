using System.Globalization;

using RalriVan.Components.Pages.Reports;
using RalriVan.Shared.Models.Report;

namespace RalriVan.Utilities;

/// <summary>
/// Turns the sales report lists into the points <see cref="ReportColumns"/> draws.
/// </summary>
public static class SalesDisplay
{
    /// <summary>How much a figure rose or fell against the one before — the direction as well, because colour alone is not legible.</summary>
    public static (string Text, string Css)? Change(decimal now, decimal before)
    {
        // No percentage is computed from a zero or negative base; the caller gets null and shows
        // no change.
        if (before <= 0)
            return null;
        // E.g. now 150, before 120 gives 0.25, shown as "▲ 25%"; no change counts as up.
        var delta = (now - before) / before;
        bool up = delta >= 0;
        return ($"{(up ? "▲" : "▼")} {Math.Abs(delta) * 100:0}%", up ? "up" : "down");
    }

    /// <summary>"1 pedido" / "12 pedidos" — the unit follows the number, not the column header.</summary>
    public static string Orders(int count) => count == 1 ? "1 pedido" : $"{count} pedidos";

    /// <summary>
    /// Fixed pt-BR so day names, separators and "N2" read the same whatever culture the device is
    /// set to.
    /// </summary>
    private static readonly CultureInfo PtBr = new("pt-BR");

    /// <summary>Every point gets a tick when there are only a week of them, and then only every step.</summary>
    public static List<ReportColumns.Point> DayPoints(IReadOnlyList<ReportDayTotal> days)
    {
        // Aims at about seven ticks: 30 days gives step 5, so ticks fall on indexes 0, 5, 10 … 25.
        int step = days.Count <= 7 ? 1 : (int)Math.Ceiling(days.Count / 7.0);
        return days
            .Select((d, i) => new ReportColumns.Point(
                d.Date.ToString("dd/MM", PtBr),
                $"{d.Date.ToString("ddd dd/MM", PtBr)} · R$ {d.Total.ToString("N2", PtBr)} · {Orders(d.OrdersCount)}",
                d.Total,
                i % step == 0))
            .ToList();
    }

    /// <summary>Trims the closed hours off either end — a midnight-to-midnight bar chart is mostly empty bars otherwise.</summary>
    public static List<ReportHourTotal> ActiveHours(IReadOnlyList<ReportHourTotal> hours)
    {
        // Hours with orders mark the span; an hour inside it with no orders keeps its bar, so gaps
        // still show.
        var used = hours.Where(h => h.OrdersCount > 0).Select(h => h.Hour).ToList();
        return used.Count == 0
            ? []
            : hours.Where(h => h.Hour >= used.Min() && h.Hour <= used.Max()).ToList();
    }

    /// <summary>The hour with the highest total — null while nothing was sold.</summary>
    public static int? PeakHour(IReadOnlyList<ReportHourTotal> hours) =>
        ActiveHours(hours) is { Count: > 0 } active
            ? active.MaxBy(h => h.Total)!.Hour
            : null;

    /// <summary>
    /// Builds points over the active span only; 8 or fewer hours tick every bar, up to 16 every
    /// second, beyond that every third.
    /// </summary>
    public static List<ReportColumns.Point> HourPoints(IReadOnlyList<ReportHourTotal> hours)
    {
        var active = ActiveHours(hours);
        // E.g. 12 active hours gives step 2, ticking 6 of them.
        int step = active.Count <= 8 ? 1 : active.Count <= 16 ? 2 : 3;
        return active
            .Select((h, i) => new ReportColumns.Point(
                $"{h.Hour}h",
                $"{h.Hour}h às {h.Hour + 1}h · R$ {h.Total.ToString("N2", PtBr)} · {Orders(h.OrdersCount)}",
                h.Total,
                i % step == 0))
            .ToList();
    }
}
