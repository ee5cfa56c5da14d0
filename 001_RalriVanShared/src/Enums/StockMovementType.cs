using System.ComponentModel.DataAnnotations;

namespace RalriVan.Shared.Enums;

/// <summary>
/// Motivo de um movimento no estoque.
/// </summary>
public enum StockMovementType
{
    /// <summary>
    /// The Display names are the labels shown to staff. Sale and SaleReturn are movements caused by
    /// orders.
    /// </summary>
    [Display(Name = "Entrada")]
    Purchase = 1,

    [Display(Name = "Ajuste")]
    Adjustment = 2,

    [Display(Name = "Perda")]
    Loss = 3,

    [Display(Name = "Venda")]
    Sale = 4,

    [Display(Name = "Devolução de venda")]
    SaleReturn = 5
}
