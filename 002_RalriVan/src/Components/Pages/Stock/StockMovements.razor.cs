/*
 * Shows a filterable, paged list of stock movements behind a role check, drawing its page markup
 * by hand with a render tree builder. On startup the page checks access, loads the stock items for
 * the item filter and may pre-select an item from the query string. The four filter fields only
 * update local state. The Buscar button turns them into a new Query via BuildQuery and refreshes
 * the grid through its captured reference. The grid loads rows through a custom data adaptor and
 * formats each column with its own template.
 */
using System.Linq.Expressions;
using RalriVan.Services.Auth.Interfaces;
using RalriVan.Services.Stock.Interfaces;
using RalriVan.Shared.Enums;
using RalriVan.Shared.Models.Stock;
using RalriVan.Shared.Rules;
using RalriVan.Utilities;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Syncfusion.Blazor;
using Syncfusion.Blazor.Buttons;
using Syncfusion.Blazor.Calendars;
using Syncfusion.Blazor.Data;
using Syncfusion.Blazor.DropDowns;
using Syncfusion.Blazor.Grids;
using Syncfusion.Blazor.Spinner;

namespace RalriVan.Components.Pages.Stock;

[Route("/stock/movements")]
public class StockMovements : ComponentBase
{
    /// <summary>
    /// Added as a valueless attribute to every element this component emits, so that style rules
    /// scoped to this component match them; an element rendered without it gets none of those
    /// styles.
    /// </summary>
    private const string CssScope = "b-meo9nab4zr";

    [Inject]
    private NavigationManager Navigation { get; set; } = default!;

    [Inject]
    private IAuthService AuthService { get; set; } = default!;

    [Inject]
    private IStockService StockService { get; set; } = default!;

    /// <summary>
    /// Built once per component instance, with one option for each value of the enum; the label
    /// comes from StockDisplay.Type, the same helper the Tipo column uses, so the filter and the
    /// grid show identical wording.
    /// </summary>
    private readonly List<TypeOption> typeOptions = Enum.GetValues<StockMovementType>()
        .Select(t => new TypeOption(StockDisplay.Type(t), t))
        .ToList();

    /// <summary>
    /// Set by the reference capture in RenderGrid, so it stays null until the grid has rendered;
    /// ApplySearch checks for that before calling Refresh.
    /// </summary>
    private SfGrid<StockMovementResponse>? _grid;
    /// <summary>
    /// Passed to the grid as its Query parameter. It is replaced only by BuildQuery, on startup
    /// with an item from the URL or when a search is applied, never on each keystroke in a filter
    /// field.
    /// </summary>
    private Query _query = new();
    /// <summary>
    /// Choices offered in the pager; the default of 20 set in RenderGrid is the first of these.
    /// </summary>
    private readonly int[] _pageSizes = [20, 50, 100];
    /// <summary>
    /// Starts true and is cleared only at the end of a successful OnInitializedAsync, so an
    /// unauthorized visitor keeps seeing the spinner and never reaches the filters or grid.
    /// </summary>
    private bool isLoading = true;
    private bool _authorized;

    private List<StockItemResponse> items = [];

    /// <summary>
    /// Values bound to the four search fields. Editing them changes nothing in the grid until
    /// ApplySearch copies them into _query.
    /// </summary>
    private Guid? filterItem;
    private StockMovementType? filterType;
    private DateTime? filterFrom;
    private DateTime? filterTo;

    /// <summary>
    /// Item id read from the "item" query-string parameter; it is honoured only if it matches one
    /// of the loaded stock items.
    /// </summary>
    [SupplyParameterFromQuery(Name = "item")]
    public Guid? ItemFromQuery { get; set; }

    /// <summary>
    /// Sequence numbers are fixed literals so the renderer can match elements between renders; each
    /// number must stay unique within its builder, and the branches below use distinct ranges.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "cg-page");
        builder.AddAttribute(2, CssScope);

        builder.OpenElement(3, "div");
        builder.AddAttribute(4, "class", "page-header");
        builder.AddAttribute(5, CssScope);
        builder.OpenElement(6, "h1");
        builder.AddAttribute(7, CssScope);
        builder.AddContent(8, "Movimentações do estoque");
        builder.CloseElement();
        builder.CloseElement();

