namespace RalriVan.Shared.Enums;

/// <summary>
/// Critério de ordenação da lista de produtos do cardápio.
/// </summary>
public enum MenuProductOrder
{
    /// <summary>Ordem alfabética, do A ao Z.</summary>
    Name = 0,

    /// <summary>Do mais barato para o mais caro.</summary>
    LowestPrice = 1,

    /// <summary>Do mais caro para o mais barato.</summary>
    HighestPrice = 2
}
