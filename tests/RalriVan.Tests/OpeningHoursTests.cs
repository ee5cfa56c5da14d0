/*
 * Tests the opening-hours rules on Brazil-local DateTime values. A shift whose end is not after
 * its start runs past midnight into the next day, and 00:00–00:00 means the whole day. Week is the
 * shared schedule: IsOpenAt, GetAvailability, NextChange, ToIFood and Summary are checked against
 * it or against slices of it, and Validate takes request strings parsed by Requests. The last test
 * pins how Brazil time relates to UTC.
 */
using System.Globalization;
using RalriVan.Shared.Models.Company;
using RalriVan.Shared.Models.IFood;
using RalriVan.Shared.Rules;

namespace RalriVan.Tests;

public class OpeningHoursTests
{
    /// <summary>
    /// Invariant culture keeps "11:00" and "1.00:00" parsing the same on any machine.
    /// </summary>
    static TimeSpan Time(string value) => TimeSpan.Parse(value, CultureInfo.InvariantCulture);

    static DateTime At(string brazilNow) => DateTime.Parse(brazilNow, CultureInfo.InvariantCulture);

    static OpeningShiftResponse Shift(DayOfWeek day, string start, string end) => new(day, Time(start), Time(end));

    /// <summary>"1 11:00-15:00|1 18:30-01:00": weekday number, start and end.</summary>
    static List<OpeningShiftRequest> Requests(string shifts) => shifts.Split('|').Select(s =>
    {
        var parts = s.Split(' ', '-');
        return new OpeningShiftRequest((DayOfWeek)int.Parse(parts[0], CultureInfo.InvariantCulture), Time(parts[1]), Time(parts[2]));
    }).ToList();

    // 2025-01-06 is a Monday.
    static readonly OpeningShiftResponse[] Week =
    [
        Shift(DayOfWeek.Monday, "11:00", "15:00"),
        Shift(DayOfWeek.Monday, "18:30", "01:00"),
        Shift(DayOfWeek.Wednesday, "00:00", "00:00"),
        Shift(DayOfWeek.Sunday, "20:00", "02:00"),
    ];

    /// <summary>
    /// Ends are inclusive, so 15:00 and the night shift's 01:00 are open and one minute later is
    /// closed. 2025-01-06 01:30 falls in Sunday's 20:00–02:00 shift, which wraps from the last day
    /// of the week to the first.
    /// </summary>
    [Theory]
    [InlineData("2025-01-06 11:00", true)]
    [InlineData("2025-01-06 15:00", true)]   // both ends inclusive
    [InlineData("2025-01-06 15:01", false)]
    [InlineData("2025-01-06 23:00", true)]
    [InlineData("2025-01-07 01:00", true)]   // Monday's night shift, on Tuesday
    [InlineData("2025-01-07 01:01", false)]
    [InlineData("2025-01-08 03:00", true)]   // Wednesday all day
    [InlineData("2025-01-09 00:30", false)]  // an all-day shift does not spill into Thursday
    [InlineData("2025-01-06 01:30", true)]   // Sunday's night shift, across the week's end
    [InlineData("2025-01-05 19:59", false)]
    [InlineData("2025-01-05 00:30", true)]   // Saturday's night shift, on Sunday
    public void IsOpenAt_covers_shifts_crossing_midnight_and_the_week_end(string now, bool open)
    {
        // A Saturday 22:00–01:00 shift is added only for this test, so that Sunday 00:30 is
        // covered and Sunday 19:59 falls between its end and Sunday's own start.
        Assert.Equal(open, OpeningHoursRules.IsOpenAt([.. Week, Shift(DayOfWeek.Saturday, "22:00", "01:00")], At(now)));
    }

    /// <summary>
    /// The manual-close flag wins even inside a shift. A day with shifts reports OutsideHours
    /// between them, and a day with none of its own (Thursday, or Tuesday after Monday's spill
    /// ends) reports ClosedToday. Tuesday 00:30 is still Open through Monday's night shift.
    /// </summary>
    [Theory]
    [InlineData(true, "2025-01-06 12:00", StoreAvailability.ClosedManually)]
    [InlineData(false, "2025-01-06 12:00", StoreAvailability.Open)]
    [InlineData(false, "2025-01-06 16:00", StoreAvailability.OutsideHours)]
    [InlineData(false, "2025-01-09 12:00", StoreAvailability.ClosedToday)]
    [InlineData(false, "2025-01-07 00:30", StoreAvailability.Open)]
    [InlineData(false, "2025-01-07 12:00", StoreAvailability.ClosedToday)]
    public void GetAvailability_says_why_the_store_is_closed(bool closed, string now, StoreAvailability expected)
    {
        Assert.Equal(expected, StoreRules.GetAvailability(closed, Week, At(now)));
    }

    /// <summary>
    /// Only Monday's two shifts are used. Inside a shift the next change is one second after the
    /// inclusive end: 15:00 becomes 15:00:01. Outside, it is the next start, even a week ahead:
    /// Tuesday 10:00 gives the next Monday 11:00.
    /// </summary>
    [Theory]
    [InlineData("2025-01-06 12:00", "2025-01-06 15:00:01")]
    [InlineData("2025-01-06 16:00", "2025-01-06 18:30")]
    [InlineData("2025-01-06 23:00", "2025-01-07 01:00:01")]
    [InlineData("2025-01-07 10:00", "2025-01-13 11:00")]
    [InlineData("2025-01-12 10:00", "2025-01-13 11:00")]
    public void NextChange_is_the_next_open_or_close_one_second_after_closing(string now, string expected)
    {
        Assert.Equal(At(expected), OpeningHoursRules.NextChange(Week[..2], At(now)));
    }

