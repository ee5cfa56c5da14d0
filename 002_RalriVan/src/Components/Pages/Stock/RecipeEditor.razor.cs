/*
 * Renders an editable recipe list in which each row pairs a stock item, picked from a filterable
 * dropdown, with a quantity, and has its own remove button; an add button follows the rows. The
 * Rows list from the parent is changed in place: the value callbacks write into each RecipeRow,
 * and the buttons add to or remove from the list. The static helpers work on the same rows outside
 * rendering. From builds rows from saved lines, Problem returns the first validation message or
 * null, and ToRequest turns filled rows into request lines. With no stock items, only a hint
 * paragraph is rendered.
 */
using System.Linq.Expressions;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Syncfusion.Blazor.Buttons;
using Syncfusion.Blazor.DropDowns;
using Syncfusion.Blazor.Inputs;
using RalriVan.Shared.Models.Stock;
using RalriVan.Shared.Rules;

namespace RalriVan.Components.Pages.Stock;

/// <summary>
/// Editor da ficha técnica: lista de linhas (item + quantidade).
/// </summary>
public class RecipeEditor : ComponentBase
{
    /// <summary>
    /// Added as a bare attribute to each element this component emits, and written into the raw
    /// markup string, so scoped style rules reach them.
    /// </summary>
    private const string Scope = "b-utuyt25qc1";

