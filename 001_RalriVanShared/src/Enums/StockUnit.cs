using System.ComponentModel.DataAnnotations;

namespace RalriVan.Shared.Enums;

/// <summary>Unidade de medida do controle de estoque.</summary>
public enum StockUnit
{
    /// <summary>
    /// The Display name is the abbreviation shown beside quantities.
    /// </summary>
    [Display(Name = "un")]
    Unit = 1,

    [Display(Name = "kg")]
    Kilogram = 2,

    [Display(Name = "g")]
    Gram = 3,

    [Display(Name = "L")]
    Liter = 4,

    [Display(Name = "ml")]
    Milliliter = 5
}
