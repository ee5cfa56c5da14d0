/*
 * Exercises pure promotion and coupon rules: how an order source maps to a sales channel, whether
 * a promotion's day, hour and date limits cover a moment, when the next such boundary falls, how
 * each discount kind is computed and clamped, which promotion wins for an item, and how coupon
 * codes, dates, minimums, links and labels behave. Promo builds a promotion whose defaults set no
 * limits, so each test sets only the fields it checks. At supplies the moment the rules receive.
 */
using System.Globalization;
using RalriVan.Shared.Enums;
using RalriVan.Shared.Models.Promotion;
using RalriVan.Shared.Rules;

namespace RalriVan.Tests;

public class PromotionCouponTests
{
    /// <summary>
    /// These are fixed ids: product-scoped promotions list Product, category-scoped ones list
    /// Category, and lookups pass them back as the item's ids.
    /// </summary>
    static readonly Guid Product = PizzaOptionTests.G(500), Category = PizzaOptionTests.G(600);

    /// <summary>
    /// The defaults give an active 10% promotion on all channels, with no days, hours or dates,
    /// scoped to Product. A null string leaves that limit unset, and byCategory moves the scope
    /// from Product to Category.
    /// </summary>
    static PromotionResponse Promo(
        PromotionKind kind = PromotionKind.Percent, decimal value = 10m, int id = 1,
        PromotionChannel channels = PromotionChannel.All, DayOfWeek[]? days = null,
        string? start = null, string? end = null, string? from = null, string? to = null,
        bool active = true, bool byCategory = false)
        => new(PizzaOptionTests.G(id), $"Promo {id}", kind, value, channels, [.. days ?? []],
            start is null ? null : TimeSpan.Parse(start, CultureInfo.InvariantCulture),
            end is null ? null : TimeSpan.Parse(end, CultureInfo.InvariantCulture),
            from is null ? null : DateOnly.Parse(from, CultureInfo.InvariantCulture),
            to is null ? null : DateOnly.Parse(to, CultureInfo.InvariantCulture),
            active, byCategory ? [] : [Product], byCategory ? [Category] : [],
            new DateTimeOffset(2025, 1, 1, 0, 0, 0, TimeSpan.Zero), null);

    /// <summary>
    /// The timestamp is parsed with the invariant culture and no offset, so the rules see the
    /// wall-clock time exactly as written.
    /// </summary>
    static DateTime At(string brazilNow) => DateTime.Parse(brazilNow, CultureInfo.InvariantCulture);

    [Theory]
    [InlineData(OrderSource.IFood, true, PromotionChannel.None)]
    [InlineData(OrderSource.Food99, false, PromotionChannel.None)]
    [InlineData(OrderSource.Counter, true, PromotionChannel.Table)]
    [InlineData(OrderSource.WhatsApp, false, PromotionChannel.Counter)]
    [InlineData(OrderSource.Table, false, PromotionChannel.Table)]
    [InlineData(OrderSource.App, false, PromotionChannel.Online)]
    public void ChannelOf_keeps_marketplaces_out_and_lets_a_table_win(OrderSource source, bool hasTable, PromotionChannel expected)
    {
        // A table turns a Counter order into Table but leaves IFood at None. Without a table,
        // WhatsApp maps to Counter and App to Online.
        Assert.Equal(expected, PromotionRules.ChannelOf(source, hasTable));
    }

    [Theory]
    // Friday-only 22:00–02:00 window, from Friday 2025-01-03 to Friday 2025-01-10.
    [InlineData("2025-01-03 22:00", true)]
    [InlineData("2025-01-03 21:59", false)]
    [InlineData("2025-01-03 12:00", false)]
    [InlineData("2025-01-04 01:59", true)]   // Saturday night-early counts as Friday
    [InlineData("2025-01-04 02:00", false)]  // end is exclusive
    [InlineData("2025-01-10 01:00", false)]  // a Friday morning belongs to Thursday's window
    [InlineData("2025-01-11 01:00", true)]   // Saturday 01:00 is still the last Friday, within the end date
    [InlineData("2025-01-17 23:00", false)]  // past the end date
    public void IsRunning_follows_a_window_crossing_midnight_back_to_the_day_it_started(string now, bool expected)
    {
        // The promo allows all channels, so passing Counter leaves each case to depend on day,
        // hour and date alone.
        var promo = Promo(days: [DayOfWeek.Friday], start: "22:00", end: "02:00", from: "2025-01-03", to: "2025-01-10");

        Assert.Equal(expected, PromotionRules.IsRunning(promo, PromotionChannel.Counter, At(now)));
    }

