using System.Linq.Expressions;
using RalriVan.Components.Shared;
using RalriVan.Models;
using RalriVan.Services.Category.Interfaces;
using RalriVan.Services.Food99.Interfaces;
using RalriVan.Services.IFood.Interfaces;
using RalriVan.Services.Menu;
using RalriVan.Services.Notification.Interfaces;
using RalriVan.Services.Product.Interfaces;
using RalriVan.Services.SideDish.Interfaces;
using RalriVan.Services.Stock.Interfaces;
using RalriVan.Shared.Enums;
using RalriVan.Shared.Models.Category;
using RalriVan.Shared.Models.Food99;
using RalriVan.Shared.Models.IFood;
using RalriVan.Shared.Models.Product;
using RalriVan.Shared.Models.SideDish;
using RalriVan.Shared.Models.Stock;
using RalriVan.Shared.Rules;
using RalriVan.Utilities;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Syncfusion.Blazor.Buttons;
using Syncfusion.Blazor.Inputs;
using Syncfusion.Blazor.Popups;

namespace RalriVan.Components.Pages.MenuPanel;

public partial class MenuPanelProducts : ComponentBase
{
    /// <summary>
    /// Products requested per page by ReloadProductsAsync; the loop keeps fetching until
    /// TotalPages, so this bounds the size of one request, not how many products the panel holds.
    /// </summary>
    private const int PageSize = 100;

    /// <summary>
    /// Copied into the local search field by OnParametersSet only when it differs from the last
    /// applied value, so a parent re-render with the same value does not wipe what the user typed.
    /// </summary>
    [Parameter] public string? Search { get; set; }

    /// <summary>
    /// Services set by the framework's injection before any lifecycle method runs; the null!
    /// initializers only silence nullable warnings until then.
    /// </summary>
    [Inject] private IProductService ProductService { get; set; } = null!;
    [Inject] private ICategoryService CategoryService { get; set; } = null!;
    [Inject] private ISideDishService SideDishService { get; set; } = null!;
    [Inject] private IStockService StockService { get; set; } = null!;
    [Inject] private IIFoodApiService IFoodService { get; set; } = null!;
    [Inject] private IFood99ApiService Food99Service { get; set; } = null!;
    [Inject] private IToastService Toast { get; set; } = null!;
    [Inject] private IMenuLinkService MenuLink { get; set; } = null!;

    /// <summary>True while the first categories and products are still on their way.</summary>
    private bool isLoading = true;

    /// <summary>
    /// Replaced with a new list after each category write rather than mutated; an empty list
    /// renders the "no category" block with its own create button.
    /// </summary>
    private List<CategoryResponse> categories = [];
    /// <summary>
    /// The full catalogue across all pages, split per category at render time by ProductsOf;
    /// single-field writes swap one entry by Id.
    /// </summary>
    private List<ProductResponse> products = [];
    /// <summary>
    /// Handed to the product editor and reloaded before each editor opens, so the editor gets a
    /// fresh list.
    /// </summary>
    private List<SideDishResponse> sideDishes = [];
    /// <summary>
    /// Holds only active stock items; ResaleItemOf matches them to products by ProductId to decide
    /// whether a row shows a stock number or the "Controlar" button.
    /// </summary>
    private List<StockItemResponse> stockItems = [];
    /// <summary>
    /// Raised by every write and cleared in its finally block; switches, buttons and number fields
    /// read it to stay disabled while a request is in flight, and SaveCategory returns early while
    /// it is set.
    /// </summary>
    private bool busy;
    /// <summary>
    /// Guard read by OpenEditorAsync so a second click while side dishes are loading returns at
    /// once instead of opening a second editor.
    /// </summary>
    private bool openingEditor;
    /// <summary>
    /// The text that actually filters products; ProductsOf trims it on each comparison, and null or
    /// whitespace means no filter.
    /// </summary>
    private string? search;
    /// <summary>
    /// Null shows every category; a value keeps only that category and also becomes the preselected
    /// category of the floating "Novo produto" action.
    /// </summary>
    private Guid? categoryFilter;
    /// <summary>
    /// Captured at render, so it is null before the first render; the open helpers call it through
    /// ?. and do nothing in that case.
    /// </summary>
    private ProductEditor? editor;

    // Categories.
    private bool showCategoryDialog;
    /// <summary>
    /// Null means the dialog creates a category; a value means it updates that category and the
    /// footer adds the delete button.
    /// </summary>
    private CategoryResponse? editingCategory;
    /// <summary>
    /// Bound to the dialog's text box; SaveCategory rejects it when blank and trims it before
    /// sending.
    /// </summary>
    private string categoryName = string.Empty;
    /// <summary>
    /// Field errors from a failed save, keyed by field name; FieldError reads the "Name" entry, and
    /// both open methods clear it.
    /// </summary>
    private Dictionary<string, string>? categoryErrors;
    /// <summary>
    /// Ids of collapsed blocks; it holds only Ids, so it survives reloads, and Ids of deleted
    /// categories do no harm because AllCollapsed checks only current categories.
    /// </summary>
    private readonly HashSet<Guid> collapsed = [];

    // Category price adjustment.
    private bool showPriceDialog;
    /// <summary>
    /// Category the price dialog acts on; null before the first open, which SelectPriceTarget and
    /// AdjustPricesAsync check before using it.
    /// </summary>
    private CategoryResponse? priceCategory;
    /// <summary>
    /// Direction, kind and amount of a category adjustment; OpenPriceDialog resets all three to
    /// increase, percent and zero on each open.
    /// </summary>
    private bool priceIncrease = true;
    private PriceAdjustmentKind priceKind = PriceAdjustmentKind.Percent;
    /// <summary>
    /// Entered as a positive amount; AdjustPricesAsync rejects zero or less and applies the sign
    /// from priceIncrease.
    /// </summary>
    private decimal priceValue;

    /// <summary>
    /// Options for the direction selector; the bool keys feed PanelFilters&lt;bool&gt; and come
    /// back through OnSelect as priceIncrease.
    /// </summary>
    private readonly static IReadOnlyList<(bool Increase, string Label)> PriceDirections =
    [
        (true,  "Aumentar"),
        (false, "Diminuir")
    ];

    /// <summary>
    /// Options for the kind selector; the chosen kind also switches the numeric box between N2 and
    /// c2 formatting.
    /// </summary>
    private readonly static IReadOnlyList<(PriceAdjustmentKind Kind, string Label)> PriceKinds =
    [
        (PriceAdjustmentKind.Percent, "%"),
        (PriceAdjustmentKind.Amount, "R$")
    ];

    /// <summary>
    /// Channel the price dialog points at; Delivery stands for the app's own prices, and TableOf
    /// returns null for it, which puts the dialog in adjustment mode.
    /// </summary>
    private SaleChannel priceTarget = SaleChannel.Delivery;

    /// <summary>
    /// The margin of the chosen marketplace for the category — null on the app's own prices,
    /// which the adjustment changes instead.
    /// </summary>
    private AppMarginTarget? categoryMargin;
    /// <summary>
    /// Margin typed in the dialog's margin fields, seeded by SelectPriceTarget from StartMargin and
    /// sent by the "Salvar" button.
    /// </summary>
    private decimal appMargin;
    /// <summary>
    /// Captured at render and used with ! in OpenAppMargin and SaveProductMarginAsync, which run
    /// only from clicks after the first render.
    /// </summary>
    private AppMarginDialog? appMarginDialog;

    // Price table of a marketplace channel — null for the app itself or when the channel is off.
    private IMarketplacePriceTable? TableOf(SaleChannel channel) => channel switch
    {
        SaleChannel.IFood  => iFoodPrices,
        SaleChannel.Food99 => food99Prices,
        _                  => null
    };

    // Channels of the price dialog: the app's own prices, then each connected marketplace.
    private IReadOnlyList<(SaleChannel Id, string Label)> PriceTargets
    {
        get
        {
            // Delivery is added first, so the list is never empty; the dialog shows the channel
            // selector only when it has more than one entry, which means at least one marketplace
            // is connected.
            var targets = new List<(SaleChannel Id, string Label)> { (SaleChannel.Delivery, "Cardápio") };
            if (showIFood) targets.Add((SaleChannel.IFood, SaleChannelRules.Name(SaleChannel.IFood)));
            if (showFood99) targets.Add((SaleChannel.Food99, SaleChannelRules.Name(SaleChannel.Food99)));
            return targets;
        }
    }

