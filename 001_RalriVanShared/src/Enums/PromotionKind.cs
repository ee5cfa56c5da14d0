using System.ComponentModel.DataAnnotations;

namespace RalriVan.Shared.Enums;

/// <summary>
/// Como o valor da promoção é interpretado.
/// </summary>
public enum PromotionKind
{
    /// <summary>
    /// Percent and Amount lower the price by Value; FixedPrice replaces the price with Value.
    /// </summary>
    [Display(Name = "Porcentagem")]
    Percent = 1,

    [Display(Name = "Valor em reais")]
    Amount = 2,

    /// <summary>Preço fixo: o item passa a custar o valor cadastrado.</summary>
    [Display(Name = "Preço fixo")]
    FixedPrice = 3
}
