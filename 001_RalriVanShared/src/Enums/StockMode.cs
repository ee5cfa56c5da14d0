using System.ComponentModel.DataAnnotations;

namespace RalriVan.Shared.Enums;

/// <summary>
/// Como o estoque age quando o controle chega ao mínimo (ou zera).
/// </summary>
public enum StockMode
{
    /// <summary>
    /// Disabled is zero, so a control whose mode was never set does not act on stock.
    /// </summary>
    [Display(Name = "Desligado")]
    Disabled = 0,

    [Display(Name = "Só avisar")]
    WarnOnly = 1,

    [Display(Name = "Bloquear venda")]
    Block = 2
}
