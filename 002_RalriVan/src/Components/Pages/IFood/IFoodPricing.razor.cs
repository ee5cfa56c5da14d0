/*
 * Loads the iFood pricing settings, the products, the categories and the complements, then keeps
 * an editable copy of the settings in fields and row lists. OnInitializedAsync and SaveAsync pass
 * every server response through Use, which copies it into those fields and records a JSON
 * signature of the request they would produce. Dirty compares that signature with the current one,
 * and Discard restores the fields from the last response. PreviewLines combines the current pause
 * rows with a price table that it receives, giving per-channel prices for active products.
 * SaveAsync sends the same request that the signature is built from.
 */
using RalriVan.Models;
using RalriVan.Services.Category.Interfaces;
using RalriVan.Services.IFood.Interfaces;
using RalriVan.Services.Item.Interfaces;
using RalriVan.Services.Notification.Interfaces;
using RalriVan.Services.Offline;
using RalriVan.Services.Product.Interfaces;
using RalriVan.Shared.Enums;
using RalriVan.Shared.Models.Category;
using RalriVan.Shared.Models.IFood;
using RalriVan.Shared.Models.Item;
using RalriVan.Shared.Models.Product;
using RalriVan.Shared.Rules;
using RalriVan.Utilities;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Syncfusion.Blazor.Buttons;
using Syncfusion.Blazor.DropDowns;
using Syncfusion.Blazor.Inputs;
using System.Text.Json;

namespace RalriVan.Components.Pages.IFood;

/// <summary>Os preços do iFood: a margem sobre o preço do PDV, por canal e por exceção, e os itens pausados por canal.</summary>
/// <remarks>
/// Carrega o que já estava salvo e mostra primeiro a margem que vale para todo o cardápio.
/// As margens por canal, as exceções por produto ou por categoria e as pausas ficam em "Mais opções".
/// </remarks>
public partial class IFoodPricing : ComponentBase
{
    /// <summary>Produtos por página na prévia.</summary>
    private const int PreviewPageSize = 15;

    /// <summary>
    /// One entry per rounding in MarketplacePriceRules.Roundings, in the same order, labelled by
    /// RoundingName.
    /// </summary>
    private readonly List<RoundingOption> roundingOptions = MarketplacePriceRules.Roundings
        .Select(r => new RoundingOption(MarketplacePriceRules.RoundingName(r), r))
        .ToList();

    /// <summary>
    /// The bool is copied into addProduct, where true adds a product rule and false adds a category
    /// rule.
    /// </summary>
    private readonly List<KindOption> kindOptions =
    [
        new KindOption("Categoria", false),
        new KindOption("Produto", true)
    ];

    /// <summary>
    /// The bool is copied into pauseProduct, where true pauses a product and false pauses a
    /// complement.
    /// </summary>
    private readonly List<KindOption> pauseKindOptions =
    [
        new KindOption("Produto", true),
        new KindOption("Complemento", false)
    ];

    /// <summary>
    /// Filled once in OnInitializedAsync and sorted by name; a null service result becomes an empty
    /// list.
    /// </summary>
    private List<ProductResponse> products = new();
    private List<CategoryResponse> categories = new();
    private List<ItemResponse> options = new();

    /// <summary>
    /// Working copies that the user edits; they reach the server only through BuildRequest.
    /// </summary>
    private List<RuleRow> rules = new();
    private List<PauseRow> pauses = new();

    private bool pauseProduct = true;
    private Guid? pauseTargetId;
    /// <summary>
    /// Mirrors of the loaded pricing; the two channel margins stay null unless the response or the
    /// user sets them.
    /// </summary>
    private decimal marginPercent;
    private decimal? digitalMenuMargin;
    private decimal? dineInMargin;
    private PriceRounding rounding = MarketplacePriceRules.DefaultRounding;

    /// <summary>O que está sendo acrescentado: uma categoria ou um produto, e a margem dele.</summary>
    private bool addProduct;
    /// <summary>
    /// Null means no target is chosen, and AddRule then does nothing.
    /// </summary>
    private Guid? addTargetId;
    private decimal addMargin;

    private string previewFilter = string.Empty;
    /// <summary>
    /// Reset to 1 whenever the filter changes.
    /// </summary>
    private int previewPage = 1;

    private bool isLoading = true;
    private bool isSaving;
    /// <summary>
    /// Baseline for Dirty and Discard; it stays null if loading failed, which keeps Dirty false and
    /// makes Discard a no-op.
    /// </summary>
    private IFoodPricingResponse? saved;
    private string savedSignature = string.Empty;
    private bool showAdvanced;