    [Fact]
    public void IsRunning_checks_active_channel_and_same_day_window()
    {
        var lunch = Promo(channels: PromotionChannel.Counter | PromotionChannel.Table, start: "11:00", end: "14:00");
        var noon = At("2025-01-06 12:00");

        // On a Monday the 11:00 start is inclusive and the 14:00 end exclusive. The later asserts
        // hold noon fixed and vary the channel (Online is outside Counter|Table, None matches
        // nothing) and then the Active flag.
        Assert.True(PromotionRules.IsRunning(lunch, PromotionChannel.Table, At("2025-01-06 11:00")));
        Assert.False(PromotionRules.IsRunning(lunch, PromotionChannel.Table, At("2025-01-06 14:00")));
        Assert.False(PromotionRules.IsRunning(lunch, PromotionChannel.Online, noon));
        Assert.False(PromotionRules.IsRunning(lunch, PromotionChannel.None, noon));
        Assert.False(PromotionRules.IsRunning(lunch with { Active = false }, PromotionChannel.Table, noon));
        // Equal start and end mean no time limit.
        Assert.True(PromotionRules.IsRunning(Promo(start: "10:00", end: "10:00"), PromotionChannel.Online, At("2025-01-06 03:00")));
    }

    [Fact]
    public void NextChange_is_the_earliest_upcoming_boundary_of_active_promotions()
    {
        var night = Promo(start: "22:00", end: "02:00");
        var weekdays = Promo(id: 2, days: [DayOfWeek.Monday]);
        var inactive = Promo(id: 3, start: "23:30", end: "23:45", active: false);
        // Now is exactly a boundary, which then counts for tomorrow.
        var now = At("2025-01-03 22:00");

        // The night window opened exactly at now, so its next boundary is the 02:00 close. The
        // inactive promo's 23:30 would come earlier but is skipped.
        Assert.Equal(At("2025-01-04 02:00"), PromotionRules.NextChange([night, inactive], now));
        // A day-restricted promo changes state at midnight, which comes before the night window's
        // 02:00.
        Assert.Equal(At("2025-01-04 00:00"), PromotionRules.NextChange([night, weekdays], now));
        // A promo with no day, hour or date limits never changes, so there is no next change.
        Assert.Null(PromotionRules.NextChange([Promo()], now));
    }

    [Theory]
    // 10% of 20.25 = 2.025 → 2.03 (half away from zero).
    [InlineData(PromotionKind.Percent, 10, 20, 0.25, 2.03)]
    [InlineData(PromotionKind.Percent, 150, 20, 5, 25)]
    [InlineData(PromotionKind.Amount, 30, 20, 5, 25)]
    // A fixed price replaces the base only; the options are still charged.
    [InlineData(PromotionKind.FixedPrice, 15, 20, 5, 5)]
    [InlineData(PromotionKind.FixedPrice, 25, 20, 5, 0)]
    [InlineData(PromotionKind.Amount, 5, 0, 0, 0)]
    public void UnitDiscount_by_kind_clamped_to_the_item_price(PromotionKind kind, decimal value, decimal basePrice, decimal options, decimal expected)
    {
        // The item price is base plus options. 150% of 25 and an amount of 30 both clamp to 25. A
        // fixed 15 on a base of 20 removes 5, a fixed 25 would raise the price so it gives 0, and
        // a zero-priced item gets 0.
        Assert.Equal(expected, PromotionRules.UnitDiscount(kind, value, basePrice, options));
    }

    [Fact]
    public void Best_picks_the_highest_running_discount_with_ties_to_the_smallest_id()
    {
        // At Monday noon, ids 2 and 3 tie at 5. Id 4 is outside its 18:00–23:00 hours and id 5
        // targets another product, so both 9s drop out and the tie goes to id 2.
        var now = At("2025-01-06 12:00");
        var small = Promo(PromotionKind.Amount, 2m, id: 1);
        var tieHigh = Promo(PromotionKind.Amount, 5m, id: 3, byCategory: true);
        var tieLow = Promo(PromotionKind.Amount, 5m, id: 2);
        var notRunning = Promo(PromotionKind.Amount, 9m, id: 4, start: "18:00", end: "23:00");
        var otherProduct = Promo(PromotionKind.Amount, 9m, id: 5) with { ProductIds = [PizzaOptionTests.G(501)] };

        var best = PromotionRules.Best([small, tieHigh, tieLow, notRunning, otherProduct], Product, Category, 20m, 0m, PromotionChannel.Counter, now);

        Assert.Equal(new PromotionPrice(tieLow.Id, tieLow.Name, 5m), best);
        // Without the product-scoped tie, the category-scoped 5 beats the 2.
        Assert.Equal(tieHigh.Id, PromotionRules.Best([small, tieHigh], Product, Category, 20m, 0m, PromotionChannel.Counter, now)?.PromotionId);
        // With no category passed, a category-scoped promo cannot match.
        Assert.Null(PromotionRules.Best([tieHigh], Product, null, 20m, 0m, PromotionChannel.Counter, now));
        // A fixed price of 30 above the 20 base yields a zero discount, which gives null rather
        // than a zero-valued result.
        Assert.Null(PromotionRules.Best([Promo(PromotionKind.FixedPrice, 30m)], Product, null, 20m, 0m, PromotionChannel.Counter, now));
    }

