/*
 * Names the channel an order came in through, with a display label for each value.
 */
using System.ComponentModel.DataAnnotations;

namespace RalriVan.Shared.Enums;

/// <summary>De onde o pedido entrou.</summary>
public enum OrderSource
{
    /// <summary>
    /// App is labelled Web, so screens show Web for it.
    /// </summary>
    [Display(Name = "Web")]
    App = 1,

    [Display(Name = "iFood")]
    IFood = 2,

    [Display(Name = "Balcão")]
    Counter = 3,

    [Display(Name = "WhatsApp")]
    WhatsApp = 4,

    [Display(Name = "Mesa")]
    Table = 5,

    [Display(Name = "99Food")]
    Food99 = 6
}