    private static readonly IFoodSalesChannel[] AllChannels =
    [
        IFoodSalesChannel.Delivery,
        IFoodSalesChannel.DigitalMenu,
        IFoodSalesChannel.DineIn
    ];

    /// <summary>
    /// A category rule has a null ProductId, which never equals p.Id, so only product rules hide
    /// products; the category and pause pickers below work the same way.
    /// </summary>
    private IEnumerable<ProductResponse> AvailableProducts =>
        products.Where(p => rules.All(r => r.ProductId != p.Id));

    private IEnumerable<CategoryResponse> AvailableCategories =>
        categories.Where(c => rules.All(r => r.CategoryId != c.Id));

    private IEnumerable<ProductResponse> PausableProducts =>
        products.Where(p => pauses.All(x => x.ProductId != p.Id));

    private IEnumerable<ItemResponse> PausableOptions =>
        options.Where(o => pauses.All(x => x.OptionId != o.Id));

    /// <summary>
    /// Any channel other than the two named ones, Delivery included, falls through to "Entrega".
    /// </summary>
    private static string ChannelName(IFoodSalesChannel channel) => channel switch
    {
        IFoodSalesChannel.DigitalMenu => "Cardápio digital",
        IFoodSalesChannel.DineIn => "Consumo no local",
        _ => "Entrega"
    };

    /// <summary>
    /// Delivery is always the first column, and any extra channels of the table follow in their
    /// given order.
    /// </summary>
    private static List<IFoodSalesChannel> PreviewChannels(IFoodPriceTable table)
    {
        var result = new List<IFoodSalesChannel> { IFoodSalesChannel.Delivery };
        result.AddRange(table.ExtraChannels);
        return result;
    }

    /// <summary>A tabela como ela sairia, com o que já estava salvo e as alterações.</summary>
    private List<PreviewLine> PreviewLines(IFoodPriceTable table, List<IFoodSalesChannel> channels)
    {
        // Only product pauses reach the preview; complement pauses are left out. ToDictionary
        // throws if two rows share a product id.
        var paused = pauses.Where(p => p.ProductId != null)
            .ToDictionary(p => p.ProductId!.Value, p => p.Paused());

        // Inactive products are skipped, and the filter is trimmed and case-insensitive: " pizza "
        // matches "Pizza Grande". A null name is shown and matched as empty.
        return products.Where(p => p.Active)
            .Where(p => string.IsNullOrWhiteSpace(previewFilter)
                || (p.Name ?? string.Empty).Contains(previewFilter.Trim(), StringComparison.OrdinalIgnoreCase))
            .Select(p => new PreviewLine(p.Name ?? string.Empty, p.Price,
                channels.Select(c => new PreviewCell(c,
                    table.ProductPrice(p.Price, p.Id, p.Category?.Id, c),
                    table.MarginFor(p.Id, p.Category?.Id, c),
                    paused.TryGetValue(p.Id, out var off) && off.Contains(c))).ToList()))
            .ToList();
    }

    /// <summary>
    /// Going back to page 1 keeps a shorter filtered list from opening on a page past its end.
    /// </summary>
    private void OnPreviewFilter(InputEventArgs e)
    {
        previewFilter = e.Value;
        previewPage = 1;
    }

    private sealed record PreviewLine(string Name, decimal Price, List<PreviewCell> Cells);

    private sealed record PreviewCell(IFoodSalesChannel Channel, decimal Price, decimal Margin, bool Paused);

    /// <summary>Um preset de arredondamento apresentado no SfDropDownList.</summary>
    public record RoundingOption(string Text, PriceRounding Value);

    /// <summary>Uma opção de tipo de item apresentada no SfDropDownList.</summary>
    public record KindOption(string Text, bool Value);

    /// <summary>
    /// When offline, loading stops at once, the lists stay empty and saved stays null.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        if (!Connectivity.IsOnline)
        {
            Toast.Error("Sem conexão com o servidor.");
            isLoading = false;
            return;
        }

        // The four requests run concurrently; after WhenAll, reading Result does not block.
        var pricingTask = IFoodService.GetPricingAsync();
        var productsTask = ProductService.ListAllAsync();
        var categoriesTask = CategoryService.GetAllAsync();
        var optionsTask = ItemService.GetAllAsync();

        await Task.WhenAll(pricingTask, productsTask, categoriesTask, optionsTask);

