namespace RalriVan.Shared.Rules;

/// <summary>The timed stop-sale of one product: it keeps its settings and comes back on its own; "until tomorrow" is
/// the next midnight in Brazil's clock.</summary>
public static class ProductPause
{
    /// <summary>Whether the product is paused right now (a past deadline left over means back in sale, kept as it is).</summary>
    public static bool IsPaused(DateTimeOffset? pausedUntil, DateTimeOffset now) => pausedUntil > now;

    /// <summary>The start of tomorrow in Brazil.</summary>
    public static DateTimeOffset UntilTomorrow() => StoreRules.DayStartUtc(StoreRules.BrazilToday().AddDays(1));
}
