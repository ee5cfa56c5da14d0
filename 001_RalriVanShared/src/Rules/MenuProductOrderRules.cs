using RalriVan.Shared.Enums;
using RalriVan.Shared.Models.Menu;

namespace RalriVan.Shared.Rules;

/// <summary>Ordenação da lista de produtos, compartilhada entre as três lojas e o cardápio (a ordem
/// que o cliente escolhe vale para os dois lados).</summary>
public static class MenuProductOrderRules
{
    /// <summary>
    /// The order in which the choices are offered to the buyer.
    /// </summary>
    public static readonly IReadOnlyList<MenuProductOrder> Orders =
        [MenuProductOrder.Name, MenuProductOrder.LowestPrice, MenuProductOrder.HighestPrice];

    /// <summary>
    /// Price and name come from the menu product. Sold-out items and items outside sale hours count
    /// as unavailable.
    /// </summary>
    public static IEnumerable<MenuProductResponse> Sort(IEnumerable<MenuProductResponse> products, MenuProductOrder order)
        => Sort(products, order, p => p.Price, p => p.Name, p => p.SoldOut || p.OutsideSaleHours);

    /// <summary>Ordena pelo critério escolhido. O que não pode ser comprado vai sempre para o fim,
    /// qualquer que seja o critério escolhido.</summary>
    public static IEnumerable<T> Sort<T>(
        IEnumerable<T> products, MenuProductOrder order, Func<T, decimal> price, Func<T, string> name,
        Func<T, bool>? unavailable = null)
    {
        // Availability is the primary key, with false sorting before true. Because the sort is
        // stable, equal keys keep their input order.
        var sorted = products.OrderBy(p => unavailable?.Invoke(p) ?? false);
        // Name is the tiebreaker on equal prices. An unknown order falls back to sorting by name.
        return order switch
        {
            MenuProductOrder.LowestPrice => sorted.ThenBy(price).ThenBy(name),
            MenuProductOrder.HighestPrice => sorted.ThenByDescending(price).ThenBy(name),
            _ => sorted.ThenBy(name),
        };
    }

    /// <summary>
    /// Unknown values show the "Name" label, matching the fallback used in Sort.
    /// </summary>
    public static string Name(MenuProductOrder order) => order switch
    {
        MenuProductOrder.LowestPrice => "Menor preço",
        MenuProductOrder.HighestPrice => "Maior preço",
        _ => "Nome",
    };
}
