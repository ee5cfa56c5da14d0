using System.ComponentModel.DataAnnotations;

namespace RalriVan.Shared.Enums;

/// <summary>Filtro da lista de produtos pelo estado na integração com marketplace.</summary>
public enum ProductIntegrationFilter
{
    /// <summary>
    /// Values come in pairs, one for inside and one for outside each marketplace.
    /// </summary>
    [Display(Name = "No iFood")]
    InIFood = 1,

    [Display(Name = "Fora do iFood")]
    NotInIFood = 2,

    [Display(Name = "Na 99Food")]
    InFood99 = 3,

    [Display(Name = "Fora da 99Food")]
    NotInFood99 = 4
}
