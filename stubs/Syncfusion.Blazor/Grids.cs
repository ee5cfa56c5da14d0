// Stand-in for Syncfusion Blazor, written for RalriVan (not the vendor's code): SfGrid as an
// HTML table with a pager. Rows come from DataSource (paged in memory) or, with an SfDataManager
// child, from the custom DataAdaptor's ReadAsync (Skip/Take/Params per page).
using System.Collections;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.DependencyInjection;
using Syncfusion.Blazor.Data;

#nullable disable
namespace Syncfusion.Blazor.Grids;

public enum TextAlign { Left, Right, Center, Justify }

public class SfGrid<TValue> : ComponentBase, IParent
{
    [Inject] private IServiceProvider Services { get; set; }

    [Parameter] public bool AllowPaging { get; set; }
    /// <summary>
    /// AllowSorting is accepted but does nothing in this stub, and the headers are plain cells; in
    /// the Syncfusion grid it lets the user sort by clicking a column header.
    /// </summary>
    [Parameter] public bool AllowSorting { get; set; }
    [Parameter] public Query Query { get; set; }
    [Parameter] public IEnumerable<TValue> DataSource { get; set; }
    [Parameter] public RenderFragment ChildContent { get; set; }

    private readonly List<GridColumn> _columns = new();
    private SfDataManager _manager;
    private DataAdaptor _adaptor;
    private int _page = 1, _size = 12, _settingsSize;
    private int[] _sizes;
    private IList _rows = new List<object>();
    private int _count, _loadSeq;
    private Task _loading = Task.CompletedTask;
    private Query _loadedQuery;
    private bool _started, _childRender;

    private bool Remote => _manager?.AdaptorInstance is not null;
    private int PageCount => Math.Max(1, (_count + _size - 1) / _size);

    void IParent.Register(object child)
    {
        switch (child)
        {
            case GridColumn c when !_columns.Contains(c): _columns.Add(c); break;
            case GridPageSettings p when p.PageSize != _settingsSize:
                _settingsSize = p.PageSize;
                _size = p.PageSize > 0 ? p.PageSize : _size;
                _page = 1;
                break;
            case SfDataManager m: _manager = m; break;
        }
        if (child is GridPageSettings s) _sizes = (s.PageSizes as IEnumerable<int>)?.ToArray();
        // One re-render per parent render, so columns show their newest templates without a loop.
        if (!_childRender) { _childRender = true; StateHasChanged(); }
    }

    void IParent.Unregister(object child)
    {
        if (child is GridColumn c && _columns.Remove(c)) StateHasChanged();
    }

    protected override async Task OnParametersSetAsync()
    {
        _childRender = false;
        // A new Query instance (the app replaces it on every search) reloads from page 1.
        if (_started && Remote && !ReferenceEquals(Query, _loadedQuery))
        {
            _page = 1;
            await StartLoad();
        }
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // The children (data manager, page settings, columns) have registered by now.
        if (firstRender)
        {
            _started = true;
            await StartLoad();
        }
    }

    /// <summary>
    /// Reloads the current page. Yields first, so that a Query the caller has just replaced
    /// reaches this grid through the parent's render before the request is made.
    /// </summary>
    public async Task Refresh()
    {
        var seq = _loadSeq;
        await Task.Yield();
        if (seq != _loadSeq) await _loading; // the new Query already started a load
        else await StartLoad();
    }

    private Task StartLoad() => _loading = LoadAsync(++_loadSeq);

