using RalriVan.Shared.Enums;

namespace RalriVan.Shared.Rules;

/// <summary>
/// A tabela de preço para marketplace como contrato de leitura.
/// </summary>
public interface IMarketplacePriceTable
{
    /// <summary>
    /// Rounding is applied after the margin lines. For an exact row, ProductMargin and
    /// CategoryMargin return null when no row exists, so the caller can move on to the inherited
    /// margin.
    /// </summary>
    PriceRounding Rounding { get; }

    /// <summary>Margem da linha exata do produto, ou null quando não há linha.</summary>
    decimal? ProductMargin(Guid productId);

    /// <summary>Margem da linha exata da categoria, ou null quando não há linha.</summary>
    decimal? CategoryMargin(Guid categoryId);

    /// <summary>
    /// Margem empilhada da categoria: a dela mais a das categorias mães.
    /// </summary>
    decimal InheritedMargin(Guid? categoryId);
}
