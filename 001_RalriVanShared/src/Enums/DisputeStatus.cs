using System.ComponentModel.DataAnnotations;

namespace RalriVan.Shared.Enums;

/// <summary>Situação de uma disputa de cancelamento aberta pelo restaurante no iFood.</summary>
public enum DisputeStatus
{
    /// <summary>
    /// Values are stored as numbers, so existing numbers must never be renumbered or reused.
    /// </summary>
    [Display(Name = "Aberta")]
    Open = 1,

    [Display(Name = "Aceita")]
    Accepted = 2,

    [Display(Name = "Recusada")]
    Rejected = 3,

    [Display(Name = "Expirada")]
    Expired = 4,

    [Display(Name = "Contraproposta")]
    AlternativeReplied = 5
}
