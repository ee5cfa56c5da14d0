using System.ComponentModel.DataAnnotations;

namespace RalriVan.Shared.Enums;

/// <summary>
/// Por que o preço da pizza não pôde ser resolvido.
/// </summary>
public enum PizzaProblem
{
    /// <summary>Falta escolher o tamanho.</summary>
    MissingSize = 1,

    /// <summary>Falta escolher algum dos sabores.</summary>
    MissingFlavor = 2,

    /// <summary>Sabores demais para o tamanho.</summary>
    TooManyFlavors = 3,

    /// <summary>Algum sabor escolhido não existe nesse tamanho.</summary>
    UnavailableInSize = 4,

    /// <summary>Escolha repetida.</summary>
    RepeatedChoice = 5
}
