using RalriVan.Shared.Enums;

namespace RalriVan.Shared.Rules;

/// <summary>Texts and lists shared by the promotions' dialogs and lists.</summary>
public static class PromotionDisplay
{
    /// <summary>
    /// Any kind not named here, FixedPrice included, reads as fixed price.
    /// </summary>
    public static string KindName(PromotionKind kind) => kind switch
    {
        PromotionKind.Percent => "Porcentagem",
        PromotionKind.Amount => "Valor em reais",
        _ => "Preço fixo"
    };

    /// <summary>
    /// Sunday is the fallback arm, so every DayOfWeek value has a label.
    /// </summary>
    public static string DayName(DayOfWeek day) => day switch
    {
        DayOfWeek.Monday => "Seg",
        DayOfWeek.Tuesday => "Ter",
        DayOfWeek.Wednesday => "Qua",
        DayOfWeek.Thursday => "Qui",
        DayOfWeek.Friday => "Sex",
        DayOfWeek.Saturday => "Sáb",
        _ => "Dom"
    };

    /// <summary>
    /// A channel outside the three listed shows as a dash.
    /// </summary>
    public static string ChannelName(PromotionChannel channel) => channel switch
    {
        PromotionChannel.Counter => "Balcão",
        PromotionChannel.Table => "Mesa",
        PromotionChannel.Online => "Cardápio online",
        _ => "—"
    };

    /// <summary>Days and kinds in the order the dialog checks them.</summary>
    public static readonly DayOfWeek[] Week = [DayOfWeek.Monday, DayOfWeek.Tuesday, DayOfWeek.Wednesday, DayOfWeek.Thursday, DayOfWeek.Friday, DayOfWeek.Saturday, DayOfWeek.Sunday];
    /// <summary>
    /// Kinds lists the same three values KindName names, in the dialog's order.
    /// </summary>
    public static readonly PromotionKind[] Kinds = [PromotionKind.Percent, PromotionKind.Amount, PromotionKind.FixedPrice];

    /// <summary>Channels in the order the portal checks them, used where one list serves any channel.</summary>
    public static readonly PromotionChannel[] Channels = [PromotionChannel.Counter, PromotionChannel.Table, PromotionChannel.Online];
}
