using System.ComponentModel.DataAnnotations;

namespace RalriVan.Shared.Enums;

/// <summary>
/// Tipo de um grupo de opções de um produto.
/// </summary>
public enum OptionGroupKind
{
    /// <summary>
    /// The Display name is the label shown to staff; stored rows keep the number.
    /// </summary>
    [Display(Name = "Adicionais e ingredientes")]
    Ingredients = 1,

    [Display(Name = "Especificação")]
    Specification = 2,

    [Display(Name = "Venda adicional")]
    OfferUnit = 3,

    [Display(Name = "Utensílios")]
    Cutlery = 4
}
