using System.ComponentModel.DataAnnotations;

namespace RalriVan.Shared.Enums;

/// <summary>Situação da vinculação da loja com um aplicativo do iFood.</summary>
public enum IFoodConnectionStatus
{
    /// <summary>
    /// Values start at 1, so a default zero matches no status.
    /// </summary>
    [Display(Name = "Não vinculada")]
    NotLinked = 1,

    [Display(Name = "Aguardando liberação")]
    Pending = 2,

    [Display(Name = "Conectada")]
    Connected = 3
}
