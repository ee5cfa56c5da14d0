/*
 * Holds Brazil-time helpers and store-level rules. It resolves the Brazil time zone once and
 * converts UTC moments and day starts into it. It also reports the store's availability from the
 * manual-close flag and the opening shifts, and computes freight from the neighborhood and company
 * settings.
 */
using RalriVan.Shared.Models.Company;

namespace RalriVan.Shared.Rules;

public static class StoreRules
{
    // A grade é em horário de Brasília. No Windows o id é
    // "E. South America Standard Time"; "America/Sao_Paulo" é o IANA.
    public static readonly TimeZoneInfo BrazilTimeZone = ResolveBrazilTimeZone();

    /// <summary>
    /// Tries the IANA id first, then the Windows id. If neither resolves, it falls back to UTC, and
    /// every Brazil time then equals UTC.
    /// </summary>
    private static TimeZoneInfo ResolveBrazilTimeZone()
    {
        foreach (var id in new[] { "America/Sao_Paulo", "E. South America Standard Time" })
        {
            try
            {
                return TimeZoneInfo.FindSystemTimeZoneById(id);
            }
            catch (TimeZoneNotFoundException)
            {
            }
            catch (InvalidTimeZoneException)
            {
            }
        }

        return TimeZoneInfo.Utc;
    }

    public static DateTime BrazilNow() =>
        TimeZoneInfo.ConvertTimeFromUtc(DateTime.UtcNow, BrazilTimeZone);

    public static DateTime ToBrazil(DateTimeOffset moment) =>
        TimeZoneInfo.ConvertTimeFromUtc(moment.UtcDateTime, BrazilTimeZone);

    public static DateOnly BrazilToday() => DateOnly.FromDateTime(BrazilNow());

    /// <summary>
    /// Converts midnight of the given Brazil day to UTC: with a UTC−3 offset, day D becomes D 03:00
    /// UTC.
    /// </summary>
    public static DateTimeOffset DayStartUtc(DateOnly day) =>
        new(TimeZoneInfo.ConvertTimeToUtc(
            day.ToDateTime(TimeOnly.MinValue, DateTimeKind.Unspecified), BrazilTimeZone));

    /// <summary>
    /// A manual close wins over the schedule. Otherwise the store is Open inside a shift,
    /// OutsideHours if any shift falls on that weekday, and ClosedToday if none does. The shifts
    /// are listed once because both checks read them.
    /// </summary>
    public static StoreAvailability GetAvailability(
        bool closed,
        IEnumerable<OpeningShiftResponse> shifts,
        DateTime brazilNow)
    {
        if (closed)
        {
            return StoreAvailability.ClosedManually;
        }

        var list = shifts.ToList();

        if (OpeningHoursRules.IsOpenAt(list, brazilNow))
        {
            return StoreAvailability.Open;
        }

        return OpeningHoursRules.OpensOn(list, brazilNow.DayOfWeek)
            ? StoreAvailability.OutsideHours
            : StoreAvailability.ClosedToday;
    }

    public static decimal CalculateFreight(
        decimal subTotal,
        decimal? neighborhoodFee,
        decimal? neighborhoodFreeAbove,
        decimal? companyFee,
        bool companyFreeEnabled,
        decimal companyFreeMinimum)
    {
        // Freight is free first by the neighborhood threshold, then by the company minimum if that
        // is enabled and positive. Otherwise it is the neighborhood fee, then the company fee,
        // then zero. Example: a subtotal of 80 with neighborhood free above 100 and an enabled
        // company minimum of 70 gives 0.
        if (neighborhoodFreeAbove.HasValue && subTotal >= neighborhoodFreeAbove.Value)
        {
            return 0;
        }

        if (companyFreeEnabled && companyFreeMinimum > 0 && subTotal >= companyFreeMinimum)
        {
            return 0;
        }

        return neighborhoodFee ?? companyFee ?? 0;
    }
}
