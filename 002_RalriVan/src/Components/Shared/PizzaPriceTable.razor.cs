/*
 * Declares the table's parameters plus helpers for its markup: a grid column template built from
 * the photo flag and size count, and converters between nullable prices and input text.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using System.Globalization;

namespace RalriVan.Components.Shared;

public partial class PizzaPriceTable : ComponentBase
{
    [Parameter, EditorRequired] public PizzaEditor.PizzaForm Form { get; set; } = default!;
    [Parameter, EditorRequired] public string Title { get; set; } = string.Empty;
    [Parameter, EditorRequired] public string AddLabel { get; set; } = string.Empty;
    [Parameter, EditorRequired] public string NameLabel { get; set; } = string.Empty;
    [Parameter] public RenderFragment? Footer { get; set; }
    [Parameter] public bool Photos { get; set; }
    [Parameter, EditorRequired] public List<PizzaEditor.OptionRow> Rows { get; set; } = [];

    private string Columns =>
        $"grid-template-columns: {(Photos ? "48px " : "")}minmax(140px, 2fr) repeat({Form.Sizes.Count}, 96px) 56px 40px";

    /// <summary>
    /// Formats with at most two decimals in invariant culture: 10.00 gives "10", 12.5 gives "12.5",
    /// 3.456 gives "3.46"; null gives an empty string.
    /// </summary>
    private static string Text(decimal? price) =>
        price?.ToString("0.##", CultureInfo.InvariantCulture) ?? string.Empty;

    /// <summary>
    /// Commas become dots before parsing, so "12,50" yields 12.50; blank, malformed or negative
    /// text yields null.
    /// </summary>
    private static decimal? Parse(object? value) =>
        decimal.TryParse(value?.ToString()?.Trim().Replace(',', '.'), NumberStyles.Number, CultureInfo.InvariantCulture, out var result) && result >= 0
            ? result
            : null;
}
