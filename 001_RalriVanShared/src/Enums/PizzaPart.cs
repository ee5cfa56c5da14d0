using System.ComponentModel.DataAnnotations;

namespace RalriVan.Shared.Enums;

/// <summary>
/// Parte de um cardápio de pizzaria que entra no preço.
/// </summary>
public enum PizzaPart
{
    /// <summary>Tamanho da pizza.</summary>
    Size = 1,

    /// <summary>Sabor.</summary>
    Flavor = 2,

    /// <summary>Borda.</summary>
    Edge = 3,

    /// <summary>Massa.</summary>
    Crust = 4
}
