using System.ComponentModel.DataAnnotations;

namespace RalriVan.Shared.Enums;

/// <summary>
/// Arredondamento do preço depois das linhas da tabela.
/// </summary>
public enum PriceRounding
{
    /// <summary>
    /// Applied after every table line. For example, WholeUp turns 33.40 into 34.
    /// </summary>
    [Display(Name = "Sem arredondar")]
    None = 1,

    [Display(Name = "Terminar em ,90")]
    Cents90 = 2,

    [Display(Name = "Terminar em ,99")]
    Cents99 = 3,

    [Display(Name = "Real inteiro acima")]
    WholeUp = 4
}
