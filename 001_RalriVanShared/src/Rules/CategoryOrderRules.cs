using RalriVan.Shared.Models.Category;

namespace RalriVan.Shared.Rules;

/// <summary>Ordem das categorias no catálogo: primeiro as explicitamente ordenadas (DisplayOrder positivo), pela ordem informada, e depois as sem ordem pelo nome.</summary>
public static class CategoryOrderRules
{
    /// <summary>Lugar da categoria na ordenação: a informada, ou o fim da fila quando não foi informada.</summary>
    public static int Position(int displayOrder) => displayOrder <= 0 ? int.MaxValue : displayOrder;

    /// <summary>Ordena pelo lugar calculado e desempata pelo nome.</summary>
    public static IEnumerable<T> Sort<T>(IEnumerable<T> categories, Func<T, int> displayOrder, Func<T, string> name) =>
        categories.OrderBy(c => Position(displayOrder(c))).ThenBy(name);

    /// <summary>Versão para quando já há o DTO de resposta.</summary>
    public static IEnumerable<CategoryResponse> Sort(IEnumerable<CategoryResponse> categories) =>
        Sort(categories, c => c.DisplayOrder, c => c.Name);
}