        products = (productsTask.Result ?? new List<ProductResponse>()).OrderBy(p => p.Name).ToList();
        categories = (categoriesTask.Result ?? new List<CategoryResponse>()).OrderBy(c => c.Name).ToList();
        // Complements can repeat by Id, so duplicates are dropped before sorting.
        options = (optionsTask.Result ?? new List<ItemResponse>())
            .DistinctBy(o => o.Id).OrderBy(o => o.Name).ToList();

        var pricing = pricingTask.Result;
        if (pricing != null)
        {
            Use(pricing);
            // The advanced section opens only when something beyond the base margin and rounding
            // was saved.
            showAdvanced = digitalMenuMargin != null || dineInMargin != null
                || rules.Count > 0 || pauses.Count > 0;
        }
        else
        {
            Toast.Error("Não foi possível carregar os preços do iFood.");
        }

        isLoading = false;
    }

    /// <summary>
    /// Replaces all editable state with the response and ends by recording its signature, so Dirty
    /// is false right afterwards.
    /// </summary>
    private void Use(IFoodPricingResponse pricing)
    {
        saved = pricing;
        marginPercent = pricing.MarginPercent;
        rounding = pricing.Rounding;
        digitalMenuMargin = pricing.DigitalMenuMarginPercent;
        dineInMargin = pricing.DineInMarginPercent;

        rules = pricing.Rules.Select(r => new RuleRow
        {
            ProductId = r.ProductId,
            CategoryId = r.CategoryId,
            MarginPercent = r.MarginPercent
        }).ToList();

        // The response lists paused channels, so each On flag is the inverse: Channels [DineIn]
        // gives DeliveryOn true, DigitalMenuOn true and DineInOn false. A null Pauses list counts
        // as empty.
        pauses = (pricing.Pauses ?? new List<IFoodChannelPauseResponse>()).Select(p => new PauseRow
        {
            ProductId = p.ProductId,
            OptionId = p.OptionId,
            DeliveryOn = !p.Channels.Contains(IFoodSalesChannel.Delivery),
            DigitalMenuOn = !p.Channels.Contains(IFoodSalesChannel.DigitalMenu),
            DineInOn = !p.Channels.Contains(IFoodSalesChannel.DineIn),
        }).ToList();

        savedSignature = Signature();
    }

    private void Discard()
    {
        if (saved != null)
        {
            Use(saved);
        }
    }

    /// <summary>
    /// Pause rows with every channel on produce an empty channel list and are dropped, so they are
    /// never sent.
    /// </summary>
    private IFoodPricingRequest BuildRequest() => new(
        MarginPercent: marginPercent,
        Rounding: rounding,
        Rules: rules.Select(r => new IFoodPriceRuleRequest(r.ProductId, r.CategoryId, r.MarginPercent)).ToList(),
        DigitalMenuMarginPercent: digitalMenuMargin,
        DineInMarginPercent: dineInMargin,
        Pauses: pauses.Select(p => new IFoodChannelPauseRequest(p.ProductId, p.OptionId, p.Paused()))
            .Where(p => p.Channels.Count > 0)
            .ToList());

    /// <summary>
    /// Because of that filter, adding a pause row and leaving all of its channels on does not
    /// change the signature. Reordering rules does change it.
    /// </summary>
    private string Signature() => JsonSerializer.Serialize(BuildRequest());

    private bool Dirty => saved != null && Signature() != savedSignature;

    /// <summary>
    /// Returns "-" when the id matches no loaded product or complement.
    /// </summary>
    private string PauseName(PauseRow pause) => pause.ProductId != null
        ? products.FirstOrDefault(p => p.Id == pause.ProductId)?.Name ?? "-"
        : options.FirstOrDefault(o => o.Id == pause.OptionId)?.Name ?? "-";

    /// <summary>
    /// A new row has all channels on, so it counts as unpaused until a channel is switched off.
    /// </summary>
    private void AddPause()
    {
        if (pauseTargetId == null)
        {
            return;
        }

        pauses.Add(pauseProduct ? new PauseRow { ProductId = pauseTargetId } : new PauseRow { OptionId = pauseTargetId });
        pauseTargetId = null;
    }

    private string TargetName(RuleRow rule) => rule.ProductId != null
        ? products.FirstOrDefault(p => p.Id == rule.ProductId)?.Name ?? "-"
        : categories.FirstOrDefault(c => c.Id == rule.CategoryId)?.Name ?? "-";

    /// <summary>
    /// Only the target is cleared afterwards; addMargin keeps its value for the next rule.
    /// </summary>
    private void AddRule()
    {
        if (addTargetId == null)
        {
            return;
        }

        rules.Add(addProduct
            ? new RuleRow { ProductId = addTargetId, MarginPercent = addMargin }
            : new RuleRow { CategoryId = addTargetId, MarginPercent = addMargin });

        addTargetId = null;
    }

    /// <summary>
    /// Feeds the preview table and, with the pauses added, the baseline of a save that returns no
    /// data. Pauses are left null because the preview reads them from the local rows in PreviewLines.
    /// </summary>
    private IFoodPricingResponse BuildRequestAsResponse() => new(
        MarginPercent: marginPercent,
        Rounding: rounding,
        Rules: rules.Select(r => new IFoodPriceRuleResponse(r.ProductId, r.CategoryId, r.MarginPercent)).ToList(),
        DigitalMenuMarginPercent: digitalMenuMargin,
        DineInMarginPercent: dineInMargin,
        Pauses: null);

    /// <summary>
    /// On failure the edits and the saved baseline are left as they were, so the page stays dirty
    /// and the save can be retried.
    /// </summary>
    private async Task SaveAsync()
    {
        if (!Connectivity.IsOnline)
        {
            Toast.Error("Sem conexão com o servidor.");
            return;
        }

        // Reset in finally, so the flag also clears after an exception or an early return.
        isSaving = true;
        try
        {
            ApiResult<IFoodPricingResponse> result = await IFoodService.SavePricingAsync(BuildRequest());

            if (!result.Success)
            {
                Toast.Error(result.ErrorMessage ?? "Erro ao salvar os preços do iFood.");
                return;
            }

            if (result.Data != null)
            {
                Use(result.Data);
            }
            else
            {
                // With no data returned, the baseline is rebuilt from local state, with pauses
                // filtered as in BuildRequest. Signature, which is built from BuildRequest, then
                // matches, so Dirty becomes false.
                saved = BuildRequestAsResponse() with
                {
                    Pauses = pauses.Select(p => new IFoodChannelPauseResponse(p.ProductId, p.OptionId, p.Paused()))
                        .Where(p => p.Channels.Count > 0)
                        .ToList()
                };
                savedSignature = Signature();
            }

            Toast.Success("Preços do iFood salvos.");
        }
        catch (Exception ex)
        {
            // Exceptions are shown as a toast through ErrorText.Of instead of being rethrown.
            Toast.Error(ErrorText.Of(ex));
        }
        finally
        {
            isSaving = false;
        }
    }

    /// <summary>A margem de um produto ou de uma categoria.</summary>
    private sealed class RuleRow
    {
        /// <summary>
        /// AddRule sets exactly one of the two ids, and TargetName treats a row without ProductId
        /// as a category rule. The margin is settable so it can be edited in place.
        /// </summary>
        public Guid? ProductId { get; init; }
        public Guid? CategoryId { get; init; }
        public decimal MarginPercent { get; set; }
    }

    /// <summary>Um produto ou complemento com canais do iFood desligados.</summary>
    private sealed class PauseRow
    {
        /// <summary>
        /// PauseName and the preview treat a row without ProductId as a complement pause.
        /// </summary>
        public Guid? ProductId { get; init; }
        public Guid? OptionId { get; init; }

        /// <summary>
        /// True means the channel is active. Paused returns the channels set to false, so
        /// DeliveryOn false with the others true gives [Delivery].
        /// </summary>
        public bool DeliveryOn { get; set; } = true;
        public bool DigitalMenuOn { get; set; } = true;
        public bool DineInOn { get; set; } = true;

        /// <summary>Os canais pausados, todos ou parte deles. Nenhum quer dizer que não foram pausados.</summary>
        public List<IFoodSalesChannel> Paused() => new[]
            {
                (DeliveryOn, IFoodSalesChannel.Delivery),
                (DigitalMenuOn, IFoodSalesChannel.DigitalMenu),
                (DineInOn, IFoodSalesChannel.DineIn)
            }
            .Where(c => !c.Item1)
            .Select(c => c.Item2)
            .ToList();
    }

    /// <summary>
    /// Set by Blazor injection before OnInitializedAsync runs; null! only silences the nullable
    /// warning.
    /// </summary>
    [Inject] private IToastService Toast { get; set; } = null!;
    [Inject] private IItemService ItemService { get; set; } = null!;
    [Inject] private ICategoryService CategoryService { get; set; } = null!;
    [Inject] private IProductService ProductService { get; set; } = null!;
    [Inject] private IConnectivityService Connectivity { get; set; } = null!;
    [Inject] private IIFoodApiService IFoodService { get; set; } = null!;
}
