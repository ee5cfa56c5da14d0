/*
 * Builds, in C# rather than markup, a page for editing how product prices are marked up for a
 * delivery marketplace: a default margin percent, a rounding mode, and per-product or per-category
 * exception margins. OnInitializedAsync loads pricing, products and categories concurrently. Use
 * then copies the pricing into editable fields and records a JSON signature of it as the baseline.
 * Every edit mutates those fields, and each render rebuilds the preview from them and shows the
 * save bar when the current signature differs from the baseline. SaveAsync sends the request and
 * re-baselines through Use, and Discard reapplies the last baseline.
 */
using System.Linq.Expressions;
using System.Text.Json;
using RalriVan.Components.Shared;
using RalriVan.Models;
using RalriVan.Services.Category.Interfaces;
using RalriVan.Services.Food99.Interfaces;
using RalriVan.Services.Notification.Interfaces;
using RalriVan.Services.Offline;
using RalriVan.Services.Product.Interfaces;
using RalriVan.Shared.Enums;
using RalriVan.Shared.Models.Category;
using RalriVan.Shared.Models.Food99;
using RalriVan.Shared.Models.Product;
using RalriVan.Shared.Rules;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Syncfusion.Blazor.Buttons;
using Syncfusion.Blazor.DropDowns;
using Syncfusion.Blazor.Inputs;
using Syncfusion.Blazor.Spinner;

namespace RalriVan.Components.Pages.Food99;

/// <summary>
/// All state lives in plain fields. Handlers are EventCallbacks created with this as receiver, so
/// Blazor re-renders the component after each one and no handler calls StateHasChanged.
/// </summary>
public class Food99Pricing : ComponentBase
{
    #region Injections

    [Inject]
    private IToastService Toast { get; set; } = default!;

    [Inject]
    private IConnectivityService Connectivity { get; set; } = default!;

    [Inject]
    private ICategoryService CategoryService { get; set; } = default!;

    [Inject]
    private IProductService ProductService { get; set; } = default!;

    [Inject]
    private IFood99ApiService Food99Service { get; set; } = default!;

    #endregion Injections

    #region Fields

    /// <summary>
    /// Cap on preview rows; RenderPreview takes only this many active products after sorting by
    /// name.
    /// </summary>
    private const int PreviewSize = 15;
    /// <summary>
    /// One dropdown entry per value in MarketplacePriceRules.Roundings, labelled with its display
    /// name; the dropdown reads these properties through Fields("Text", "Value").
    /// </summary>
    private readonly List<Option<PriceRounding>> roundingOptions = MarketplacePriceRules.Roundings
        .Select(r => new Option<PriceRounding>(r, MarketplacePriceRules.RoundingName(r))).ToList();
    /// <summary>
    /// The bool is stored in addProduct: false targets a category and true targets a product.
    /// </summary>
    private readonly List<Option<bool>> kindOptions =
    [
        new(false, "Categoria"),
        new(true, "Produto")
    ];

    /// <summary>
    /// Loaded once in OnInitializedAsync, with a null service result turned into an empty list;
    /// used for the preview, the product target dropdown and rule names.
    /// </summary>
    private List<ProductResponse> products = [];
    private List<CategoryResponse> categories = [];
    /// <summary>
    /// Mutable rows rather than the DTOs, so the percent boxes can write MarginPercent in place;
    /// Use replaces the whole list.
    /// </summary>
    private List<RuleRow> rules = [];
    /// <summary>
    /// Sent as the request's default margin and edited by the first percent box.
    /// </summary>
    private decimal marginPercent;
    /// <summary>
    /// Cents90 is only the value shown before loading. Use replaces it with the stored setting.
    /// </summary>
    private PriceRounding rounding = PriceRounding.Cents90;

    // Nova exceção em edição: qual alvo, a margem dele e de que tipo é.
    private bool addProduct;
    /// <summary>
    /// Target chosen for the rule being added. While null the add button is disabled; it is cleared
    /// after adding and when the kind changes.
    /// </summary>
    private Guid? addTargetId;
    /// <summary>
    /// Not reset by AddRule, so the next rule starts with the previous margin.
    /// </summary>
    private decimal addMargin;

