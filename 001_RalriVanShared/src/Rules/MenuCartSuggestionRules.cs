using RalriVan.Shared.Models.Menu;

namespace RalriVan.Shared.Rules;

/// <summary>Critério do carrossel da cesta, compartilhado entre o cardápio (web e mobile) e os
/// testes, para que a aba não trabalhe com uma regra que o comprador não vê.</summary>
public static class MenuCartSuggestionRules
{
    /// <summary>Produtos que podem ser oferecidos, na ordem do cardápio: os marcados, tocáveis e que
    /// ainda não foram para a cesta.</summary>
    public static List<MenuProductResponse> Pick(
        IEnumerable<MenuProductResponse> products, IEnumerable<Guid> inCart)
    {
        // The hash set makes each lookup constant time. Duplicate ids in the cart collapse into
        // one.
        var taken = inCart.ToHashSet();
        // Keeps the menu order and filters only, with no cap on how many are returned.
        return products.Where(p => p.CartSuggestion && !p.SoldOut && !p.OutsideSaleHours && !taken.Contains(p.Id)).ToList();
    }
}