    [Parameter, EditorRequired] public List<RecipeRow> Rows { get; set; } = new();
    [Parameter] public List<StockItemResponse> Items { get; set; } = new();

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "re");
        builder.AddAttribute(2, Scope);
        if (Items.Count == 0)
        {
            builder.AddMarkupContent(3, $"<p class=\"re-empty\" {Scope}>Cadastre insumos em Estoque › Insumos para montar a ficha técnica.</p>");
        }
        else
        {
            // No keys are set, so the rendered rows are matched to list entries by position; the
            // sequence numbers repeat for each row.
            foreach (var row in Rows)
            {
                builder.OpenElement(4, "div");
                builder.AddAttribute(5, "class", "re-row");
                builder.AddAttribute(6, Scope);

                builder.OpenComponent<SfDropDownList<Guid?, ItemOption>>(7);
                builder.AddComponentParameter(8, "DataSource", Options);
                builder.AddComponentParameter(9, "Placeholder", "Insumo");
                builder.AddComponentParameter(10, "AllowFiltering", true);
                builder.AddComponentParameter(11, "CssClass", "re-item");
                builder.AddComponentParameter(12, "Value", row.StockItemId);
                builder.AddComponentParameter(13, "ValueChanged",
                    EventCallback.Factory.Create<Guid?>(this, value => { row.StockItemId = value; }));
                // Together with Value and ValueChanged this mirrors a two-way binding; the
                // expression tells the input which property it edits.
                builder.AddComponentParameter(14, "ValueExpression",
                    (Expression<Func<Guid?>>)(() => row.StockItemId));
                // Maps ItemOption.Label to the shown text and ItemOption.Id to the selected value.
                builder.AddAttribute(15, "ChildContent", (RenderFragment)(fields =>
                {
                    fields.OpenComponent<DropDownListFieldSettings>(16);
                    fields.AddComponentParameter(17, "Text", "Label");
                    fields.AddComponentParameter(18, "Value", "Id");
                    fields.CloseComponent();
                }));
                builder.CloseComponent();
                builder.AddMarkupContent(19, " ");

                builder.OpenComponent<SfNumericTextBox<decimal>>(20);
                builder.AddComponentParameter(21, "Min", 0m);
                // Shows up to three decimals with group separators, e.g. 1234.5 as "1,234.5" under
                // a culture using those separators.
                builder.AddComponentParameter(22, "Format", "#,0.###");
                builder.AddComponentParameter(23, "Decimals", (int?)3);
                builder.AddComponentParameter(24, "CssClass", "re-qty");
                builder.AddComponentParameter(25, "Value", row.Quantity);
                builder.AddComponentParameter(26, "ValueChanged",
                    EventCallback.Factory.Create<decimal>(this, value => { row.Quantity = value; }));
                builder.AddComponentParameter(27, "ValueExpression",
                    (Expression<Func<decimal>>)(() => row.Quantity));
                builder.CloseComponent();
                builder.AddMarkupContent(28, " ");

                builder.OpenElement(29, "span");
                builder.AddAttribute(30, "class", "re-unit");
                builder.AddAttribute(31, Scope);
                // Stays empty until the row's item matches one in Items.
                builder.AddContent(32, UnitOf(row));
                builder.CloseElement();
                builder.AddMarkupContent(33, " ");

                builder.OpenComponent<SfButton>(34);
                builder.AddComponentParameter(35, "CssClass", "e-flat e-danger");
                builder.AddComponentParameter(36, "IconCss", "e-icons e-trash");
                builder.AddComponentParameter(37, "Title", "Tirar da ficha");
                builder.AddComponentParameter(38, "OnClick",
                    EventCallback.Factory.Create<MouseEventArgs>(this, () => { Rows.Remove(row); }));
                builder.CloseComponent();

                builder.CloseElement();
            }

            builder.OpenComponent<SfButton>(39);
            builder.AddComponentParameter(40, "CssClass", "e-flat e-small");
            builder.AddComponentParameter(41, "IconCss", "e-icons e-plus");
            builder.AddComponentParameter(42, "OnClick",
                EventCallback.Factory.Create<MouseEventArgs>(this, () => { Rows.Add(new RecipeRow()); }));
            builder.AddAttribute(43, "ChildContent",
                (RenderFragment)(content => content.AddContent(44, "Adicionar insumo")));
            builder.CloseComponent();
        }
        builder.CloseElement();
    }

    /// <summary>
    /// Rebuilt on every read, i.e. once per row on each render.
    /// </summary>
    private List<ItemOption> Options =>
        Items.Select(i => new ItemOption(i.Id, StockDisplay.Label(i))).ToList();

    private string UnitOf(RecipeRow row) =>
        Items.FirstOrDefault(i => i.Id == row.StockItemId) is { } item
            ? StockDisplay.Unit(item.Unit)
            : "";

    /// <summary>
    /// A null sequence gives an empty list.
    /// </summary>
    public static List<RecipeRow> From(IEnumerable<RecipeLineResponse> lines) =>
        (lines ?? Array.Empty<RecipeLineResponse>())
        .Select(l => new RecipeRow { StockItemId = l.StockItemId, Quantity = l.Quantity })
        .ToList();

    public static string? Problem(List<RecipeRow> rows)
    {
        // Rows with no item and a quantity of zero or less count as blank and are skipped, so a
        // freshly added row (null, 0) never blocks saving. Rows (A,2), (null,0), (A,1) pass the
        // first two checks and fail on the duplicate A.
        var validas = rows.Where(r => r.StockItemId.HasValue || r.Quantity > 0).ToList();
        if (validas.Any(r => !r.StockItemId.HasValue))
            return "Escolha o insumo de cada linha da ficha técnica.";
        // A row with an item but a quantity of zero or less, such as (A,0) or (A,-1), fails here.
        if (validas.Any(r => r.Quantity <= 0))
            return "Informe a quantidade de cada insumo da ficha técnica.";
        if (validas.GroupBy(r => r.StockItemId).Any(g => g.Count() > 1))
            return "Um insumo aparece duas vezes na ficha técnica.";
        return null;
    }

    /// <summary>
    /// Rows with only an item or only a quantity are dropped without notice here, so Problem is
    /// what rejects them.
    /// </summary>
    public static List<RecipeLineRequest> ToRequest(List<RecipeRow> rows) =>
        rows.Where(r => r.StockItemId.HasValue && r.Quantity > 0)
            .Select(r => new RecipeLineRequest(r.StockItemId!.Value, r.Quantity))
            .ToList();

    public sealed class RecipeRow
    {
        public Guid? StockItemId { get; set; }
        public decimal Quantity { get; set; }
    }

    /// <summary>
    /// Id is nullable to match the dropdown's Guid? value type.
    /// </summary>
    public sealed record ItemOption(Guid? Id, string Label);
}