    /// <summary>
    /// Cleared in a finally block, so it turns false on success, failure and the offline early
    /// return; while true only the spinner panel renders.
    /// </summary>
    private bool isLoading = true;
    private bool isSaving;
    private bool showAdvanced;
    /// <summary>
    /// Baseline for Discard and Dirty. It stays null when loading failed or the app was offline,
    /// which keeps the save bar hidden and makes Discard do nothing.
    /// </summary>
    private Food99PricingResponse? saved;
    /// <summary>
    /// JSON of the request as it stood when Use last ran.
    /// </summary>
    private string savedSignature = string.Empty;

    #endregion Fields

    #region Computed

    /// <summary>
    /// Hides products that already have a rule, so the same product cannot be added twice; for
    /// example, three products with one ruled leaves two. Re-evaluated on every access.
    /// </summary>
    private IEnumerable<ProductResponse> AvailableProducts => products
        .Where(p => rules.All(r => r.ProductId != p.Id));

    /// <summary>
    /// Category ids are compared against each rule's CategoryId; product rules carry a null
    /// CategoryId and never exclude a category.
    /// </summary>
    private IEnumerable<CategoryResponse> AvailableCategories => categories
        .Where(c => rules.All(r => r.CategoryId != c.Id));

    // Preço por margem é a receita inteira ao vivo, igual a que roda no catálogo público.
    private Food99PriceTable Table => new(new Food99PricingResponse(marginPercent, rounding, Rules()));

    #endregion Computed

    #region Rendering

    /// <summary>
    /// Sequence numbers are fixed literals per call site so Blazor's diff can match frames between
    /// renders. The loading branch returns early, so the panels and save bar are built only once
    /// loading has ended.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        if (isLoading)
        {
            builder.OpenComponent<SectionPanel>(0);
            builder.AddComponentParameter(1, "Title", "Preços na 99Food");
            builder.AddComponentParameter(2, "ChildContent", (RenderFragment)RenderLoading);
            builder.CloseComponent();
            return;
        }

        builder.OpenElement(3, "div");
        builder.AddAttribute(4, "class", "f9p");

        builder.OpenComponent<SectionPanel>(5);
        builder.AddComponentParameter(6, "Title", "Margem");
        builder.AddComponentParameter(7, "ChildContent", (RenderFragment)RenderSettings);
        builder.CloseComponent();

        // The panel's sequence numbers stay reserved whether or not it renders, so the panels
        // after it keep stable numbers.
        if (showAdvanced)
        {
            builder.OpenComponent<SectionPanel>(8);
            builder.AddComponentParameter(9, "Title", "Exceções");
            builder.AddComponentParameter(10, "ChildContent", (RenderFragment)RenderExceptions);
            builder.CloseComponent();
        }

        builder.OpenComponent<SectionPanel>(11);
        builder.AddComponentParameter(12, "Title", "Prévia");
        builder.AddComponentParameter(13, "ChildContent", (RenderFragment)RenderPreview);
        builder.CloseComponent();

        builder.OpenComponent<SaveBar>(14);
        // Recomputed on every render by serializing the current request.
        builder.AddComponentParameter(15, "Visible", Dirty);
        builder.AddComponentParameter(16, "Busy", isSaving);
        builder.AddComponentParameter(17, "OnSave", EventCallback.Factory.Create(this, SaveAsync));
        builder.AddComponentParameter(18, "OnDiscard", EventCallback.Factory.Create(this, Discard));
        builder.CloseComponent();