    /// <summary>
    /// Set by LoadIntegrationsAsync; false keeps that channel's sync dots, price table and editor
    /// flag out of the panel.
    /// </summary>
    private bool showIFood;
    private bool showFood99;
    /// <summary>
    /// Null while the channel is off or its pricing could not be read; rebuilt from each successful
    /// margin save so AppPrices shows the new effective prices.
    /// </summary>
    private IFoodPriceTable? iFoodPrices;
    private Food99PriceTable? food99Prices;
    /// <summary>
    /// Last Search parameter copied into search; OnParametersSet compares against it rather than
    /// against search, which the user edits.
    /// </summary>
    private string? appliedSearch;

    /// <summary>
    /// Writes the panel in a fixed order: toolbar; then skeleton, empty state or category blocks;
    /// then the floating menu, the product editor and the three dialogs. The editor and dialogs are
    /// emitted on every render so their references exist before the first click. Sequence numbers
    /// are literals per call site so the diff can match frames, and helpers that receive a sequence
    /// wrap their own numbers in a region.
    /// </summary>
    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
    {
        RenderToolbar(__builder);

        if (isLoading)
        {
            // Shown until OnInitializedAsync finishes all four loads, even if categories arrive
            // first.
            __builder.OpenComponent<PanelSkeleton>(20);
            __builder.CloseComponent();
        }
        else if (categories.Count == 0)
        {
            __builder.OpenElement(21, "div");
            __builder.AddAttribute(22, "class", "pn-empty");
            __builder.AddMarkupContent(23, "<p>Nenhuma categoria cadastrada.</p>");
            RenderButton(__builder, 24, "e-primary pn-action", "e-icons e-plus", null,
                EventCallback.Factory.Create<MouseEventArgs>(this, OpenNewCategory), "Nova categoria");
            __builder.CloseElement();
        }
        else
        {
            // VisibleCategories filters by the selected category and, during a search, drops
            // categories with no match before sorting them into menu order.
            foreach (var category in VisibleCategories)
            {
                // Computed once per category and shared by the count, the actions and the rows, so
                // the three always agree on the same filtered list.
                var items = ProductsOf(category);

                __builder.OpenComponent<PanelBlock>(30);
                __builder.AddComponentParameter(31, "Title", category.Name ?? string.Empty);
                __builder.AddComponentParameter(32, "Count", items.Count);
                __builder.AddComponentParameter(33, "Off", !category.Active);
                __builder.AddComponentParameter(34, "Collapsed", collapsed.Contains(category.Id));
                // The lambda captures this iteration's category, since a foreach variable is fresh
                // per iteration, so each block toggles its own Id.
                __builder.AddComponentParameter(35, "CollapsedChanged",
                    EventCallback.Factory.Create<bool>(this, value => SetCollapsed(category.Id, value)));
                __builder.AddComponentParameter(36, "Tags", (RenderFragment)(content => RenderCategoryTags(content, category)));
                __builder.AddComponentParameter(37, "Actions", (RenderFragment)(content => RenderCategoryActions(content, category, items)));
                __builder.AddComponentParameter(38, "ChildContent", (RenderFragment)(content => RenderProducts(content, items)));
                // Keyed by category Id so Blazor keeps each block's component instance when
                // filtering or reordering changes the list.
                __builder.SetKey(category.Id);
                __builder.CloseComponent();
            }
        }

        // The floating menu offers "Novo produto" only when a category exists, using the current
        // filter as its preselected category; "Nova categoria" is always offered.
        __builder.OpenComponent<FabMenu>(40);
        __builder.AddComponentParameter(41, "ChildContent", (RenderFragment)(content =>
        {
            if (categories.Count > 0)
            {
                content.OpenComponent<FabMenuItem>(0);
                content.AddComponentParameter(1, "Label", "Novo produto");
                content.AddComponentParameter(2, "OnClick",
                    EventCallback.Factory.Create(this, () => OpenNewProductAsync(categoryFilter)));
                content.CloseComponent();
            }

            content.OpenComponent<FabMenuItem>(3);
            content.AddComponentParameter(4, "Label", "Nova categoria");
            content.AddComponentParameter(5, "OnClick", EventCallback.Factory.Create(this, OpenNewCategory));
            content.CloseComponent();
        }));
        __builder.CloseComponent();

        // OnSaved reloads all products, which also reloads stock items, because an editor save can
        // change price, category and stock control at once.
        __builder.OpenComponent<ProductEditor>(50);
        __builder.AddComponentParameter(51, "Categories", categories);
        __builder.AddComponentParameter(52, "IFoodConnected", showIFood);
        __builder.AddComponentParameter(53, "Food99Connected", showFood99);
        __builder.AddComponentParameter(54, "SideDishes", sideDishes);
        __builder.AddComponentParameter(55, "StockItems", stockItems);
        __builder.AddComponentParameter(56, "OnSaved", EventCallback.Factory.Create(this, ReloadProductsAsync));
        // Fills the editor field used by OpenNewProductAsync and OpenEditProductAsync.
        __builder.AddComponentReferenceCapture(57, value => editor = (ProductEditor)value);
        __builder.CloseComponent();

        // Each dialog gets one sequence here and numbers its own frames inside a region, so they
        // do not collide with the numbers above.
        RenderCategoryDialog(__builder, 60);
        RenderPriceDialog(__builder, 70);

        // OnSave routes to SaveProductMarginAsync, which closes this dialog only after a
        // successful save.
        __builder.OpenComponent<AppMarginDialog>(80);
        __builder.AddComponentParameter(81, "Busy", busy);
        __builder.AddComponentParameter(82, "OnSave",
            EventCallback.Factory.Create<AppMarginChange>(this, SaveProductMarginAsync));
        __builder.AddComponentReferenceCapture(83, value => appMarginDialog = (AppMarginDialog)value);
        __builder.CloseComponent();
    }