    [Fact]
    public void NextChange_is_null_when_always_open()
    {
        // Wednesday's all-day shift alone is read as always open, so there is no next change.
        Assert.Null(OpeningHoursRules.NextChange([Week[2]], At("2025-01-06 12:00")));
    }

    /// <summary>
    /// Night shifts are cut at midnight, with the evening part counted to 23:59, so 18:30–01:00
    /// gives 329 minutes on Monday plus 60 on Tuesday. Sunday's 20:00–02:00 gives 239 on Sunday and
    /// 120 on Monday. A shift ending at 00:00 gives no next-day part. The whole-day Wednesday is
    /// 1439 minutes. Parts come out in Monday-first order, then by start.
    /// </summary>
    [Fact]
    public void ToIFood_splits_night_shifts_at_midnight_and_sorts_monday_first()
    {
        IFoodShiftResponse Part(DayOfWeek day, string start, int minutes) => new(day, Time(start), minutes);

        // The Friday shift has no evening minute left before 23:59, so only its Saturday part remains.
        var parts = OpeningHoursRules.ToIFood([.. Week, Shift(DayOfWeek.Saturday, "18:00", "00:00"), Shift(DayOfWeek.Friday, "23:59", "00:30")]);

        Assert.Equal(
        [
            Part(DayOfWeek.Monday, "00:00", 120),
            Part(DayOfWeek.Monday, "11:00", 240),
            Part(DayOfWeek.Monday, "18:30", 329),
            Part(DayOfWeek.Tuesday, "00:00", 60),
            Part(DayOfWeek.Wednesday, "00:00", 1439),
            Part(DayOfWeek.Saturday, "00:00", 30),
            Part(DayOfWeek.Saturday, "18:00", 359),
            Part(DayOfWeek.Sunday, "20:00", 239),
        ], parts);
    }

    /// <summary>
    /// The message shared by all the overlap cases below.
    /// </summary>
    const string Overlap = "Os turnos do mesmo dia não podem se sobrepor.";

    /// <summary>
    /// As tested: a shift starting at 15:00 when another ends at 15:00 overlaps, and so does any
    /// shift on a whole-day shift's day. A shift from Monday 22:00 to 03:00 clashes with Tuesday
    /// 02:00 but not with Tuesday 03:00. Four shifts on one day, a start of one day or more, and
    /// day 7 each get their own message.
    /// </summary>
    [Theory]
    [InlineData("1 11:00-15:00|1 18:30-01:00", null)]
    [InlineData("1 11:00-15:00|1 14:00-18:00", Overlap)]
    [InlineData("1 11:00-15:00|1 15:00-18:00", Overlap)]
    [InlineData("3 00:00-00:00|3 10:00-12:00", Overlap)]
    [InlineData("1 18:00-02:00|1 20:00-22:00", Overlap)]
    // Monday's early-morning part on Tuesday meets Tuesday's own shift.
    [InlineData("1 22:00-03:00|2 02:00-10:00", Overlap)]
    [InlineData("1 22:00-03:00|2 03:00-10:00", null)]
    [InlineData("1 08:00-09:00|1 10:00-11:00|1 12:00-13:00|1 14:00-15:00", "Cada dia aceita no máximo 3 turnos.")]
    [InlineData("1 1.00:00-02:00", "Horário de turno inválido.")]
    [InlineData("7 10:00-12:00", "Dia da semana inválido no horário de funcionamento.")]
    public void Validate_reports_the_first_problem(string shifts, string? expected)
    {
        Assert.Equal(expected, OpeningHoursRules.Validate(Requests(shifts)));
    }

    [Fact]
    public void Summary_groups_consecutive_days_with_the_same_hours()
    {
        var weekdays = Enumerable.Range(1, 5).Select(d => Shift((DayOfWeek)d, "11:00", "15:00"));
        Assert.Equal(
            ["Seg a Sex · 11:00 às 15:00", "Sáb · 18:00 às 23:00"],
            OpeningHoursRules.Summary([.. weekdays, Shift(DayOfWeek.Saturday, "18:00", "23:00")]));

        var everyDay = Enumerable.Range(0, 7).SelectMany(d => new[]
            { Shift((DayOfWeek)d, "18:00", "23:00"), Shift((DayOfWeek)d, "11:00", "15:00") });
        Assert.Equal(["Todos os dias · 11:00 às 15:00 e 18:00 às 23:00"], OpeningHoursRules.Summary(everyDay));

        // Monday and Wednesday are not next to each other, so they stay on separate lines. The
        // whole-day shift moved to Sunday prints as "24 horas" and sorts last, since the week
        // starts on Monday.
        Assert.Equal(
            ["Seg · 11:00 às 15:00", "Qua · 11:00 às 15:00", "Dom · 24 horas"],
            OpeningHoursRules.Summary([Shift(DayOfWeek.Monday, "11:00", "15:00"), Shift(DayOfWeek.Wednesday, "11:00", "15:00"), Week[2] with { Day = DayOfWeek.Sunday }]));
    }

    [Fact]
    public void Brazil_clock_is_three_hours_behind_utc()
    {
        // 02:00 UTC on 6 January is 23:00 on the 5th in Brazil, and a Brazil day starts at 03:00
        // UTC.
        Assert.Equal(At("2025-01-05 23:00"), StoreRules.ToBrazil(new DateTimeOffset(2025, 1, 6, 2, 0, 0, TimeSpan.Zero)));
        Assert.Equal(new DateTimeOffset(2025, 1, 6, 3, 0, 0, TimeSpan.Zero), StoreRules.DayStartUtc(new DateOnly(2025, 1, 6)));
    }
}
