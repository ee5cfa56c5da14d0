/*
 * Record for one weekly opening shift; its end is Start plus DurationMinutes.
 */
namespace RalriVan.Shared.Models.IFood;

public record IFoodShiftResponse(
    DayOfWeek Day,
    TimeSpan Start,
    int DurationMinutes
);