    private async Task LoadAsync(int seq)
    {
        _loadedQuery = Query;
        if (!Remote)
        {
            StateHasChanged();
            return;
        }
        _adaptor ??= (DataAdaptor)ActivatorUtilities.GetServiceOrCreateInstance(Services, _manager.AdaptorInstance);
        IList rows;
        int count;
        try
        {
            // Only the Query's Params reach the request here. The Syncfusion grid also turns the
            // query's filters, search and sort order into the request's Where, Search and Sorted
            // lists.
            var request = new DataManagerRequest
            {
                Skip = (_page - 1) * _size,
                Take = _size,
                RequiresCounts = true,
                Params = new Dictionary<string, object>(Query?.Params ?? new Dictionary<string, object>()),
            };
            var result = await _adaptor.ReadAsync(request);
            (rows, count) = result switch
            {
                DataResult d => (Sf.List(d.Result), d.Count),
                IEnumerable e => (Sf.List(e), Sf.List(e).Count),
                _ => (new List<object>(), 0),
            };
        }
        catch (Exception ex)
        {
            // A failed read is only written to standard error and shown as an empty grid. The
            // Syncfusion grid reports such a failure through its OnActionFailure event.
            Console.Error.WriteLine($"SfGrid: ReadAsync failed: {ex}");
            (rows, count) = (new List<object>(), 0);
        }
        if (seq != _loadSeq) return; // a newer load replaced this one
        _rows = rows;
        _count = count;
        // A refresh after deleting the last row of the last page goes back to the new last page.
        if (rows.Count == 0 && _page > PageCount)
        {
            _page = PageCount;
            await LoadAsync(seq);
            return;
        }
        StateHasChanged();
    }

    private async Task GoTo(int page, int size)
    {
        _page = page;
        _size = size;
        if (Remote) await StartLoad();
    }

    protected override void BuildRenderTree(RenderTreeBuilder b)
    {
        IList rows = _rows;
        if (!Remote)
        {
            var all = Sf.List(DataSource);
            _count = all.Count;
            _page = Math.Min(_page, PageCount);
            rows = AllowPaging ? all.Cast<object>().Skip((_page - 1) * _size).Take(_size).ToList() : all;
        }

        b.OpenElement(0, "div");
        b.AddAttribute(1, "class", "e-control e-grid");
        Sf.Cascade<IParent>(b, 2, this, ChildContent);

        b.OpenElement(10, "table");
        b.AddAttribute(11, "class", "e-table");
        b.OpenElement(12, "thead");
        b.OpenElement(13, "tr");
        foreach (var col in _columns)
        {
            b.OpenElement(14, "th");
            b.AddAttribute(15, "class", "e-headercell");
            b.AddAttribute(16, "style", col.Style(true));
            b.AddContent(17, col.HeaderText);
            b.CloseElement();
        }
        b.CloseElement();
        b.CloseElement();

        b.OpenElement(20, "tbody");
        foreach (var row in rows)
        {
            b.OpenElement(21, "tr");
            b.AddAttribute(22, "class", "e-row");
            foreach (var col in _columns)
            {
                b.OpenElement(23, "td");
                b.AddAttribute(24, "class", "e-rowcell");
                b.AddAttribute(25, "style", col.Style(false));
                if (col.Template is not null) b.AddContent(26, col.Template(row));
                else b.AddContent(27, Sf.Text(Sf.Prop(row, col.Field)));
                b.CloseElement();
            }
            b.CloseElement();
        }
        if (rows.Count == 0)
        {
            b.OpenElement(30, "tr");
            b.OpenElement(31, "td");
            b.AddAttribute(32, "class", "e-emptyrow");
            b.AddAttribute(33, "colspan", Math.Max(1, _columns.Count));
            // The empty-grid message is fixed Portuguese text here, whereas Syncfusion shows its
            // localizable "No records to display".
            b.AddContent(34, "Nenhum registro para exibir");
            b.CloseElement();
            b.CloseElement();
        }
        b.CloseElement();
        b.CloseElement();

        if (AllowPaging) BuildPager(b);
        b.CloseElement();
    }

