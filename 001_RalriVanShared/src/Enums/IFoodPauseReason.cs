using System.ComponentModel.DataAnnotations;

namespace RalriVan.Shared.Enums;

/// <summary>Motivos aceitos do iFood para pausar a loja por indisponibilidade operacional.</summary>
public enum IFoodPauseReason
{
    /// <summary>
    /// Only these reasons are accepted for a pause; the Display name is the label shown to the
    /// operator.
    /// </summary>
    [Display(Name = "Muitos pedidos")]
    HighDemand = 1,

    [Display(Name = "Sem entregador")]
    NoCourier = 2,

    [Display(Name = "Falta de produtos")]
    OutOfStock = 3,

    [Display(Name = "Equipe reduzida")]
    ShortStaff = 4,

    [Display(Name = "Problema técnico")]
    TechnicalIssue = 5
}
