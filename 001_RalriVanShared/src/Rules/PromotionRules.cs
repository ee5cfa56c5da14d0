/*
 * Decides which promotions apply to an order line and how much they take off each unit. ChannelOf
 * turns an order source into a promotion channel. IsRunning checks the active flag, the channel
 * flags, the time window, the date range and the weekday against Brazil local time. Best keeps the
 * running promotions that match the product or its category, prices each with UnitDiscount and
 * picks the largest discount. NextChange gives the next moment when any active promotion's
 * schedule boundary is crossed.
 */
using RalriVan.Shared.Enums;
using RalriVan.Shared.Models.Promotion;

namespace RalriVan.Shared.Rules;

public static class PromotionRules
{
    /// <summary>
    /// The IFood and Food99 arms come before the hasTable guard, so a partner order that has a
    /// table still gets None and never gets a promotion.
    /// </summary>
    public static PromotionChannel ChannelOf(OrderSource source, bool hasTable = false)
    {
        return source switch
        {
            OrderSource.IFood or OrderSource.Food99 => PromotionChannel.None,
            _ when hasTable => PromotionChannel.Table,
            OrderSource.Counter or OrderSource.WhatsApp => PromotionChannel.Counter,
            OrderSource.Table => PromotionChannel.Table,
            OrderSource.App => PromotionChannel.Online,
            _ => PromotionChannel.None
        };
    }

    public static bool IsRunning(PromotionResponse promotion, PromotionChannel channel, DateTime brazilNow)
    {
        // Channels is a flag set, so a promotion runs only if it shares a bit with the requested
        // channel; None would fail that mask test anyway.
        if (!promotion.Active || channel == PromotionChannel.None || (promotion.Channels & channel) == 0)
        {
            return false;
        }

        var day = brazilNow.Date;
        var time = brazilNow.TimeOfDay;

        // The time window applies only when both ends are set and differ; a missing end or equal
        // ends mean the promotion runs all day.
        if (promotion.StartTime is { } start && promotion.EndTime is { } end && start != end)
        {
            // This is a same-day window with an exclusive end: with 11:00–15:00 the promotion runs
            // at 14:59 but not at 15:00.
            if (start < end)
            {
                if (time < start || time >= end)
                {
                    return false;
                }
            }
            else if (time < end)
            {
                // In an overnight window such as 18:00–02:00, a time of 01:00 belongs to the
                // previous evening's run, so the dates and weekday are checked against yesterday
                // (Friday 01:00 counts as Thursday).
                day = day.AddDays(-1);
            }
            else if (time < start)
            {
                // In an overnight window, a time between the end and the start is outside it:
                // 10:00 with 18:00–02:00 does not run.
                return false;
            }
        }

        // StartDate and EndDate are inclusive and are compared with the possibly shifted day.
        if (promotion.StartDate is { } from && DateOnly.FromDateTime(day) < from)
        {
            return false;
        }

        if (promotion.EndDate is { } to && DateOnly.FromDateTime(day) > to)
        {
            return false;
        }

        // A null or empty Days list means every weekday.
        return promotion.Days is not { Count: > 0 } || promotion.Days.Contains(day.DayOfWeek);
    }

    /// <summary>
    /// For each boundary of each active promotion, this takes today's occurrence, or tomorrow's if
    /// it is not after now, and returns the earliest. It returns null if there are none. Example:
    /// at 14:30 with boundaries 00:00, 18:00 and 02:00, the candidates are tomorrow 00:00, today
    /// 18:00 and tomorrow 02:00, so the result is today 18:00.
    /// </summary>
    public static DateTime? NextChange(IEnumerable<PromotionResponse> promotions, DateTime brazilNow)
    {
        DateTime? next = null;

        foreach (var boundary in promotions.Where(p => p.Active).SelectMany(Boundaries))
        {
            var moment = brazilNow.Date + boundary;

            if (moment <= brazilNow)
            {
                moment = moment.AddDays(1);
            }

            if (next is null || moment < next)
            {
                next = moment;
            }
        }

        return next;
    }

    private static IEnumerable<TimeSpan> Boundaries(PromotionResponse promotion)
    {
        // Midnight is a boundary whenever the promotion depends on the day, because its weekday or
        // date-range result can change at 00:00.
        if (promotion.Days is { Count: > 0 } || promotion.StartDate is not null || promotion.EndDate is not null)
        {
            yield return TimeSpan.Zero;
        }

        if (promotion.StartTime is { } start && promotion.EndTime is { } end && start != end)
        {
            yield return start;
            yield return end;
        }
    }

    /// <summary>
    /// Returns the discount on one unit (base plus options), clamped to the range 0 to the item
    /// price and rounded to cents. FixedPrice replaces only the base, so options stay at full
    /// price: with value 30, base 40 and options 5, the discount is 10. Percent 15 on 33.33 gives
    /// 4.9995, which rounds to 5.00.
    /// </summary>
    public static decimal UnitDiscount(PromotionKind kind, decimal value, decimal basePrice, decimal optionsPrice)
    {
        var item = basePrice + optionsPrice;

        // A zero or negative item price gives no discount and also keeps the Clamp bounds ordered,
        // with the minimum 0 not above the maximum item.
        if (item <= 0)
        {
            return 0;
        }

        var discount = kind switch
        {
            PromotionKind.Percent => item * Math.Clamp(value, 0, 100) / 100,
            PromotionKind.Amount => value,
            PromotionKind.FixedPrice => basePrice - value,
            _ => 0m
        };

        return Math.Round(Math.Clamp(discount, 0, item), 2, MidpointRounding.AwayFromZero);
    }

    /// <summary>
    /// A pizza's whole unit price is treated as base with no options. For any other product, the
    /// options part is unitPrice minus productPrice.
    /// </summary>
    public static PromotionPrice? BestForUnit(
        IEnumerable<PromotionResponse> promotions,
        Guid productId,
        Guid? categoryId,
        decimal productPrice,
        bool pizza,
        decimal unitPrice,
        PromotionChannel channel,
        DateTime brazilNow)
    {
        return pizza
            ? Best(promotions, productId, categoryId, unitPrice, 0, channel, brazilNow)
            : Best(promotions, productId, categoryId, productPrice, unitPrice - productPrice, channel, brazilNow);
    }

    public static PromotionPrice? Best(
        IEnumerable<PromotionResponse> promotions,
        Guid productId,
        Guid? categoryId,
        decimal basePrice,
        decimal optionsPrice,
        PromotionChannel channel,
        DateTime brazilNow)
    {
        // Promotions with zero discount are dropped. Ties go to the lowest PromotionId, so the
        // result does not depend on input order. The result is null when no promotion matches.
        return promotions
            .Where(p => IsRunning(p, channel, brazilNow) &&
                        (p.ProductIds.Contains(productId) || (categoryId is { } c && p.CategoryIds.Contains(c))))
            .Select(p => new PromotionPrice(p.Id, p.Name, UnitDiscount(p.Kind, p.Value, basePrice, optionsPrice)))
            .Where(p => p.UnitDiscount > 0)
            .OrderByDescending(p => p.UnitDiscount)
            .ThenBy(p => p.PromotionId)
            .FirstOrDefault();
    }
}