    [Fact]
    public void BestForUnit_treats_a_whole_pizza_unit_as_base()
    {
        var fixedPrice = Promo(PromotionKind.FixedPrice, 45m);
        var now = At("2025-01-06 12:00");

        // Pizza: 60 unit price, the fixed 45 replaces all of it.
        Assert.Equal(15m, PromotionRules.BestForUnit([fixedPrice], Product, null, 0m, true, 60m, PromotionChannel.Online, now)?.UnitDiscount);
        // Other item: base 50 plus 10 of options; only the base is replaced.
        Assert.Equal(5m, PromotionRules.BestForUnit([fixedPrice], Product, null, 50m, false, 60m, PromotionChannel.Online, now)?.UnitDiscount);
    }

    [Theory]
    [InlineData(" promo10 ", true)]
    [InlineData("ABC", true)]
    [InlineData("AB", false)]
    [InlineData("ABCDEFGHIJKLMNOPQRSTUVWXYZ1234", true)]
    [InlineData("ABCDEFGHIJKLMNOPQRSTUVWXYZ12345", false)]
    [InlineData("PROMO-10", false)]
    [InlineData("açai", false)]
    [InlineData(null, false)]
    public void Coupon_code_is_3_to_30_ascii_letters_or_digits_after_normalizing(string? code, bool valid)
    {
        // Surrounding spaces are ignored and lowercase is accepted. 30 characters pass and 31
        // fail, while a hyphen, an accented letter or null makes the code invalid.
        Assert.Equal(valid, CouponRules.IsValidCode(code));
    }

    [Fact]
    public void Coupon_dates_minimum_and_requirement()
    {
        var start = new DateOnly(2025, 1, 1);
        var end = new DateOnly(2025, 1, 31);

        // Both date bounds are inclusive, and null bounds leave the range open.
        Assert.True(CouponRules.IsWithinDates(start, end, end));
        Assert.False(CouponRules.IsWithinDates(start, end, end.AddDays(1)));
        Assert.False(CouponRules.IsWithinDates(start, end, start.AddDays(-1)));
        Assert.True(CouponRules.IsWithinDates(null, null, start));

        Assert.Equal("Este cupom de frete grátis vale só para entrega.",
            CouponRules.Requirement(CouponKind.FreeDelivery, 100m, 10m, isDelivery: false));
        // A minimum of 1250.50 against 1250.49 of products fails by one cent. The message shows
        // the minimum with dot thousands and comma decimals.
        Assert.Equal("Este cupom vale para pedidos a partir de R$ 1.250,50 em produtos.",
            CouponRules.Requirement(CouponKind.Percent, 1250.50m, 1250.49m, isDelivery: true));
        // Reaching the minimum exactly, or having none, gives no message.
        Assert.Null(CouponRules.Requirement(CouponKind.FreeDelivery, 50m, 50m, isDelivery: true));
        Assert.Null(CouponRules.Requirement(CouponKind.Amount, null, 0m, isDelivery: false));
    }

    [Theory]
    // 15% of 83.30 = 12.495 → 12.50; the percentage is over the products only.
    [InlineData(CouponKind.Percent, 15, 83.30, 10, 12.50)]
    [InlineData(CouponKind.Amount, 100, 40, 10, 50)]
    [InlineData(CouponKind.FreeDelivery, 0, 40, 8, 8)]
    public void Coupon_discount_by_kind_clamped_to_the_order(CouponKind kind, decimal value, decimal subTotal, decimal freight, decimal expected)
    {
        // The amount case clamps 100 to the whole order (40 of products plus 10 of freight, so
        // 50), and free delivery discounts exactly the freight.
        Assert.Equal(expected, CouponRules.Discount(kind, value, subTotal, freight));
    }

    [Fact]
    public void Coupon_link_and_description()
    {
        // The code is trimmed and upper-cased before it is appended as a query parameter to the
        // store address.
        Assert.Equal("https://loja.example/?cupom=PROMO10", CouponRules.LinkFor("https://loja.example/", " promo10 "));
        // Percent shows 12.5 as 12,5, while the amount 1000 is shown with a thousands dot and two
        // decimals.
        Assert.Equal("12,5% de desconto", CouponRules.Describe(CouponKind.Percent, 12.5m));
        Assert.Equal("R$ 1.000,00 de desconto", CouponRules.Describe(CouponKind.Amount, 1000m));
        Assert.Equal("Frete grátis", CouponRules.Describe(CouponKind.FreeDelivery, 0m));
    }
}
