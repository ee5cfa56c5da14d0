using System.ComponentModel.DataAnnotations;

namespace RalriVan.Shared.Enums;

/// <summary>
/// Canais em que um produto do cardápio pode ser vendido. É uma máscara, porque
/// o mesmo produto pode ser vendido em mais de um ao mesmo tempo.
/// </summary>
[Flags]
public enum SaleChannel
{
    /// <summary>
    /// Each channel is one bit. Test membership with HasFlag or a mask, never with equality. All
    /// must be updated whenever a channel is added.
    /// </summary>
    None = 0,

    [Display(Name = "Balcão")]
    Counter = 1 << 0,

    [Display(Name = "Mesa")]
    Table = 1 << 1,

    [Display(Name = "Delivery")]
    Delivery = 1 << 2,

    [Display(Name = "iFood")]
    IFood = 1 << 3,

    [Display(Name = "99Food")]
    Food99 = 1 << 4,

    All = Counter | Table | Delivery | IFood | Food99
}
