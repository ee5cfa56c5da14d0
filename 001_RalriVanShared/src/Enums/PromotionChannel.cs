using System.ComponentModel.DataAnnotations;

namespace RalriVan.Shared.Enums;

/// <summary>
/// Onde a promoção vale. É uma máscara: a mesma promoção pode valer em mais de um canal.
/// </summary>
[Flags]
public enum PromotionChannel
{
    /// <summary>
    /// Each channel is one bit; None (0) means the promotion applies in no channel.
    /// </summary>
    None = 0,

    [Display(Name = "Balcão")]
    Counter = 1 << 0,

    [Display(Name = "Mesa")]
    Table = 1 << 1,

    [Display(Name = "Cardápio online")]
    Online = 1 << 2,

    All = Counter | Table | Online
}