        builder.CloseElement();
    }

    private void RenderLoading(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "f9p-loading");
        builder.OpenComponent<SfSpinner>(2);
        builder.AddComponentParameter(3, "Visible", true);
        builder.AddComponentParameter(4, "Size", "24");
        builder.CloseComponent();
        builder.CloseElement();
    }

    /// <summary>
    /// Both inputs bind two-way through Value, ValueChanged and ValueExpression; the button below
    /// only flips showAdvanced.
    /// </summary>
    private void RenderSettings(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "f9p-settings");

        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "cg-field");
        builder.AddMarkupContent(4, "<label>Margem da 99Food</label>");
        RenderPercentBox(builder, 5, "f9p-pct", marginPercent, value => marginPercent = value, () => marginPercent);
        builder.CloseElement();

        builder.OpenElement(6, "div");
        builder.AddAttribute(7, "class", "cg-field");
        builder.AddMarkupContent(8, "<label>Arredondamento</label>");
        builder.OpenComponent<SfDropDownList<PriceRounding, Option<PriceRounding>>>(9);
        builder.AddComponentParameter(10, "DataSource", roundingOptions);
        builder.AddComponentParameter(11, "Value", rounding);
        builder.AddComponentParameter(12, "ValueChanged", EventCallback.Factory.Create<PriceRounding>(this, value => rounding = value));
        builder.AddComponentParameter(13, "ValueExpression", (Expression<Func<PriceRounding>>)(() => rounding));
        builder.AddComponentParameter(14, "ChildContent", Fields("Text", "Value"));
        builder.CloseComponent();
        builder.CloseElement();

        builder.CloseElement();

        builder.OpenComponent<SfButton>(15);
        builder.AddComponentParameter(16, "CssClass", "e-flat f9p-more");
        builder.AddComponentParameter(17, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => showAdvanced = !showAdvanced));
        builder.AddComponentParameter(18, "ChildContent", (RenderFragment)(content => content.AddContent(0, showAdvanced ? "Menos opções" : "Mais opções")));
        builder.CloseComponent();
    }

    /// <summary>
    /// Inside the loop each rule reuses sequence numbers 3 to 18, which Blazor permits for repeated
    /// content.
    /// </summary>
    private void RenderExceptions(RenderTreeBuilder builder)
    {
        if (rules.Count == 0)
        {
            builder.AddMarkupContent(0, "<p class=\"f9p-muted\">Nenhuma exceção.</p>");
        }
        else
        {
            builder.OpenElement(1, "div");
            builder.AddAttribute(2, "class", "f9p-list");

            foreach (var rule in rules)
            {
                builder.OpenElement(3, "div");
                builder.AddAttribute(4, "class", "f9p-rule");

                builder.OpenElement(5, "div");
                builder.AddAttribute(6, "class", "f9p-item");
                builder.OpenElement(7, "span");
                builder.AddAttribute(8, "class", "f9p-kind");
                // A rule is shown as a product rule when ProductId is set and as a category rule
                // otherwise.
                builder.AddContent(9, rule.ProductId.HasValue ? "Produto" : "Categoria");
                builder.CloseElement();
                builder.OpenElement(10, "span");
                builder.AddAttribute(11, "class", "f9p-name");
                builder.AddContent(12, TargetName(rule));
                builder.CloseElement();
                builder.CloseElement();

                // The lambdas capture the loop variable, so each box reads and writes its own
                // RuleRow.
                RenderPercentBox(builder, 13, "f9p-pct", rule.MarginPercent, value => rule.MarginPercent = value, () => rule.MarginPercent);

                builder.OpenComponent<SfButton>(14);
                builder.AddComponentParameter(15, "CssClass", "e-flat e-round f9p-remove");
                builder.AddComponentParameter(16, "IconCss", "e-icons e-trash");
                builder.AddComponentParameter(17, "Title", "Remover");
                // Removing the row makes its target reappear in the Available lists on the next
                // render.
                builder.AddComponentParameter(18, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => rules.Remove(rule)));
                builder.CloseComponent();

                builder.CloseElement();
            }

            builder.CloseElement();
        }

        builder.OpenElement(19, "div");
        builder.AddAttribute(20, "class", "f9p-add f9p-add-rule");

        builder.OpenComponent<SfDropDownList<bool, Option<bool>>>(21);
        builder.AddComponentParameter(22, "DataSource", kindOptions);
        builder.AddComponentParameter(23, "CssClass", "f9p-add-kind");
        builder.AddComponentParameter(24, "Value", addProduct);
        builder.AddComponentParameter(25, "ValueChanged", EventCallback.Factory.Create<bool>(this, value =>
        {
            // An id chosen from one list means nothing in the other dropdown, so changing the kind
            // drops the selection; choosing the same kind keeps it.
            if (value != addProduct)
                addTargetId = null;

            addProduct = value;
        }));
        builder.AddComponentParameter(26, "ValueExpression", (Expression<Func<bool>>)(() => addProduct));
        builder.AddComponentParameter(27, "ChildContent", Fields("Text", "Value"));
        builder.CloseComponent();

        builder.OpenElement(28, "div");
        builder.AddAttribute(29, "class", "f9p-add-target");

        if (addProduct)
        {
            builder.OpenComponent<SfDropDownList<Guid?, ProductResponse>>(30);
            builder.AddComponentParameter(31, "DataSource", AvailableProducts);
            builder.AddComponentParameter(32, "AllowFiltering", true);
            builder.AddComponentParameter(33, "Placeholder", "Produto");
            builder.AddComponentParameter(34, "Value", addTargetId);
            builder.AddComponentParameter(35, "ValueChanged", EventCallback.Factory.Create<Guid?>(this, value => addTargetId = value));
            builder.AddComponentParameter(36, "ValueExpression", (Expression<Func<Guid?>>)(() => addTargetId));
            builder.AddComponentParameter(37, "ChildContent", Fields("Name", "Id"));
            builder.CloseComponent();
        }
        else
        {
            builder.OpenComponent<SfDropDownList<Guid?, CategoryResponse>>(38);
            builder.AddComponentParameter(39, "DataSource", AvailableCategories);
            builder.AddComponentParameter(40, "AllowFiltering", true);
            builder.AddComponentParameter(41, "Placeholder", "Categoria");
            builder.AddComponentParameter(42, "Value", addTargetId);
            builder.AddComponentParameter(43, "ValueChanged", EventCallback.Factory.Create<Guid?>(this, value => addTargetId = value));
            builder.AddComponentParameter(44, "ValueExpression", (Expression<Func<Guid?>>)(() => addTargetId));
            builder.AddComponentParameter(45, "ChildContent", Fields("Name", "Id"));
            builder.CloseComponent();
        }

        builder.CloseElement();

        RenderPercentBox(builder, 46, "f9p-pct f9p-add-pct", addMargin, value => addMargin = value, () => addMargin);

        builder.OpenComponent<SfButton>(47);
        builder.AddComponentParameter(48, "CssClass", "e-outline f9p-add-btn");
        builder.AddComponentParameter(49, "IconCss", "e-icons e-plus");
        builder.AddComponentParameter(50, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, AddRule));
        // Follows addTargetId, so it re-enables as soon as a target is picked.
        builder.AddComponentParameter(51, "Disabled", addTargetId is null);
        builder.AddComponentParameter(52, "ChildContent", (RenderFragment)(content => content.AddContent(0, "Adicionar")));
        builder.CloseComponent();

        builder.CloseElement();
    }

    /// <summary>
    /// Shows up to PreviewSize active products by name, each with its base price, the computed
    /// price and the margin that applied to it.
    /// </summary>
    private void RenderPreview(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "f9p-list");

        foreach (var product in products.Where(p => p.Active).OrderBy(p => p.Name).Take(PreviewSize))
        {
            // A product without a category passes a null category id.
            var margin = Table.MarginFor(product.Id, product.Category?.Id);

            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "f9p-prev");

            builder.OpenElement(4, "span");
            builder.AddAttribute(5, "class", "f9p-name");
            builder.AddContent(6, product.Name);
            builder.CloseElement();

            builder.OpenElement(7, "span");
            builder.AddAttribute(8, "class", "f9p-muted f9p-num");
            // "C2" formats as currency in the current culture with two decimals.
            builder.AddContent(9, product.Price.ToString("C2"));
            builder.CloseElement();

            builder.OpenElement(10, "strong");
            builder.AddAttribute(11, "class", "f9p-num");
            builder.AddContent(12, Table.ProductPrice(product.Id, product.Category?.Id, product.Price).ToString("C2"));
            builder.AddContent(13, " ");
            builder.OpenElement(14, "small");
            // "0.##" drops trailing zeros, so 12.50 shows as +12.5% and 10 as +10%.
            builder.AddContent(15, "+" + margin.ToString("0.##") + "%");
            builder.CloseElement();
            builder.CloseElement();

            builder.CloseElement();
        }

        builder.CloseElement();
    }

    /// <summary>
    /// The region scopes the inner sequence numbers 0 to 10, so this helper can be called from
    /// several places that each pass their own outer sequence. Input is bounded from 0 to
    /// MarketplacePriceRules.MaxMarginPercent, and spin buttons are hidden.
    /// </summary>
    private void RenderPercentBox(RenderTreeBuilder builder, int sequence, string cssClass, decimal value,
        Action<decimal> onChange, Expression<Func<decimal>> expression)
    {
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", cssClass);
        builder.OpenComponent<SfNumericTextBox<decimal>>(2);
        builder.AddComponentParameter(3, "Min", 0m);
        builder.AddComponentParameter(4, "Max", MarketplacePriceRules.MaxMarginPercent);
        builder.AddComponentParameter(5, "Format", "0.##");
        builder.AddComponentParameter(6, "ShowSpinButton", false);
        builder.AddComponentParameter(7, "Value", value);
        builder.AddComponentParameter(8, "ValueChanged", EventCallback.Factory.Create<decimal>(this, onChange));
        builder.AddComponentParameter(9, "ValueExpression", expression);
        builder.CloseComponent();
        builder.AddMarkupContent(10, "<span>%</span>");
        builder.CloseElement();
        builder.CloseRegion();
    }

    /// <summary>
    /// Maps the dropdown's text and value fields by property name, so the names must match the item
    /// type, for example "Name" and "Id" for products.
    /// </summary>
    private static RenderFragment Fields(string text, string value) => builder =>
    {
        builder.OpenComponent<DropDownListFieldSettings>(0);
        builder.AddComponentParameter(1, "Text", text);
        builder.AddComponentParameter(2, "Value", value);
        builder.CloseComponent();
    };

    #endregion Rendering

    #region Initialization

    /// <summary>
    /// All three requests start before any is awaited, so they run concurrently. When offline it
    /// returns at once and leaves the lists empty and saved null.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        try
        {
            if (!Connectivity.IsOnline)
            {
                Toast.Error("Sem conexão com o servidor.");
                return;
            }

            var pricingTask = Food99Service.GetPricingAsync();
            var productsTask = ProductService.ListAllAsync();
            var categoriesTask = CategoryService.GetAllAsync();

            // await binds tighter than ??, so a null list from the service becomes an empty one.
            products = await productsTask ?? [];
            categories = await categoriesTask ?? [];

            var result = await pricingTask;

            // Products and categories are already assigned here, but saved stays null, so the page
            // renders without a save bar.
            if (!result.Success || result.Data is null)
            {
                Toast.Error(result.ErrorMessage ?? "Não foi possível falar com o servidor da integração 99Food agora. Tente de novo.");
                return;
            }

            Use(result.Data);

            // Quem já tem exceção vê as exceções abertas, não uma página vazia.
            showAdvanced = rules.Count > 0;
        }
        finally
        {
            isLoading = false;
        }
    }

    #endregion Initialization

    #region Helpers

    /// <summary>
    /// Looks the target up in the loaded lists and falls back to a removed label when the id is not
    /// found.
    /// </summary>
    private string TargetName(RuleRow rule)
    {
        if (rule.ProductId is { } productId)
            return products.FirstOrDefault(p => p.Id == productId)?.Name ?? "Produto removido";

        // Only active categories are loaded, so a rule for an inactive category also shows as
        // removed.
        return categories.FirstOrDefault(c => c.Id == rule.CategoryId)?.Name ?? "Categoria removida";
    }

    /// <summary>
    /// Does nothing without a target. Otherwise it appends a row of the chosen kind with the
    /// current add margin and clears the target, which disables the button again.
    /// </summary>
    private void AddRule()
    {
        if (addTargetId is not { } id)
            return;

        rules.Add(addProduct
            ? new RuleRow { ProductId = id, MarginPercent = addMargin }
            : new RuleRow { CategoryId = id, MarginPercent = addMargin });

        addTargetId = null;
    }

    /// <summary>
    /// Preserves row order. The request, the preview table and the signature all use this list, so
    /// order counts toward Dirty.
    /// </summary>
    private List<Food99PriceRuleDto> Rules() => rules
        .Select(r => new Food99PriceRuleDto(r.ProductId, r.CategoryId, r.MarginPercent))
        .ToList();

    #endregion Helpers

    #region Actions

    /// <summary>
    /// Connectivity is checked before isSaving is set. On a failed save the edits are kept and the
    /// page stays dirty.
    /// </summary>
    private async Task SaveAsync()
    {
        if (!Connectivity.IsOnline)
        {
            Toast.Error("Sem conexão com o servidor.");
            return;
        }

        isSaving = true;

        try
        {
            var result = await Food99Service.SavePricingAsync(BuildRequest());

            if (!result.Success)
            {
                Toast.Error(result.ErrorMessage ?? "Não foi possível falar com o servidor da integração 99Food agora. Tente de novo.");
                return;
            }

            // When the server returns the stored pricing, that becomes the baseline. Otherwise
            // the current state does, so Discard goes back to what was just saved.
            if (result.Data is not null)
                Use(result.Data);
            else
                Use(new Food99PricingResponse(marginPercent, rounding, Rules()));

            Toast.Success("Preços da 99Food salvos.");
        }
        finally
        {
            isSaving = false;
        }
    }

    /// <summary>
    /// Fresh RuleRow objects are created so that edits never touch the DTOs held in saved, which
    /// lets Discard reapply it. The signature is taken last, after every field is set, so Dirty
    /// reads false right after this call.
    /// </summary>
    private void Use(Food99PricingResponse pricing)
    {
        saved = pricing;
        marginPercent = pricing.MarginPercent;
        rounding = pricing.Rounding;
        rules = pricing.Rules.Select(r => new RuleRow
        {
            ProductId = r.ProductId,
            CategoryId = r.CategoryId,
            MarginPercent = r.MarginPercent
        }).ToList();

        savedSignature = Signature();
    }

    /// <summary>
    /// With no baseline, for example after a failed load, discarding is a no-op.
    /// </summary>
    private void Discard()
    {
        if (saved is not null)
            Use(saved);
    }

    private Food99PricingRequest BuildRequest() => new(marginPercent, rounding, Rules());

    // O DTO da exceção tem lista e guid: não tem igualdade de valor, então a sujeira sai
    // do que vai ser gravado.
    private string Signature() => JsonSerializer.Serialize(BuildRequest());

    /// <summary>
    /// Because rule order counts, removing a rule and adding it back with the same margin moves it
    /// to the end. If it was not already last, the page stays dirty.
    /// </summary>
    private bool Dirty => saved is not null && Signature() != savedSignature;

    #endregion Actions

    #region Nested Types

    /// <summary>
    /// The target ids are init-only, so a row's target is fixed once created and only its margin
    /// can be edited.
    /// </summary>
    private sealed class RuleRow
    {
        // Um ou outro (o backend valida): a item livre e a por categoria dividem a mesma lista.
        public Guid? ProductId { get; init; }
        public Guid? CategoryId { get; init; }
        public decimal MarginPercent { get; set; }
    }

    /// <summary>
    /// Dropdown item pairing a bound value with its label.
    /// </summary>
    private sealed record Option<T>(T Value, string Text);

    #endregion Nested Types
}
