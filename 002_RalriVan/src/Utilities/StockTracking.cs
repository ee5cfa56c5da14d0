namespace RalriVan.Utilities;

/// <summary>
/// Como um produto do cardápio controla o estoque.
/// </summary>
public enum StockTracking
{
    /// <summary>Sem controle de estoque.</summary>
    None,

    /// <summary>Revenda: um item do estoque com a própria quantidade.</summary>
    Resale,

    /// <summary>Ficha técnica: a venda baixa os insumos pela ficha.</summary>
    Recipe,
}
