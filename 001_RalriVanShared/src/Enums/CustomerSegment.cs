/*
 * Customer segments numbered 1 to 4 with Portuguese Display names; Inactive is shown as "Sumidos".
 */
using System.ComponentModel.DataAnnotations;

namespace RalriVan.Shared.Enums;

// Segmentos da tela de Clientes.
public enum CustomerSegment
{
    [Display(Name = "Sumidos")]
    Inactive = 1,

    [Display(Name = "Aniversariantes do mês")]
    Birthdays = 2,

    [Display(Name = "Mais frequentes")]
    Frequent = 3,

    [Display(Name = "Novos")]
    New = 4
}
