/*
 * Runs a product-picker modal for building an order. The parent passes the product list and
 * callbacks for cart quantity and promotion price, then calls Open to clear the search and
 * category filter and show the modal. The category list and the filtered products are rebuilt from
 * Products on every call. A product must match the chosen category and contain the search text in
 * its name, ignoring case.
 */
using RalriVan.Shared.Models.Product;
using RalriVan.Shared.Models.SideDish;
using RalriVan.Shared.Rules;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Syncfusion.Blazor.Buttons;
using Syncfusion.Blazor.Inputs;
using Syncfusion.Blazor.Popups;

namespace RalriVan.Components.Shared;

public partial class OrderProductPicker
{
    [Parameter, EditorRequired] public IEnumerable<ProductResponse> Products { get; set; } = [];
    [Parameter, EditorRequired] public Func<ProductResponse, decimal> QuantityInCart { get; set; } = _ => 0;
    [Parameter, EditorRequired] public Func<ProductResponse, PromotionPrice?> PromotionFor { get; set; } = _ => null;
    [Parameter] public int ItemCount { get; set; }
    [Parameter] public decimal ItemQuantity { get; set; }
    [Parameter] public decimal ItemsTotal { get; set; }

    [Parameter] public EventCallback<ProductResponse> OnPick { get; set; }

    private bool visible;
    private string productSearch = string.Empty;
    private string? pickerCategory;

    /// <summary>Reabre o modal limpo (chamado pelo pai).</summary>
    public void Open()
    {
        productSearch = string.Empty;
        pickerCategory = null;
        visible = true;
        StateHasChanged();
    }

    /// <summary>
    /// Null or blank category names are dropped, so uncategorized products get no category entry
    /// but still show when no category is selected.
    /// </summary>
    private List<string> PickerCategories() =>
        Products.Select(p => p.Category?.Name)
            .Where(n => !string.IsNullOrWhiteSpace(n))
            .Select(n => n!)
            .Distinct()
            .OrderBy(n => n)
            .ToList();

    private List<ProductResponse> FilteredPickerProducts()
    {
        // The search text is trimmed, so a search of only spaces matches every product, and " piz
        // " matches "Pizza".
        var q = productSearch?.Trim() ?? string.Empty;
        return Products
            .Where(p => pickerCategory == null || p.Category?.Name == pickerCategory)
            .Where(p => q.Length == 0 || (p.Name ?? string.Empty).Contains(q, StringComparison.OrdinalIgnoreCase))
            .ToList();
    }
}
