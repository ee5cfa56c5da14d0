using System.ComponentModel.DataAnnotations;

namespace RalriVan.Shared.Enums;

/// <summary>
/// Como a tabela muda um preço: em porcentagem do preço ou em reais somados ao preço.
/// </summary>
public enum PriceAdjustmentKind
{
    /// <summary>
    /// Percent 10 on 30 gives 33; Amount 10 on 30 gives 40.
    /// </summary>
    [Display(Name = "Porcentagem")]
    Percent = 1,

    [Display(Name = "Valor em reais")]
    Amount = 2
}