    private void BuildPager(RenderTreeBuilder b)
    {
        var pages = PageCount;
        b.OpenElement(40, "div");
        b.AddAttribute(41, "class", "e-gridpager e-pager");

        PagerButton(b, 42, "«", "Primeira página", 1, _page > 1);
        PagerButton(b, 43, "‹", "Página anterior", _page - 1, _page > 1);
        // At most five page numbers are shown, centred on the current page where possible: page 7
        // of 20 gives first = max(1, min(5, 16)) = 5, so pages 5 to 9. Syncfusion's pager shows
        // eight by default, set through GridPageSettings.PageCount, which this stub does not have.
        var first = Math.Max(1, Math.Min(_page - 2, pages - 4));
        for (var n = first; n <= Math.Min(pages, first + 4); n++)
            PagerButton(b, 44, n.ToString(), $"Página {n}", n, n != _page, n == _page);
        PagerButton(b, 45, "›", "Próxima página", _page + 1, _page < pages);
        PagerButton(b, 46, "»", "Última página", pages, _page < pages);

        if (_sizes is { Length: > 0 })
        {
            b.OpenElement(50, "select");
            b.AddAttribute(51, "class", "e-pagerdropdown");
            b.AddAttribute(52, "aria-label", "Itens por página");
            b.AddAttribute(53, "value", _size.ToString());
            b.AddAttribute(54, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this,
                e => GoTo(1, int.TryParse(e.Value?.ToString(), out var s) && s > 0 ? s : _size)));
            foreach (var size in _sizes)
            {
                b.OpenElement(55, "option");
                b.AddAttribute(56, "value", size.ToString());
                b.AddContent(58, size);
                b.CloseElement();
            }
            b.CloseElement();
            b.AddMarkupContent(59, "<span class=\"e-pagerconstant\">itens por página</span>");
        }

        b.OpenElement(60, "span");
        b.AddAttribute(61, "class", "e-pagecountmsg");
        b.AddContent(62, $"{_page} de {pages} páginas ({_count} itens)");
        b.CloseElement();
        b.CloseElement();
    }

    private void PagerButton(RenderTreeBuilder b, int seq, string text, string title, int page, bool enabled, bool current = false)
    {
#pragma warning disable ASP0006 // a region at the caller's sequence number
        b.OpenRegion(seq);
#pragma warning restore ASP0006
        b.OpenElement(0, "button");
        b.AddAttribute(1, "type", "button");
        b.AddAttribute(2, "class", current ? "e-link e-numericitem e-currentitem e-active" : "e-link e-numericitem");
        b.AddAttribute(3, "title", title);
        b.AddAttribute(4, "disabled", !enabled);
        if (enabled) b.AddAttribute(5, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => GoTo(page, _size)));
        b.AddContent(6, text);
        b.CloseElement();
        b.CloseRegion();
    }
}

public class GridColumns : ComponentBase
{
    [Parameter] public RenderFragment ChildContent { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder b) => b.AddContent(0, ChildContent);
}

/// <summary>Registers itself with the grid; the grid renders its header and cells.</summary>
public class GridColumn : ComponentBase, IDisposable
{
    [Parameter] public string HeaderText { get; set; }
    [Parameter] public string Width { get; set; }
    [Parameter] public string Field { get; set; }
    [Parameter] public TextAlign TextAlign { get; set; }
    [Parameter] public bool AllowSorting { get; set; }
    /// <summary>Called with the row object itself.</summary>
    [Parameter] public RenderFragment<object> Template { get; set; }
    [CascadingParameter] internal IParent Parent { get; set; }

    protected override void OnParametersSet() => Parent?.Register(this);

    public void Dispose() => Parent?.Unregister(this);

    internal string Style(bool header) =>
        (header && Width is not null ? $"width:{Sf.Size(Width)};" : "") + $"text-align:{TextAlign.ToString().ToLowerInvariant()}";
}

public class GridPageSettings : ComponentBase
{
    [Parameter] public int PageSize { get; set; }
    /// <summary>The sizes offered by the pager (an int[]).</summary>
    [Parameter] public object PageSizes { get; set; }
    [CascadingParameter] internal IParent Parent { get; set; }

    protected override void OnParametersSet() => Parent?.Register(this);
}