        // Three states: loading shows a spinner, authorized shows filters and grid, anything else
        // leaves only the header.
        if (isLoading)
        {
            builder.OpenElement(9, "div");
            builder.AddAttribute(10, "class", "grid-loading");
            builder.AddAttribute(11, CssScope);
            builder.OpenComponent<SfSpinner>(12);
            builder.AddComponentParameter(13, "Visible", true);
            builder.CloseComponent();
            builder.CloseElement();
        }
        else if (_authorized)
        {
            RenderSearchBar(builder);
            RenderGrid(builder);
        }

        builder.CloseElement();
    }

    /// <summary>
    /// Each field binds Value, ValueChanged and ValueExpression to one filter field, which gives
    /// two-way binding. The Limpar button appears only while at least one filter field holds a
    /// value, even if that value has not yet been applied.
    /// </summary>
    private void RenderSearchBar(RenderTreeBuilder builder)
    {
        builder.OpenElement(20, "div");
        builder.AddAttribute(21, "class", "cg-search-bar");
        builder.AddAttribute(22, CssScope);

        // Stock item
        builder.OpenElement(23, "div");
        builder.AddAttribute(24, "class", "cg-search-field");
        builder.AddAttribute(25, CssScope);
        builder.OpenElement(26, "label");
        builder.AddAttribute(27, CssScope);
        builder.AddContent(28, "Insumo");
        builder.CloseElement();
        // The value type is Guid?, so clearing the selection with the clear button sets filterItem
        // back to null, which BuildQuery then leaves out.
        builder.OpenComponent<SfDropDownList<Guid?, StockItemResponse>>(29);
        builder.AddComponentParameter(30, "DataSource", (IEnumerable<StockItemResponse>)items);
        builder.AddComponentParameter(31, "Placeholder", "Todos");
        builder.AddComponentParameter(32, "ShowClearButton", true);
        builder.AddComponentParameter(33, "AllowFiltering", true);
        builder.AddComponentParameter(34, "Value", filterItem);
        builder.AddComponentParameter(35, "ValueChanged", EventCallback.Factory.Create<Guid?>(this, value => filterItem = value));
        builder.AddComponentParameter(36, "ValueExpression", (Expression<Func<Guid?>>)(() => filterItem));
        // Maps each StockItemResponse to the dropdown, with Name as the visible text and Id as the
        // bound value.
        builder.AddAttribute(37, "ChildContent", (RenderFragment)(fields =>
        {
            fields.OpenComponent<DropDownListFieldSettings>(0);
            fields.AddComponentParameter(1, "Text", "Name");
            fields.AddComponentParameter(2, "Value", "Id");
            fields.CloseComponent();
        }));
        builder.CloseComponent();
        builder.CloseElement();

        // Movement type
        builder.OpenElement(40, "div");
        builder.AddAttribute(41, "class", "cg-search-field");
        builder.AddAttribute(42, CssScope);
        builder.OpenElement(43, "label");
        builder.AddAttribute(44, CssScope);
        builder.AddContent(45, "Tipo");
        builder.CloseElement();
        builder.OpenComponent<SfDropDownList<StockMovementType?, TypeOption>>(46);
        builder.AddComponentParameter(47, "DataSource", (IEnumerable<TypeOption>)typeOptions);
        builder.AddComponentParameter(48, "Placeholder", "Todos");
        builder.AddComponentParameter(49, "ShowClearButton", true);
        builder.AddComponentParameter(50, "Value", filterType);
        builder.AddComponentParameter(51, "ValueChanged", EventCallback.Factory.Create<StockMovementType?>(this, value => filterType = value));
        builder.AddComponentParameter(52, "ValueExpression", (Expression<Func<StockMovementType?>>)(() => filterType));
        builder.AddAttribute(53, "ChildContent", (RenderFragment)(fields =>
        {
            fields.OpenComponent<DropDownListFieldSettings>(0);
            fields.AddComponentParameter(1, "Text", "Text");
            fields.AddComponentParameter(2, "Value", "Value");
            fields.CloseComponent();
        }));
        builder.CloseComponent();
        builder.CloseElement();

        // From date
        builder.OpenElement(60, "div");
        builder.AddAttribute(61, "class", "cg-search-field");
        builder.AddAttribute(62, CssScope);
        builder.OpenElement(63, "label");
        builder.AddAttribute(64, CssScope);
        builder.AddContent(65, "De");
        builder.CloseElement();
        // Only the date part is used later. BuildQuery turns this into the start of that local
        // day.
        builder.OpenComponent<SfDatePicker<DateTime?>>(66);
        builder.AddComponentParameter(67, "Format", "dd/MM/yyyy");
        builder.AddComponentParameter(68, "Placeholder", "Início");
        builder.AddComponentParameter(69, "Value", filterFrom);
        builder.AddComponentParameter(70, "ValueChanged", EventCallback.Factory.Create<DateTime?>(this, value => filterFrom = value));
        builder.AddComponentParameter(71, "ValueExpression", (Expression<Func<DateTime?>>)(() => filterFrom));
        builder.CloseComponent();
        builder.CloseElement();

        // To date
        builder.OpenElement(80, "div");
        builder.AddAttribute(81, "class", "cg-search-field");
        builder.AddAttribute(82, CssScope);
        builder.OpenElement(83, "label");
        builder.AddAttribute(84, CssScope);
        builder.AddContent(85, "Até");
        builder.CloseElement();
        // Only the date part is used later. BuildQuery turns this into the last tick of that local
        // day, so the chosen day is included.
        builder.OpenComponent<SfDatePicker<DateTime?>>(86);
        builder.AddComponentParameter(87, "Format", "dd/MM/yyyy");
        builder.AddComponentParameter(88, "Placeholder", "Fim");
        builder.AddComponentParameter(89, "Value", filterTo);
        builder.AddComponentParameter(90, "ValueChanged", EventCallback.Factory.Create<DateTime?>(this, value => filterTo = value));
        builder.AddComponentParameter(91, "ValueExpression", (Expression<Func<DateTime?>>)(() => filterTo));
        builder.CloseComponent();
        builder.CloseElement();

        builder.OpenComponent<SfButton>(100);
        builder.AddComponentParameter(101, "CssClass", "e-primary");
        builder.AddComponentParameter(102, "IconCss", "e-icons e-search");
        builder.AddComponentParameter(103, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, ApplySearch));
        builder.AddAttribute(104, "ChildContent", (RenderFragment)(content => content.AddContent(0, "Buscar")));
        builder.CloseComponent();

        // Checks the live filter fields, not the applied query.
        if (filterItem.HasValue || filterType.HasValue || filterFrom.HasValue || filterTo.HasValue)
        {
            builder.OpenComponent<SfButton>(105);
            builder.AddComponentParameter(106, "CssClass", "e-flat");
            builder.AddComponentParameter(107, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, ClearSearch));
            builder.AddAttribute(108, "ChildContent", (RenderFragment)(content => content.AddContent(0, "Limpar")));
            builder.CloseComponent();
        }

        builder.CloseElement();
    }

    /// <summary>
    /// The grid fetches its data through the custom adaptor type rather than a local list. Sorting
    /// is disabled, while paging is on with a default page size of 20.
    /// </summary>
    private void RenderGrid(RenderTreeBuilder builder)
    {
        builder.OpenElement(120, "div");
        builder.AddAttribute(121, "class", "sm-grid");
        builder.AddAttribute(122, CssScope);
        builder.OpenComponent<SfGrid<StockMovementResponse>>(123);
        builder.AddComponentParameter(124, "AllowPaging", true);
        builder.AddComponentParameter(125, "AllowSorting", false);
        builder.AddComponentParameter(126, "Query", _query);
        builder.AddAttribute(127, "ChildContent", (RenderFragment)(grid =>
        {
            grid.OpenComponent<SfDataManager>(0);
            // Passed as a type, not an instance, so the data manager creates the adaptor itself;
            // this component supplies it with nothing but the Query.
            grid.AddComponentParameter(1, "AdaptorInstance", typeof(StockMovementDataAdaptor));
            grid.AddComponentParameter(2, "Adaptor", Adaptors.CustomAdaptor);
            grid.CloseComponent();

            grid.OpenComponent<GridPageSettings>(3);
            grid.AddComponentParameter(4, "PageSize", 20);
            grid.AddComponentParameter(5, "PageSizes", (object)_pageSizes);
            grid.CloseComponent();

            grid.OpenComponent<GridColumns>(6);
            grid.AddAttribute(7, "ChildContent", (RenderFragment)RenderColumns);
            grid.CloseComponent();
        }));
        // Captures the rendered grid so ApplySearch can ask it to reload after the query changes.
        builder.AddComponentReferenceCapture(128, reference => _grid = (SfGrid<StockMovementResponse>)reference);
        builder.CloseComponent();
        builder.CloseElement();
    }

    /// <summary>
    /// Every template receives its row as object and casts it to StockMovementResponse, which
    /// relies on the grid's item type matching.
    /// </summary>
    private void RenderColumns(RenderTreeBuilder columns)
    {
        columns.OpenComponent<GridColumn>(0);
        columns.AddComponentParameter(1, "HeaderText", "Data");
        columns.AddComponentParameter(2, "Width", "120");
        columns.AddAttribute(3, "Template", (RenderFragment<object>)(context => cell =>
        {
            var movement = (StockMovementResponse)context;
            cell.OpenElement(0, "span");
            cell.AddAttribute(1, "class", "sm-muted");
            cell.AddAttribute(2, CssScope);
            // Converted to the local time zone of the running process and shown as day/month
            // hours:minutes, without the year.
            cell.AddContent(3, movement.CreatedAt.ToLocalTime().ToString("dd/MM HH:mm"));
            cell.CloseElement();
        }));
        columns.CloseComponent();

        columns.OpenComponent<GridColumn>(10);
        columns.AddComponentParameter(11, "HeaderText", "Insumo");
        columns.AddComponentParameter(12, "Width", "200");
        columns.AddAttribute(13, "Template", (RenderFragment<object>)(context => cell =>
        {
            var movement = (StockMovementResponse)context;
            cell.OpenElement(0, "strong");
            cell.AddAttribute(1, CssScope);
            cell.AddContent(2, movement.StockItemName);
            cell.CloseElement();
        }));
        columns.CloseComponent();

        columns.OpenComponent<GridColumn>(20);
        columns.AddComponentParameter(21, "HeaderText", "Tipo");
        columns.AddComponentParameter(22, "Width", "180");
        columns.AddAttribute(23, "Template", (RenderFragment<object>)(context => cell =>
        {
            var movement = (StockMovementResponse)context;
            cell.OpenElement(0, "span");
            cell.AddAttribute(1, CssScope);
            cell.AddContent(2, StockDisplay.Type(movement.Type));
            cell.CloseElement();
            // The order suffix is added only when the movement has an order number.
            if (movement.OrderNumber is { } orderNumber)
            {
                cell.OpenElement(3, "span");
                cell.AddAttribute(4, "class", "sm-muted");
                cell.AddAttribute(5, CssScope);
                cell.AddContent(6, " · pedido #");
                cell.AddContent(7, orderNumber);
                cell.CloseElement();
            }
        }));
        columns.CloseComponent();

        columns.OpenComponent<GridColumn>(30);
        columns.AddComponentParameter(31, "HeaderText", "Quantidade");
        columns.AddComponentParameter(32, "Width", "130");
        columns.AddComponentParameter(33, "TextAlign", TextAlign.Center);
        columns.AddAttribute(34, "Template", (RenderFragment<object>)(context => cell =>
        {
            var movement = (StockMovementResponse)context;
            cell.OpenElement(0, "span");
            // The sign picks the style class: zero and positive quantities get "in", negatives get
            // "out"; StockDisplay.Signed formats the number with its unit.
            cell.AddAttribute(1, "class", "sm-qty " + (movement.Quantity >= 0 ? "in" : "out"));
            cell.AddAttribute(2, CssScope);
            cell.AddContent(3, StockDisplay.Signed(movement.Quantity, movement.Unit));
            cell.CloseElement();
        }));
        columns.CloseComponent();

        columns.OpenComponent<GridColumn>(40);
        columns.AddComponentParameter(41, "HeaderText", "Por");
        columns.AddComponentParameter(42, "Width", "130");
        columns.AddAttribute(43, "Template", (RenderFragment<object>)(context => cell =>
        {
            var movement = (StockMovementResponse)context;
            cell.OpenElement(0, "span");
            cell.AddAttribute(1, "class", "sm-muted");
            cell.AddAttribute(2, CssScope);
            // Movements with no user name are shown as made by "Sistema".
            cell.AddContent(3, movement.UserName ?? "Sistema");
            cell.CloseElement();
        }));
        columns.CloseComponent();

        columns.OpenComponent<GridColumn>(50);
        columns.AddComponentParameter(51, "HeaderText", "Observação");
        columns.AddComponentParameter(52, "Width", "260");
        columns.AddAttribute(53, "Template", (RenderFragment<object>)(context => cell =>
        {
            var movement = (StockMovementResponse)context;
            cell.OpenElement(0, "span");
            cell.AddAttribute(1, "class", "sm-muted");
            // The note also goes into the title attribute, so the full text shows on hover if the
            // cell cuts it off.
            cell.AddAttribute(2, "title", movement.Note);
            cell.AddAttribute(3, CssScope);
            cell.AddContent(4, movement.Note);
            cell.CloseElement();
            // When a unit cost exists it follows the note as currency per unit. The " · "
            // separator is added only when the note has visible text, so a cost with no note shows
            // alone.
            if (movement.UnitCost is { } unitCost)
            {
                cell.OpenElement(5, "span");
                cell.AddAttribute(6, "class", "sm-muted");
                cell.AddAttribute(7, CssScope);
                cell.AddContent(8, string.IsNullOrWhiteSpace(movement.Note) ? "" : " · ");
                // "C2" formats with the current culture's currency symbol and two decimals.
                cell.AddContent(9, unitCost.ToString("C2"));
                cell.AddContent(10, " / ");
                cell.AddContent(11, StockDisplay.Unit(movement.Unit));
                cell.CloseElement();
            }
        }));
        columns.CloseComponent();
    }

    /// <summary>
    /// Order matters: the access check comes first, the items must be loaded before the
    /// query-string item can be validated against them, and isLoading is cleared last so the
    /// filters and grid are never shown without their data.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        _authorized = await RoleAccess.EnsureAsync(AuthService, Navigation);
        if (!_authorized)
        {
            return;
        }

        // A null result becomes an empty list, so the item dropdown still renders, just with no
        // entries.
        items = await StockService.GetItemsAsync() ?? [];

        // Pre-apply the item filter passed in the query string.
        if (ItemFromQuery is { } id && items.Any(i => i.Id == id))
        {
            filterItem = id;
            _query = BuildQuery();
        }

        isLoading = false;
    }

    /// <summary>
    /// Only filters that hold a value become parameters, so an empty filter set yields an empty
    /// Query and the grid lists every movement. The type filter is sent by its enum name.
    /// </summary>
    private Query BuildQuery()
    {
        var query = new Query();
        if (filterItem is { } item)
        {
            query = query.AddParams("stockItemId", item);
        }

        if (filterType is { } type)
        {
            query = query.AddParams("type", type.ToString());
        }

        if (filterFrom is { } from)
        {
            // Start of the chosen day at local midnight, with the UTC offset that applies at that
            // moment.
            query = query.AddParams("from", new DateTimeOffset(from.Date, TimeZoneInfo.Local.GetUtcOffset(from.Date)));
        }

        if (filterTo is { } to)
        {
            // End of the chosen day: adding one day and subtracting one tick gives
            // 23:59:59.9999999 local time, so choosing the same day in both pickers covers exactly
            // that whole day. The offset is taken at the start of the day.
            query = query.AddParams("to", new DateTimeOffset(to.Date.AddDays(1).AddTicks(-1), TimeZoneInfo.Local.GetUtcOffset(to.Date)));
        }

        return query;
    }

    /// <summary>
    /// The new query is stored before the refresh so the grid's next data request carries the
    /// updated parameters. A null _grid only means the grid has not rendered yet, and the stored
    /// query is used once it does.
    /// </summary>
    private async Task ApplySearch()
    {
        _query = BuildQuery();
        if (_grid is not null)
        {
            await _grid.Refresh();
        }
    }

    /// <summary>
    /// Resets all four filters and then applies the empty query, which sends the grid back to the
    /// full, unfiltered list.
    /// </summary>
    private async Task ClearSearch()
    {
        filterItem = null;
        filterType = null;
        filterFrom = null;
        filterTo = null;
        await ApplySearch();
    }

    /// <summary>
    /// Dropdown row for the type filter. Value is nullable to match the dropdown's nullable value
    /// type.
    /// </summary>
    public record TypeOption(string Text, StockMovementType? Value);
}
