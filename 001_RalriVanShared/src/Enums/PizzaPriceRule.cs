using System.ComponentModel.DataAnnotations;

namespace RalriVan.Shared.Enums;

/// <summary>Como o preço de uma pizza com mais de um sabor é calculado.</summary>
public enum PizzaPriceRule
{
    /// <summary>
    /// Example: flavors priced 40 and 50 give 50 with Highest and 45 with Average.
    /// </summary>
    [Display(Name = "Sabor mais caro")]
    Highest = 1,

    [Display(Name = "Média dos sabores")]
    Average = 2
}
