/*
 * Maps order sources and menus to SaleChannel flags and checks channel sets, including which
 * channels may sell pizza. Name gives display labels, and Channels lists the five channels in
 * display order.
 */
using RalriVan.Shared.Enums;

namespace RalriVan.Shared.Rules;

public static class SaleChannelRules
{
    public const SaleChannel WithoutPizza = SaleChannel.Food99;

    /// <summary>
    /// Any set that contains a WithoutPizza bit is refused, so Counter combined with Food99 gives
    /// false.
    /// </summary>
    public static bool SellsPizza(SaleChannel channel) =>
        channel != SaleChannel.None && (channel & WithoutPizza) == 0;

    /// <summary>
    /// Removes the no-pizza bits. If nothing is left, it falls back to the other four channels:
    /// Food99 alone becomes Counter, Table, Delivery and IFood.
    /// </summary>
    public static SaleChannel ForPizza(SaleChannel channels)
    {
        var scoped = channels & ~WithoutPizza;
        return scoped == SaleChannel.None
            ? SaleChannel.Counter | SaleChannel.Table | SaleChannel.Delivery | SaleChannel.IFood
            : scoped;
    }

    public static SaleChannel ChannelOf(OrderSource source, bool hasTable, bool isDelivery)
    {
        // Partner sources win over a table. App maps to Delivery. Any other source is Delivery or
        // Counter depending on isDelivery.
        return source switch
        {
            OrderSource.IFood => SaleChannel.IFood,
            OrderSource.Food99 => SaleChannel.Food99,
            _ when hasTable => SaleChannel.Table,
            OrderSource.Table => SaleChannel.Table,
            OrderSource.App => SaleChannel.Delivery,
            _ => isDelivery ? SaleChannel.Delivery : SaleChannel.Counter
        };
    }

    public static SaleChannel ForMenu(PromotionChannel menuChannel) =>
        menuChannel == PromotionChannel.Table ? SaleChannel.Table : SaleChannel.Delivery;

    /// <summary>
    /// Every bit of channel must be present in channels, so a combined channel needs all of its
    /// parts.
    /// </summary>
    public static bool Sells(SaleChannel channels, SaleChannel channel) =>
        channel != SaleChannel.None && (channels & channel) == channel;

    /// <summary>
    /// Rejects an empty set and any bit outside the five known channels.
    /// </summary>
    public static bool IsValid(SaleChannel channels) =>
        channels != SaleChannel.None &&
        (channels & ~(SaleChannel.Counter | SaleChannel.Table | SaleChannel.Delivery | SaleChannel.IFood | SaleChannel.Food99)) == SaleChannel.None;

    public static string Name(SaleChannel channel) => channel switch
    {
        SaleChannel.Counter => "Balcão",
        SaleChannel.Table => "Mesa",
        SaleChannel.Delivery => "Delivery",
        SaleChannel.IFood => "iFood",
        SaleChannel.Food99 => "99Food",
        _ => channel.ToString()
    };

    public static readonly IReadOnlyList<SaleChannel> Channels =
    [
        SaleChannel.Counter,
        SaleChannel.Table,
        SaleChannel.Delivery,
        SaleChannel.IFood,
        SaleChannel.Food99
    ];
}