    /// <summary>
    /// Builds the search box and action row, plus the category filter bar when there is more than
    /// one category.
    /// </summary>
    private void RenderToolbar(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "pn-toolbar");

        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "pn-toolbar-row");

        builder.OpenElement(4, "label");
        builder.AddAttribute(5, "class", "pn-search");
        builder.AddMarkupContent(6, "<span class=\"e-icons e-search\"></span>");
        builder.OpenElement(7, "input");
        builder.AddAttribute(8, "type", "search");
        builder.AddAttribute(9, "placeholder", "Buscar produto");
        builder.AddAttribute(10, "value", search);
        // Uses oninput rather than onchange, so the list re-filters on every keystroke; the
        // EventCallback triggers the re-render.
        builder.AddAttribute(11, "oninput",
            EventCallback.Factory.Create<ChangeEventArgs>(this, e => search = e.Value?.ToString()));
        builder.CloseElement();
        builder.CloseElement();

        // With a single category there is nothing to collapse in bulk or to choose between, so the
        // bulk toggle and the filter bar are skipped.
        if (categories.Count > 1)
        {
            RenderButton(builder, 12, "e-flat pn-action", null, null,
                EventCallback.Factory.Create<MouseEventArgs>(this, ToggleAll),
                AllCollapsed ? "Expandir tudo" : "Recolher tudo");
        }

        RenderButton(builder, 13, "e-primary pn-action pn-hide-mobile", "e-icons e-plus", null,
            EventCallback.Factory.Create<MouseEventArgs>(this, OpenNewCategory), "Nova categoria");

        builder.CloseElement();

        if (categories.Count > 1)
        {
            builder.OpenComponent<PanelFilters<Guid>>(14);
            builder.AddComponentParameter(15, "Items", CategoryFilters);
            builder.AddComponentParameter(16, "Selected", categoryFilter);
            // A null id clears the filter, since VisibleCategories treats null as "all
            // categories".
            builder.AddComponentParameter(17, "OnSelect",
                EventCallback.Factory.Create<Guid?>(this, id => categoryFilter = id));
            builder.CloseComponent();
        }

        builder.CloseElement();
    }

    /// <summary>
    /// Wraps an SfButton in a region so the caller spends one sequence number while the inner
    /// numbers stay fixed. IconCss and Disabled are added only when given, so a null leaves the
    /// component's own default instead of passing null.
    /// </summary>
    private static void RenderButton(RenderTreeBuilder builder, int sequence, string cssClass, string? iconCss,
        bool? disabled, EventCallback<MouseEventArgs> onClick, string text)
    {
        builder.OpenRegion(sequence);
        builder.OpenComponent<SfButton>(0);
        builder.AddComponentParameter(1, "CssClass", cssClass);
        if (iconCss is not null) builder.AddComponentParameter(2, "IconCss", iconCss);
        if (disabled is { } value) builder.AddComponentParameter(3, "Disabled", value);
        builder.AddComponentParameter(4, "OnClick", onClick);
        // The label is rendered as plain text content of the button.
        builder.AddComponentParameter(5, "ChildContent", (RenderFragment)(content => content.AddContent(0, text)));
        builder.CloseComponent();
        builder.CloseRegion();
    }

    /// <summary>
    /// A dot appears only when the channel is connected and the category is marked synced with it;
    /// a disconnected channel hides the dot whatever the flag says.
    /// </summary>
    private void RenderCategoryTags(RenderTreeBuilder builder, CategoryResponse category)
    {
        if (showIFood && category.IFoodSynced)
        {
            builder.OpenComponent<SyncDot>(0);
            builder.AddComponentParameter(1, "Channel", SaleChannel.IFood);
            builder.CloseComponent();
        }

        if (showFood99 && category.Food99Synced)
        {
            builder.OpenComponent<SyncDot>(2);
            builder.AddComponentParameter(3, "Channel", SaleChannel.Food99);
            builder.CloseComponent();
        }
    }

    /// <summary>
    /// items is the search-filtered list, so the price-adjustment button is hidden for a category
    /// with no products. The product button opens the editor preselected on this category.
    /// </summary>
    private void RenderCategoryActions(RenderTreeBuilder builder, CategoryResponse category, List<ProductResponse> items)
    {
        // The category switch is disabled while busy, so a second toggle cannot start before the
        // first write returns.
        builder.OpenComponent<PanelSwitch>(0);
        builder.AddComponentParameter(1, "On", category.Active);
        builder.AddComponentParameter(2, "OnText", "Ativa");
        builder.AddComponentParameter(3, "OffText", "Pausada");
        builder.AddComponentParameter(4, "Disabled", busy);
        builder.AddComponentParameter(5, "OnChange",
            EventCallback.Factory.Create<bool>(this, active => SetCategoryActive(category, active)));
        builder.CloseComponent();

        if (items.Count > 0)
        {
            builder.OpenElement(6, "button");
            builder.AddAttribute(7, "type", "button");
            builder.AddAttribute(8, "class", "pn-icon-btn");
            builder.AddAttribute(9, "title", "Ajustar preços");
            builder.AddAttribute(10, "onclick",
                EventCallback.Factory.Create<MouseEventArgs>(this, () => OpenPriceDialog(category)));
            builder.AddContent(11, "%");
            builder.CloseElement();
        }

        builder.OpenElement(12, "button");
        builder.AddAttribute(13, "type", "button");
        builder.AddAttribute(14, "class", "pn-icon-btn");
        builder.AddAttribute(15, "title", "Editar categoria");
        builder.AddAttribute(16, "onclick",
            EventCallback.Factory.Create<MouseEventArgs>(this, () => OpenEditCategory(category)));
        builder.AddMarkupContent(17, "<span class=\"e-icons e-edit\"></span>");
        builder.CloseElement();

        RenderButton(builder, 18, "e-outline pn-action pn-hide-mobile", "e-icons e-plus", null,
            EventCallback.Factory.Create<MouseEventArgs>(this, () => OpenNewProductAsync(category.Id)), "Produto");
    }

    /// <summary>
    /// Emits one row per product, keyed by Id, with the thumbnail, the name with its tags, the sale
    /// channels, the price and stock fields, then the quick actions.
    /// </summary>
    private void RenderProducts(RenderTreeBuilder builder, List<ProductResponse> items)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "pn-list");

        foreach (var product in items)
        {
            // Looked up once per row; a match makes the stock field an editable number, no match
            // shows the "Controlar" button instead.
            var resale = ResaleItemOf(product);

            builder.OpenElement(2, "div");
            // An active product concatenates null, which leaves an empty suffix; an inactive one
            // adds "pn-off".
            builder.AddAttribute(3, "class", "pn-item mp-product " + (product.Active ? null : "pn-off"));
            builder.SetKey(product.Id);

            builder.OpenComponent<PanelThumb>(4);
            builder.AddComponentParameter(5, "Url", product.ImageUrl);
            builder.AddComponentParameter(6, "Name", product.Name);
            builder.CloseComponent();

            // Name and tags.
            builder.OpenElement(7, "div");
            builder.AddAttribute(8, "class", "pn-main");
            builder.OpenElement(9, "div");
            builder.AddAttribute(10, "class", "pn-name");
            builder.OpenElement(11, "span");
            builder.AddContent(12, product.Name);
            builder.CloseElement();

            // The day pause is checked first, so a paused product shows "Esgotado hoje" and never
            // also "Esgotado".
            if (IsPaused(product))
            {
                builder.AddMarkupContent(13, "<span class=\"pn-tag pn-tag-warn\">Esgotado hoje</span>");
            }
            else if (product.SoldOut)
            {
                builder.AddMarkupContent(14, "<span class=\"pn-tag pn-tag-warn\">Esgotado</span>");
            }

            if (product.Pizza is not null)
            {
                builder.AddMarkupContent(15, "<span class=\"pn-tag\">Pizza</span>");
            }

            // Counts only side dishes without a PizzaPart; a null list counts as 0 and no tag is
            // shown.
            var groups = product.SideDishes?.Count(s => s.PizzaPart is null) ?? 0;
            if (groups > 0)
            {
                builder.OpenElement(16, "span");
                builder.AddAttribute(17, "class", "pn-tag");
                builder.AddContent(18, ComplementsText(groups));
                builder.CloseElement();
            }

            if (showIFood && product.IFoodSynced)
            {
                builder.OpenComponent<SyncDot>(19);
                builder.AddComponentParameter(20, "Channel", SaleChannel.IFood);
                builder.CloseComponent();
            }

            if (showFood99 && product.Food99Synced)
            {
                builder.OpenComponent<SyncDot>(21);
                builder.AddComponentParameter(22, "Channel", SaleChannel.Food99);
                builder.CloseComponent();
            }

            builder.CloseElement();
            builder.CloseElement();

            // Sale channels.
            builder.OpenElement(23, "div");
            builder.AddAttribute(24, "class", "mp-channels");
            builder.OpenComponent<ChannelTags>(25);
            builder.AddComponentParameter(26, "Value", product.SaleChannels);
            // The channel list comes from SaleChannelDisplay.Available given the product and both
            // connection flags, so disconnected marketplaces drop out.
            builder.AddComponentParameter(27, "Channels", SaleChannelDisplay.Available(product, showIFood, showFood99));
            builder.CloseComponent();
            builder.CloseElement();

            // Price and stock.
            builder.OpenElement(28, "div");
            builder.AddAttribute(29, "class", "pn-fields");

            builder.OpenElement(30, "div");
            builder.AddAttribute(31, "class", "pn-field mp-price");
            builder.AddMarkupContent(32, "<span class=\"pn-field-label\">Preço</span>");
            // Pizza prices are disabled and labelled "A partir de"; OnCommit receives SetPrice's
            // bool so an invalid value stays open for correction.
            builder.OpenComponent<PanelNumber>(33);
            builder.AddComponentParameter(34, "Value", product.Price);
            builder.AddComponentParameter(35, "Prefix", "R$");
            builder.AddComponentParameter(36, "Label", product.Pizza is null ? "Preço" : "A partir de");
            builder.AddComponentParameter(37, "Disabled", busy || product.Pizza is not null);
            builder.AddComponentParameter(38, "OnCommit",
                EventCallback.Factory.Create<decimal>(this, price => SetPrice(product, price)));
            builder.CloseComponent();
            builder.OpenElement(39, "div");
            builder.AddAttribute(40, "class", "mp-app-prices");
            // Receives both price tables, either of which may be null; OnEdit opens the margin
            // dialog for this product on the chosen channel.
            builder.OpenComponent<AppPrices>(41);
            builder.AddComponentParameter(42, "Product", product);
            builder.AddComponentParameter(43, "IFood", iFoodPrices);
            builder.AddComponentParameter(44, "Food99", food99Prices);
            builder.AddComponentParameter(45, "Disabled", busy);
            builder.AddComponentParameter(46, "OnEdit",
                EventCallback.Factory.Create<SaleChannel>(this, channel => OpenAppMargin(product, channel)));
            builder.CloseComponent();
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(47, "div");
            builder.AddAttribute(48, "class", "pn-field mp-stock");
            builder.AddMarkupContent(49, "<span class=\"pn-field-label\">Estoque</span>");
            // Quantities of unit-counted items show 0 decimals and any other unit shows 3; each
            // commit sends an absolute value through SetStock.
            if (resale is not null)
            {
                builder.OpenComponent<PanelNumber>(50);
                builder.AddComponentParameter(51, "Value", resale.Quantity);
                builder.AddComponentParameter(52, "Decimals", resale.Unit == StockUnit.Unit ? 0 : 3);
                builder.AddComponentParameter(53, "Suffix", StockDisplay.Unit(resale.Unit));
                builder.AddComponentParameter(54, "Label", "Estoque");
                builder.AddComponentParameter(55, "Disabled", busy);
                builder.AddComponentParameter(56, "OnCommit",
                    EventCallback.Factory.Create<decimal>(this, quantity => SetStock(resale, quantity)));
                builder.CloseComponent();
            }
            else
            {
                // Without a resale item the row offers "Controlar", which tries to switch the
                // product to control by unit.
                builder.OpenElement(57, "button");
                builder.AddAttribute(58, "type", "button");
                builder.AddAttribute(59, "class", "pn-link");
                builder.AddAttribute(60, "disabled", busy);
                builder.AddAttribute(61, "onclick",
                    EventCallback.Factory.Create<MouseEventArgs>(this, () => TrackStockAsync(product)));
                builder.AddContent(62, "Controlar");
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();

            // Quick actions.
            builder.OpenElement(63, "div");
            builder.AddAttribute(64, "class", "pn-end");

            // The pause button exists only for active products; its click lambda re-evaluates
            // IsPaused at click time and sends the opposite state.
            if (product.Active)
            {
                builder.OpenElement(65, "button");
                builder.AddAttribute(66, "type", "button");
                builder.AddAttribute(67, "class", "pn-link mp-pause");
                builder.AddAttribute(68, "disabled", busy);
                builder.AddAttribute(69, "onclick",
                    EventCallback.Factory.Create<MouseEventArgs>(this, () => SetPausedAsync(product, !IsPaused(product))));
                builder.AddContent(70, IsPaused(product) ? "Voltar a vender" : "Esgotou hoje");
                builder.CloseElement();
            }

            builder.OpenElement(71, "button");
            builder.AddAttribute(72, "type", "button");
            // The star button's class, title and aria-pressed all follow Featured, and a click
            // sends the negated flag.
            builder.AddAttribute(73, "class", "pn-icon-btn mp-star " + (product.Featured ? "on" : null));
            builder.AddAttribute(74, "title", product.Featured ? "Tirar dos destaques" : "Destacar no cardápio");
            builder.AddAttribute(75, "aria-pressed", product.Featured ? "true" : "false");
            builder.AddAttribute(76, "disabled", busy);
            builder.AddAttribute(77, "onclick",
                EventCallback.Factory.Create<MouseEventArgs>(this, () => SetFeaturedAsync(product, !product.Featured)));
            builder.AddMarkupContent(78, "<svg viewBox=\"0 0 24 24\" aria-hidden=\"true\"><path d=\"M12 17.27 18.18 21l-1.64-7.03L22 9.24l-7.19-.61L12 2 9.19 8.63 2 9.24l5.46 4.73L5.82 21z\"></path></svg>");
            builder.CloseElement();

            builder.OpenElement(79, "button");
            builder.AddAttribute(80, "type", "button");
            // Same pattern as the star for the cart suggestion flag.
            builder.AddAttribute(81, "class", "pn-icon-btn mp-suggest " + (product.CartSuggestion ? "on" : null));
            builder.AddAttribute(82, "title", product.CartSuggestion ? "Tirar das sugestões ao finalizar" : "Sugerir ao finalizar");
            builder.AddAttribute(83, "aria-pressed", product.CartSuggestion ? "true" : "false");
            builder.AddAttribute(84, "disabled", busy);
            builder.AddAttribute(85, "onclick",
                EventCallback.Factory.Create<MouseEventArgs>(this, () => SetCartSuggestionAsync(product, !product.CartSuggestion)));
            builder.AddMarkupContent(86, "<svg viewBox=\"0 0 24 24\" aria-hidden=\"true\"><path d=\"M3 4h2l2.2 10.2a1 1 0 0 0 1 .8h8.6a1 1 0 0 0 1-.8L19.5 8H6\"></path><circle cx=\"9\" cy=\"19.5\" r=\"1.4\"></circle><circle cx=\"16.5\" cy=\"19.5\" r=\"1.4\"></circle><path d=\"M12.5 9.5v3.6M10.7 11.3h3.6\"></path></svg>");
            builder.CloseElement();

            // The product switch sends the new active state through SetProductActive, which
            // rewrites the whole product record.
            builder.OpenComponent<PanelSwitch>(87);
            builder.AddComponentParameter(88, "On", product.Active);
            builder.AddComponentParameter(89, "Disabled", busy);
            builder.AddComponentParameter(90, "OnChange",
                EventCallback.Factory.Create<bool>(this, active => SetProductActive(product, active)));
            builder.CloseComponent();

            builder.OpenElement(91, "button");
            builder.AddAttribute(92, "type", "button");
            builder.AddAttribute(93, "class", "pn-icon-btn");
            builder.AddAttribute(94, "title", "Editar");
            builder.AddAttribute(95, "onclick",
                EventCallback.Factory.Create<MouseEventArgs>(this, () => OpenEditProductAsync(product)));
            builder.AddMarkupContent(96, "<span class=\"e-icons e-edit\"></span>");
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();
        }

        builder.CloseElement();
    }

    /// <summary>
    /// A modal bound two ways through Visible and VisibleChanged, so closing it with the X icon
    /// also clears showCategoryDialog; editingCategory chooses the header and whether delete
    /// appears.
    /// </summary>
    private void RenderCategoryDialog(RenderTreeBuilder builder, int sequence)
    {
        builder.OpenRegion(sequence);
        builder.OpenComponent<SfDialog>(0);
        builder.AddComponentParameter(1, "Width", "380px");
        builder.AddComponentParameter(2, "IsModal", true);
        builder.AddComponentParameter(3, "ShowCloseIcon", true);
        builder.AddComponentParameter(4, "Header", editingCategory is null ? "Nova categoria" : "Editar categoria");
        builder.AddComponentParameter(5, "Visible", showCategoryDialog);
        builder.AddComponentParameter(6, "VisibleChanged",
            EventCallback.Factory.Create<bool>(this, value => showCategoryDialog = value));
        builder.AddComponentParameter(7, "ChildContent", (RenderFragment)(dialog =>
        {
            dialog.OpenComponent<DialogTemplates>(0);
            dialog.AddComponentParameter(1, "Content", (RenderFragment)(content =>
            {
                content.OpenElement(0, "div");
                content.AddAttribute(1, "class", "cg-form");
                content.OpenElement(2, "div");
                content.AddAttribute(3, "class", "cg-field");
                content.AddMarkupContent(4, "<label>Nome</label>");
                content.OpenComponent<SfTextBox>(5);
                content.AddComponentParameter(6, "Value", categoryName);
                content.AddComponentParameter(7, "ValueChanged",
                    EventCallback.Factory.Create<string>(this, value => categoryName = value));
                // ValueExpression accompanies Value and ValueChanged as a bind-Value expansion
                // would, pointing the input at categoryName.
                content.AddComponentParameter(8, "ValueExpression", (Expression<Func<string>>)(() => categoryName));
                content.CloseComponent();
                // Shows the "Name" entry of categoryErrors when the last save returned field
                // errors.
                content.OpenComponent<FieldError>(9);
                content.AddComponentParameter(10, "For", "Name");
                content.AddComponentParameter(11, "Errors", categoryErrors);
                content.CloseComponent();
                content.CloseElement();
                content.CloseElement();
            }));
            dialog.AddComponentParameter(2, "FooterTemplate", (RenderFragment)(footer =>
            {
                if (editingCategory is not null)
                {
                    // Delete exists only when editing and is disabled while busy; DeleteCategory
                    // asks for confirmation before any request.
                    RenderButton(footer, 0, "e-flat e-danger cg-delete", null, busy,
                        EventCallback.Factory.Create<MouseEventArgs>(this, DeleteCategory), "Excluir");
                }

                // Cancel only hides the dialog; the fields are reset by the next open, not here.
                RenderButton(footer, 1, "e-flat", null, null,
                    EventCallback.Factory.Create<MouseEventArgs>(this, () => showCategoryDialog = false), "Cancelar");
                RenderButton(footer, 2, "e-primary", null, busy,
                    EventCallback.Factory.Create<MouseEventArgs>(this, SaveCategory), "Salvar");
            }));
            dialog.CloseComponent();
        }));
        builder.CloseComponent();
        builder.CloseRegion();
    }

    /// <summary>
    /// Has two modes chosen by categoryMargin. Null adjusts the category's app prices with
    /// direction, kind and amount under "Aplicar". A value edits the marketplace margin under
    /// "Salvar", with "Usar margem geral" when the category has its own margin.
    /// </summary>
    private void RenderPriceDialog(RenderTreeBuilder builder, int sequence)
    {
        builder.OpenRegion(sequence);
        builder.OpenComponent<SfDialog>(0);
        builder.AddComponentParameter(1, "Width", "min(380px, 94vw)");
        builder.AddComponentParameter(2, "IsModal", true);
        builder.AddComponentParameter(3, "ShowCloseIcon", true);
        // With no category chosen yet, the null name concatenates as empty and the header shows
        // only the prefix.
        builder.AddComponentParameter(4, "Header", "Ajustar preços · " + priceCategory?.Name);
        builder.AddComponentParameter(5, "Visible", showPriceDialog);
        builder.AddComponentParameter(6, "VisibleChanged",
            EventCallback.Factory.Create<bool>(this, value => showPriceDialog = value));
        builder.AddComponentParameter(7, "ChildContent", (RenderFragment)(dialog =>
        {
            dialog.OpenComponent<DialogTemplates>(0);
            dialog.AddComponentParameter(1, "Content", (RenderFragment)(content =>
            {
                content.OpenElement(0, "div");
                content.AddAttribute(1, "class", "cg-form");

                // PriceTargets is rebuilt on each access; the selector appears only when at least
                // one marketplace is connected.
                if (PriceTargets.Count > 1)
                {
                    content.OpenComponent<PanelFilters<SaleChannel>>(2);
                    content.AddComponentParameter(3, "Items", PriceTargets);
                    content.AddComponentParameter(4, "Selected", (SaleChannel?)priceTarget);
                    // AllLabel is passed as null here and in the two selectors below; their
                    // OnSelect handlers map a null value back to the defaults Delivery, true and
                    // Percent.
                    content.AddComponentParameter(5, "AllLabel", (string?)null);
                    content.AddComponentParameter(6, "OnSelect",
                        EventCallback.Factory.Create<SaleChannel?>(this, SelectPriceTarget));
                    content.CloseComponent();
                }

                if (categoryMargin is { } target)
                {
                    content.OpenComponent<AppMarginFields>(7);
                    // Passes the inherited-margin note and the own-margin count note; either may
                    // be null, and OwnMarginNote returns null when no product has its own margin.
                    content.AddComponentParameter(8, "Notes", (IReadOnlyList<string?>)new[] { target.InheritedNote, OwnMarginNote(target) });
                    content.AddComponentParameter(9, "Margin", appMargin);
                    content.AddComponentParameter(10, "MarginChanged",
                        EventCallback.Factory.Create<decimal>(this, value => appMargin = value));
                    content.CloseComponent();
                }
                else
                {
                    content.OpenComponent<PanelFilters<bool>>(11);
                    content.AddComponentParameter(12, "Items", PriceDirections);
                    content.AddComponentParameter(13, "Selected", (bool?)priceIncrease);
                    content.AddComponentParameter(14, "AllLabel", (string?)null);
                    content.AddComponentParameter(15, "OnSelect",
                        EventCallback.Factory.Create<bool?>(this, value => priceIncrease = value ?? true));
                    content.CloseComponent();

                    content.OpenElement(16, "div");
                    content.AddAttribute(17, "class", "ed-row");
                    content.OpenComponent<PanelFilters<PriceAdjustmentKind>>(18);
                    content.AddComponentParameter(19, "Items", PriceKinds);
                    content.AddComponentParameter(20, "Selected", (PriceAdjustmentKind?)priceKind);
                    content.AddComponentParameter(21, "AllLabel", (string?)null);
                    content.AddComponentParameter(22, "OnSelect",
                        EventCallback.Factory.Create<PriceAdjustmentKind?>(this, value => priceKind = value ?? PriceAdjustmentKind.Percent));
                    content.CloseComponent();
                    content.OpenComponent<SfNumericTextBox<decimal>>(23);
                    // Min 0 keeps the amount non-negative because the direction, not the number,
                    // carries the sign.
                    content.AddComponentParameter(24, "Min", 0m);
                    // N2 shows the percentage as a plain number with two decimals; c2 formats the
                    // amount as currency in the current culture.
                    content.AddComponentParameter(25, "Format", priceKind == PriceAdjustmentKind.Percent ? "N2" : "c2");
                    content.AddComponentParameter(26, "Value", priceValue);
                    content.AddComponentParameter(27, "ValueChanged",
                        EventCallback.Factory.Create<decimal>(this, value => priceValue = value));
                    content.AddComponentParameter(28, "ValueExpression", (Expression<Func<decimal>>)(() => priceValue));
                    content.CloseComponent();
                    content.CloseElement();
                }

                content.CloseElement();
            }));
            dialog.AddComponentParameter(2, "FooterTemplate", (RenderFragment)(footer =>
            {
                footer.OpenElement(0, "div");
                footer.AddAttribute(1, "class", "mp-dialog-actions");

                // Shown only when the category has its own margin; saving null makes
                // SaveMarginAsync report a return to the inherited margin.
                if (categoryMargin?.OwnMargin is not null)
                {
                    RenderButton(footer, 2, "e-flat", null, busy,
                        EventCallback.Factory.Create<MouseEventArgs>(this, () => SaveCategoryMarginAsync(null)), "Usar margem geral");
                }

                RenderButton(footer, 3, "e-flat", null, null,
                    EventCallback.Factory.Create<MouseEventArgs>(this, () => showPriceDialog = false), "Cancelar");

                // The primary button follows the mode: "Aplicar" changes app prices, "Salvar"
                // stores the typed margin.
                if (categoryMargin is null)
                {
                    RenderButton(footer, 4, "e-primary", null, busy,
                        EventCallback.Factory.Create<MouseEventArgs>(this, AdjustPricesAsync), "Aplicar");
                }
                else
                {
                    RenderButton(footer, 5, "e-primary", null, busy,
                        EventCallback.Factory.Create<MouseEventArgs>(this, () => SaveCategoryMarginAsync(appMargin)), "Salvar");
                }

                footer.CloseElement();
            }));
            dialog.CloseComponent();
        }));
        builder.CloseComponent();
        builder.CloseRegion();
    }

    /// <summary>Categories in menu order, as pairs for the category filter.</summary>
    private IReadOnlyList<(Guid Id, string Name)> CategoryFilters =>
        CategoryOrderRules.Sort(categories).Select(c => (c.Id, c.Name ?? string.Empty)).ToList();

    /// <summary>
    /// The categories shown below — a filter selects one, and a search keeps only those with matching
    /// products, so an empty group never stands in for a category that simply has no match.
    /// </summary>
    private IEnumerable<CategoryResponse> VisibleCategories =>
        CategoryOrderRules.Sort(categories
            .Where(c => categoryFilter is null || c.Id == categoryFilter)
            .Where(c => string.IsNullOrWhiteSpace(search) || ProductsOf(c).Count > 0));

    /// <summary>
    /// On the first call both values are null, so it returns and search stays null. Later, only a
    /// changed Search replaces the local search, e.g. a parent moving from "pizza" to "suco".
    /// </summary>
    protected override void OnParametersSet()
    {
        if (Search == appliedSearch) return;

        appliedSearch = Search;
        search = Search;
    }

    /// <summary>
    /// The four loads write different fields, so they can run concurrently; isLoading drops after
    /// the last one completes.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        await Task.WhenAll(LoadCategoriesAsync(), ReloadProductsAsync(), LoadSideDishesAsync(), LoadIntegrationsAsync());
        isLoading = false;
    }

    /// <summary>
    /// Which marketplaces are connected and where their price tables stand. The connection decides
    /// whether the channel shows at all; the prices power the effective price shown per product.
    /// </summary>
    private async Task LoadIntegrationsAsync()
    {
        // Both connection requests start before either is awaited, so they run concurrently.
        var iFoodTask = IFoodService.GetConnectionAsync();
        var food99Task = Food99Service.GetConnectionAsync();

        var iFood = await iFoodTask;
        // iFood counts as connected only with status Connected; a null response leaves it off.
        showIFood = iFood?.Status == IFoodConnectionStatus.Connected;

        var food99 = await food99Task;
        // 99Food counts as on only when its response says Enabled; null leaves it off.
        showFood99 = food99?.Enabled ?? false;

        // The price loaders run after the flags are set because each returns early when its
        // channel is off.
        await Task.WhenAll(LoadIFoodPricesAsync(), LoadFood99PricesAsync());
    }

    private async Task LoadIFoodPricesAsync()
    {
        if (!showIFood) return;

        var pricing = await IFoodService.GetPricingAsync();
        // A null pricing response leaves the iFood table null, which AppPrices and TableOf treat
        // as no table.
        if (pricing is not null) iFoodPrices = new IFoodPriceTable(pricing);
    }

    private async Task LoadFood99PricesAsync()
    {
        if (!showFood99) return;

        var result = await Food99Service.GetPricingAsync();
        // The table is built only when the call succeeded and carried data; anything else leaves
        // the previous value, null on first load.
        if (result is { Success: true, Data: { } pricing }) food99Prices = new Food99PriceTable(pricing);
    }

    private async Task LoadCategoriesAsync()
    {
        var items = await CategoryService.GetAllAsync();
        // A null response becomes an empty list, which renders the empty state.
        categories = items ?? [];
    }

    private async Task LoadSideDishesAsync()
    {
        var items = await SideDishService.GetAllAsync();
        sideDishes = items ?? [];
    }

    /// <summary>
    /// The active stock items, referenced to flag which menu items control what they sell — a read
    /// from the panel, not a write into the catalogue.
    /// </summary>
    private async Task LoadStockItemsAsync()
    {
        var items = await StockService.GetItemsAsync();
        // Inactive items are dropped, so a product whose only resale item is inactive shows the
        // "Controlar" button.
        stockItems = (items ?? []).Where(i => i.Active).ToList();
    }

    /// <summary>
    /// A null categoryId comes from the floating menu when no filter is set and is passed to
    /// OpenNew as is.
    /// </summary>
    private Task OpenNewProductAsync(Guid? categoryId)
    {
        return OpenEditorAsync(() =>
        {
            editor?.OpenNew(categoryId);
            return Task.CompletedTask;
        });
    }

    private Task OpenEditProductAsync(ProductResponse product)
    {
        // With no captured editor the open step is a completed task, so nothing opens.
        return OpenEditorAsync(() => editor?.OpenEditAsync(product) ?? Task.CompletedTask);
    }

    /// <summary>
    /// Flags the editor busy while it fetches the side dishes, so a second click does not open two
    /// dialogs stacked on top of each other.
    /// </summary>
    private async Task OpenEditorAsync(Func<Task> open)
    {
        // A call made while another open is awaiting returns at once; the finally block clears the
        // flag even if loading or opening throws.
        if (openingEditor) return;

        openingEditor = true;
        try
        {
            // Side dishes are reloaded before every open so the editor gets the current list.
            await LoadSideDishesAsync();
            await open();
        }
        finally
        {
            openingEditor = false;
        }
    }

    /// <summary>
    /// Fetches pages from 1 until a page comes back null or empty or the last page is reached, e.g.
    /// 250 products with PageSize 100 report 3 pages and stop after page 3. The list is assigned
    /// once at the end, so renders never see a partial catalogue.
    /// </summary>
    private async Task ReloadProductsAsync()
    {
        var all = new List<ProductResponse>();
        var page = 1;

        while (true)
        {
            var result = await ProductService.SearchAsync(new ProductFilterRequest(page, PageSize));
            var items = result?.Items;
            if (items is null || items.Count == 0) break;

            all.AddRange(items);

            // result is non-null here because a null result already broke out on the items check.
            if (page >= result!.TotalPages) break;
            page++;
        }

        products = all;

        // Kept in step with the product's stock control, which it edits from inside the catalogue.
        await LoadStockItemsAsync();
    }

    /// <summary>The products filed under a category, filtered by the search — ordered by name.</summary>
    private List<ProductResponse> ProductsOf(CategoryResponse category)
    {
        // Products with no category match no block and never appear. The search is trimmed and
        // compared ignoring case, e.g. " piz " matches "Pizza Calabresa"; the default string
        // ordering puts null names first.
        return products
            .Where(p => p.Category?.Id == category.Id)
            .Where(p => string.IsNullOrWhiteSpace(search)
                        || (p.Name ?? "").Contains(search!.Trim(), StringComparison.OrdinalIgnoreCase))
            .OrderBy(p => p.Name)
            .ToList();
    }

    /// <summary>The stock item a product sells when it controls stock by unit — null without a resale item.</summary>
    private StockItemResponse? ResaleItemOf(ProductResponse product) =>
        stockItems.FirstOrDefault(i => i.ProductId == product.Id);

    /// <summary>
    /// 1 gives the singular label; any other count the plural, e.g. 3 gives "3 grupos de
    /// complementos".
    /// </summary>
    private static string ComplementsText(int groups) =>
        groups == 1 ? "1 grupo de complementos" : $"{groups} grupos de complementos";

    /// <summary>
    /// Rebuilds a full update request from the row as it stands, so single-field edits use a with
    /// expression. A missing category becomes Guid.Empty, side dishes become their Ids, and
    /// ImageFile is null.
    /// </summary>
    private static UpdateProductRequest UpdateOf(ProductResponse product) => new(
        Name: product.Name ?? string.Empty,
        Description: product.Description ?? string.Empty,
        Price: product.Price,
        Active: product.Active,
        ImageFile: null,
        CategoryId: product.Category?.Id ?? Guid.Empty,
        SideDish: product.SideDishes?.Select(s => s.Id).ToList(),
        SendToKitchen: product.SendToKitchen,
        SaleChannels: product.SaleChannels);

    /// <summary>
    /// Changes the price and reports whether it was saved — the inline editor keeps an invalid
    /// value open so it can be corrected in place.
    /// </summary>
    private Task<bool> SetPrice(ProductResponse product, decimal price)
    {
        // An unchanged value reports success without sending a request or showing a toast.
        if (price == product.Price) return Task.FromResult(true);

        // Zero or negative prices are rejected locally with a warning and false, before any
        // request.
        if (price <= 0)
        {
            Toast.Warning("O preço deve ser maior que zero.");
            return Task.FromResult(false);
        }

        // Only the price differs from the current row; UpdateProductAsync returns whether it was
        // saved.
        return UpdateProductAsync(product, UpdateOf(product) with { Price = price }, "Preço atualizado.");
    }

    /// <summary>
    /// Sends the whole product with the new active flag; the toast text follows the direction.
    /// </summary>
    private async Task SetProductActive(ProductResponse product, bool active)
    {
        await UpdateProductAsync(product, UpdateOf(product) with { Active = active },
            active ? "Produto ativado." : "Produto pausado.");
    }

    /// <summary>Whether the product is out only until tomorrow — still sellable from the next day.</summary>
    private static bool IsPaused(ProductResponse product) =>
        ProductPause.IsPaused(product.PausedUntil, DateTimeOffset.UtcNow);

    /// <summary>
    /// Sends the pause state and, on success, copies only the returned PausedUntil into the row,
    /// keeping its other fields. IsPaused compares that value with the current time on the next
    /// render.
    /// </summary>
    private async Task SetPausedAsync(ProductResponse product, bool paused)
    {
        busy = true;
        try
        {
            var result = await ProductService.PauseAsync(product.Id, paused);
            if (result is not { Success: true, Data: not null })
            {
                Toast.Error(result?.ErrorMessage ?? "Não foi possível alterar o esgotado do produto.");
                return;
            }

            // A new list with a new record for the product, so the swap never mutates the existing
            // instances.
            products = products
                .Select(p => p.Id == product.Id ? p with { PausedUntil = result.Data.PausedUntil } : p)
                .ToList();

            // Runs only after a successful save; failures return before reaching it.
            MenuLink.NotifyUpdated(paused ? "Esgotado até amanhã." : "Voltou a vender.");
        }
        finally
        {
            busy = false;
        }
    }

    /// <summary>
    /// Same flow as SetPausedAsync for the featured flag: on success only Featured is copied from
    /// the response.
    /// </summary>
    private async Task SetFeaturedAsync(ProductResponse product, bool featured)
    {
        busy = true;
        try
        {
            var result = await ProductService.FeatureAsync(product.Id, featured);
            if (result is not { Success: true, Data: not null })
            {
                Toast.Error(result?.ErrorMessage ?? "Não foi possível alterar o destaque do produto.");
                return;
            }

            products = products
                .Select(p => p.Id == product.Id ? p with { Featured = result.Data.Featured } : p)
                .ToList();

            MenuLink.NotifyUpdated(featured ? "Produto nos destaques." : "Produto fora dos destaques.");
        }
        finally
        {
            busy = false;
        }
    }

    /// <summary>
    /// Same flow for the cart suggestion flag: on success only CartSuggestion is copied from the
    /// response.
    /// </summary>
    private async Task SetCartSuggestionAsync(ProductResponse product, bool suggested)
    {
        busy = true;
        try
        {
            var result = await ProductService.SuggestAsync(product.Id, suggested);
            if (result is not { Success: true, Data: not null })
            {
                Toast.Error(result?.ErrorMessage ?? "Não foi possível alterar a sugestão ao finalizar.");
                return;
            }

            products = products
                .Select(p => p.Id == product.Id ? p with { CartSuggestion = result.Data.CartSuggestion } : p)
                .ToList();

            MenuLink.NotifyUpdated(suggested
                ? "Produto sugerido ao finalizar o pedido."
                : "Produto fora das sugestões ao finalizar.");
        }
        finally
        {
            busy = false;
        }
    }

    /// <summary>
    /// Shared by price and active edits. A failed result shows the service's message or a fallback
    /// and returns false; success replaces the whole row with the returned product.
    /// </summary>
    private async Task<bool> UpdateProductAsync(ProductResponse product, UpdateProductRequest request, string success)
    {
        busy = true;
        try
        {
            var result = await ProductService.UpdateAsync(product.Id, request);
            if (result is not { Success: true, Data: not null })
            {
                Toast.Error(result?.ErrorMessage ?? "Não foi possível salvar o produto.");
                return false;
            }

            // A warning names a marketplace listing that was not updated; the rest saved either way.
            if (result.Data.IntegrationWarning is { } warning) Toast.Warning(warning);

            // The returned product replaces the row, picking up any fields the server changed
            // along with the edit.
            products = products.Select(p => p.Id == product.Id ? result.Data : p).ToList();
            MenuLink.NotifyUpdated(success);
            return true;
        }
        finally
        {
            busy = false;
        }
    }

    /// <summary>The value is absolute — the adjustment movement signs the change on its own.</summary>
    private async Task<bool> SetStock(StockItemResponse item, decimal quantity)
    {
        // An unchanged quantity reports success with no movement sent.
        if (quantity == item.Quantity) return true;

        busy = true;
        try
        {
            // Registers an adjustment movement carrying the typed quantity for this stock item.
            var result = await StockService.RegisterAsync(new StockEntryRequest(
                item.Id,
                StockMovementType.Adjustment,
                quantity,
                null,
                null));

            if (!result.Success)
            {
                Toast.Error(result.ErrorMessage ?? "Não foi possível ajustar o estoque.");
                return false;
            }

            // The adjustment set this product's quantity, so the catalogue row goes back to it.
            await ReloadProductsAsync();
            // The toast comes after the reload, which refreshes products and stock items together.
            Toast.Success("Estoque atualizado.");
            return true;
        }
        finally
        {
            busy = false;
        }
    }

    /// <summary>
    /// Turns on control by unit for a product with no stock control yet — a product on a recipe keeps
    /// the recipe, which editing from here would replace.
    /// </summary>
    private async Task TrackStockAsync(ProductResponse product)
    {
        // Disables the row's controls while the product's current stock setup is read and then
        // saved.
        busy = true;
        try
        {
            // A null read stops with an error before anything is written.
            var current = await StockService.GetProductStockAsync(product.Id);
            if (current is null)
            {
                Toast.Error("Não foi possível ler o estoque do produto.");
                return;
            }

            // A product with recipe ingredients is left untouched and the user is sent to the
            // stock screen instead.
            if (current.Recipe.Count > 0)
            {
                Toast.Warning("Este produto baixa estoque pela ficha técnica. Ajuste os insumos em Estoque.");
                return;
            }

            // An empty ingredient list with TrackResale on switches the product to control by
            // unit.
            var result = await StockService.SaveProductStockAsync(
                product.Id,
                new SaveProductStockRequest([], TrackResale: true));

            if (!result.Success)
            {
                Toast.Error(result.ErrorMessage ?? "Não foi possível ligar o controle de estoque.");
                return;
            }

            // Reloading stock items lets ResaleItemOf find the new item, so the row switches from
            // "Controlar" to a quantity field.
            await LoadStockItemsAsync();
        }
        finally
        {
            busy = false;
        }
    }

    /// <summary>
    /// Sends the current name with the new active flag and swaps in the returned category by Id.
    /// </summary>
    private async Task SetCategoryActive(CategoryResponse category, bool active)
    {
        busy = true;
        try
        {
            var result = await CategoryService.UpdateAsync(category.Id, new UpdateCategoryRequest(category.Name ?? string.Empty, active));
            if (result is not { Success: true, Data: not null })
            {
                Toast.Error(result?.ErrorMessage ?? "Não foi possível salvar a categoria.");
                return;
            }

            categories = categories.Select(c => c.Id == category.Id ? result.Data : c).ToList();
            MenuLink.NotifyUpdated(active ? "Categoria ativada." : "Categoria pausada.");
        }
        finally
        {
            busy = false;
        }
    }

    /// <summary>
    /// Clears the edit target, name and errors so the dialog opens in create mode.
    /// </summary>
    private void OpenNewCategory()
    {
        editingCategory = null;
        categoryName = string.Empty;
        categoryErrors = null;
        showCategoryDialog = true;
    }

    /// <summary>Opens the price dialog for a category, on the app's own prices first.</summary>
    private void OpenPriceDialog(CategoryResponse category)
    {
        // Resets the adjustment fields and selects Delivery, which sets categoryMargin to null, so
        // every open starts in adjustment mode on the app's own prices.
        priceCategory = category;
        priceIncrease = true;
        priceKind = PriceAdjustmentKind.Percent;
        priceValue = 0m;
        SelectPriceTarget(SaleChannel.Delivery);
        showPriceDialog = true;
    }

    /// <summary>
    /// Points the dialog at the chosen channel's own margin and seeds its field — the category's,
    /// or the margin it inherits today when it has none of its own.
    /// </summary>
    private void SelectPriceTarget(SaleChannel? channel)
    {
        // A null selection falls back to Delivery.
        priceTarget = channel ?? SaleChannel.Delivery;
        // A margin target exists only with a chosen category and a loaded table for the channel.
        // Delivery, or a connected channel whose pricing failed to load, leaves it null, and the
        // dialog shows the adjustment fields.
        categoryMargin = priceCategory is null || TableOf(priceTarget) is not { } table ? null
            : AppMarginTarget.ForCategory(priceTarget, table, priceCategory.Id, priceCategory.Name ?? string.Empty);
        // Zero in adjustment mode, where the margin field is not shown.
        appMargin = categoryMargin?.StartMargin ?? 0m;
    }

    /// <summary>Explanation of how many products of the category have their own margin, or null when none do.</summary>
    private string? OwnMarginNote(AppMarginTarget target)
    {
        // No table for the channel means no note.
        if (TableOf(target.Channel) is not { } table) return null;

        // Counts products of this category that have their own margin in the table, e.g. 3 gives
        // "3 produtos têm margem própria e não mudam."
        var own = products.Count(p => p.Category?.Id == target.CategoryId && table.ProductMargin(p.Id) is not null);
        return own switch
        {
            0 => null,
            1 => "1 produto tem margem própria e não muda.",
            _ => $"{own} produtos têm margem própria e não mudam."
        };
    }

    /// <summary>
    /// Does nothing when the channel has no loaded table; otherwise opens the dialog for this
    /// product with its category, name and app price.
    /// </summary>
    private void OpenAppMargin(ProductResponse product, SaleChannel channel)
    {
        if (TableOf(channel) is { } table)
        {
            appMarginDialog!.Open(AppMarginTarget.ForProduct(
                channel, table, product.Id, product.Category?.Id, product.Name ?? string.Empty, product.Price));
        }
    }

    private async Task SaveProductMarginAsync(AppMarginChange change)
    {
        // Closes the dialog only after a successful save; on failure it stays open with the error
        // toast.
        if (await SaveMarginAsync(change)) appMarginDialog!.Close();
    }

    /// <summary>It covers the channel side of the dialog — its category or the whole rule.</summary>
    private async Task SaveCategoryMarginAsync(decimal? margin)
    {
        // Does nothing when categoryMargin is null and closes the price dialog only when the save
        // succeeds.
        if (categoryMargin is { } target
            && await SaveMarginAsync(new AppMarginChange(target, margin)))
        {
            showPriceDialog = false;
        }
    }

    /// <summary>
    /// Sends the change to the matching marketplace, shows a success or error toast and returns
    /// whether it saved; busy covers the whole request.
    /// </summary>
    private async Task<bool> SaveMarginAsync(AppMarginChange change)
    {
        var target = change.Target;

        busy = true;
        try
        {
            // Any channel other than IFood goes to the 99Food save.
            var (saved, error) = target.Channel switch
            {
                SaleChannel.IFood => await SaveIFoodMarginAsync(target, change.Margin),
                _                 => await SaveFood99MarginAsync(target, change.Margin)
            };

            if (!saved)
            {
                Toast.Error(error ?? $"Não foi possível salvar a margem {target.OfChannel}.");
                return false;
            }

            // A null margin means the rule was removed, so the message reports a return to the
            // inherited label instead of a saved margin.
            Toast.Success(change.Margin is null
                ? $"Voltou para a {target.InheritedLabel} {target.OfChannel}."
                : $"Margem {target.OfChannel} salva.");

            return true;
        }
        finally
        {
            busy = false;
        }
    }

    /// <summary>The margin goes into the IFood rule that names the product or, with none set, its category's.</summary>
    private async Task<(bool Saved, string? Error)> SaveIFoodMarginAsync(AppMarginTarget target, decimal? margin)
    {
        // Sends the product Id, the category Id and the margin, where null clears the margin.
        var result = await IFoodService.SetPriceRuleAsync(new IFoodPriceRuleChangeRequest(
            target.ProductId, target.CategoryId, margin));

        // On failure the table is left as it was and the service message, possibly null, is passed
        // up for the toast.
        if (result is not { Success: true, Data: { } pricing }) return (false, result?.ErrorMessage);

        // The response carries the whole updated pricing, so the table is rebuilt from it rather
        // than patched.
        iFoodPrices = new IFoodPriceTable(pricing);
        return (true, null);
    }

    /// <summary>Same for 99Food.</summary>
    private async Task<(bool Saved, string? Error)> SaveFood99MarginAsync(AppMarginTarget target, decimal? margin)
    {
        // Same request shape as the iFood rule change, sent to the 99Food service.
        var result = await Food99Service.SetPriceRuleAsync(new Food99PriceRuleChangeRequest(
            target.ProductId, target.CategoryId, margin));

        if (result is not { Success: true, Data: { } pricing }) return (false, result?.ErrorMessage);

        // Rebuilt from the returned pricing, as for iFood.
        food99Prices = new Food99PriceTable(pricing);
        return (true, null);
    }

    /// <summary>Adjusts the app's own prices of the category by a percentage or an amount.</summary>
    private async Task AdjustPricesAsync()
    {
        // Without a chosen category there is nothing to adjust.
        if (priceCategory is null) return;

        // Zero or negative amounts are refused; the direction supplies the sign.
        if (priceValue <= 0)
        {
            Toast.Warning("Informe o valor do ajuste.");
            return;
        }

        busy = true;
        try
        {
            // The amount is signed by direction, e.g. decrease by 10 with Percent sends Kind
            // Percent and Value -10.
            var result = await ProductService.AdjustPricesAsync(new AdjustPricesRequest(
                CategoryId: priceCategory.Id,
                Kind: priceKind,
                Value: priceIncrease ? priceValue : -priceValue));

            if (result is not { Success: true, Data: not null })
            {
                Toast.Error(result?.ErrorMessage ?? "Não foi possível ajustar os preços.");
                return;
            }

            // Maps the returned products by Id to their new prices; rows absent from the response
            // keep their old price.
            var prices = result.Data.ToDictionary(p => p.Id, p => p.Price);
            products = products.Select(p => prices.TryGetValue(p.Id, out var price) ? p with { Price = price } : p).ToList();

            // The dialog closes only on success, so a failed request keeps the entered values for
            // another try.
            showPriceDialog = false;
            MenuLink.NotifyUpdated("Preços ajustados.");
        }
        finally
        {
            busy = false;
        }
    }

    /// <summary>
    /// Fills the dialog from the category and clears old errors so it opens in edit mode.
    /// </summary>
    private void OpenEditCategory(CategoryResponse category)
    {
        editingCategory = category;
        categoryName = category.Name ?? string.Empty;
        categoryErrors = null;
        showCategoryDialog = true;
    }

    /// <summary>
    /// Refuses to run while busy or with a blank name. Creates or updates depending on
    /// editingCategory, keeping the current active flag on update; a failure stores the returned
    /// field errors.
    /// </summary>
    private async Task SaveCategory()
    {
        if (busy) return;

        if (string.IsNullOrWhiteSpace(categoryName))
        {
            Toast.Warning("O nome da categoria é obrigatório.");
            return;
        }

        busy = true;
        try
        {
            var name = categoryName.Trim();
            var result = editingCategory is null
                ? await CategoryService.CreateAsync(new CreateCategoryRequest(name))
                : await CategoryService.UpdateAsync(editingCategory.Id, new UpdateCategoryRequest(name, editingCategory.Active));

            if (result is not { Success: true, Data: not null })
            {
                Toast.Error(result?.ErrorMessage ?? "Não foi possível salvar a categoria.");
                categoryErrors = result?.FieldErrors;
                return;
            }

            // Removes any entry with the returned Id and appends the result; position in the list
            // does not matter because rendering sorts with CategoryOrderRules.
            categories = [.. categories.Where(c => c.Id != result.Data.Id), result.Data];
            showCategoryDialog = false;
            // editingCategory is still set here, so the message tells creation from update.
            MenuLink.NotifyUpdated(editingCategory is null ? "Categoria criada." : "Categoria atualizada.");
        }
        finally
        {
            busy = false;
        }
    }

    /// <summary>
    /// Needs an edited category and a confirmation before busy is raised; on success the category
    /// leaves the list and the dialog closes.
    /// </summary>
    private async Task DeleteCategory()
    {
        if (editingCategory is not { } category) return;
        if (!await Toast.ConfirmAsync($"Excluir a categoria \"{category.Name}\"?")) return;

        busy = true;
        try
        {
            var result = await CategoryService.DeleteAsync(category.Id);
            if (!result.Success)
            {
                Toast.Error(result.ErrorMessage ?? "Não foi possível excluir a categoria.");
                return;
            }

            categories = categories.Where(c => c.Id != category.Id).ToList();
            showCategoryDialog = false;
            MenuLink.NotifyUpdated("Categoria excluída.");
        }
        finally
        {
            busy = false;
        }
    }

    /// <summary>
    /// False with no categories, so the toolbar label starts as "Recolher tudo".
    /// </summary>
    private bool AllCollapsed => categories.Count > 0 && categories.All(c => collapsed.Contains(c.Id));

    /// <summary>
    /// Expands all when everything is collapsed, otherwise collapses all, e.g. with 3 categories
    /// and 1 collapsed, one click collapses all 3.
    /// </summary>
    private void ToggleAll()
    {
        if (AllCollapsed)
        {
            collapsed.Clear();
            return;
        }

        collapsed.UnionWith(categories.Select(c => c.Id));
    }

    /// <summary>
    /// The set ignores adding an Id already present and removing one that is missing, so repeated
    /// events are harmless.
    /// </summary>
    private void SetCollapsed(Guid categoryId, bool value)
    {
        if (value) collapsed.Add(categoryId);
        else collapsed.Remove(categoryId);
    }
}
