/*
 * Lists the operating states of a store on iFood. Each state has a Portuguese display name that
 * screens can show.
 */
using System.ComponentModel.DataAnnotations;

namespace RalriVan.Shared.Enums;

/// <summary>Situação operacional da loja no iFood.</summary>
public enum IFoodStoreState
{
    [Display(Name = "Aberta")]
    Ok = 1,

    /// <summary>
    /// Warning still counts as open: its label reads open with restrictions.
    /// </summary>
    [Display(Name = "Aberta com restrições")]
    Warning = 2,

    [Display(Name = "Fechada")]
    Closed = 3,

    [Display(Name = "Com problema")]
    Error = 4,

    [Display(Name = "Indisponível")]
    Unavailable = 5
}
