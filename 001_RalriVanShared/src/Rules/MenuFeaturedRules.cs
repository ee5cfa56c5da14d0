using RalriVan.Shared.Models.Menu;

namespace RalriVan.Shared.Rules;

/// <summary>Critérios do carrossel destaque do cardápio (web e mobile), compartilhados para que a
/// aba e o cliente recomendem o mesmo produto.</summary>
public static class MenuFeaturedRules
{
    /// <summary>Produtos que podem ser recomendados: os marcados como destaque. Ordem do
    /// cardápio.</summary>
    public static IEnumerable<MenuProductResponse> Pick(IEnumerable<MenuProductResponse> products)
        => products.Where(p => p.Featured);

    /// <summary>O que o carrossel da cesta recomenda: os marcados que ainda não foram para a cesta e
    /// podem ser comprados agora (nem esgotados, nem fora do horário). Ordem do cardápio.</summary>
    public static List<MenuProductResponse> Suggestions(IEnumerable<MenuProductResponse> products, IEnumerable<Guid> inCart, int max)
    {
        // The buyer filters run before Pick and the limit runs last, so max counts only
        // purchasable items. A max of zero or less yields an empty list.
        var taken = inCart.ToHashSet();
        return Pick(products.Where(p => !p.SoldOut && !p.OutsideSaleHours && !taken.Contains(p.Id))).Take(max).ToList();
    }
}
