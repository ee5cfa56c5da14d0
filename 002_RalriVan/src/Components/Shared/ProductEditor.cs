/*
 * Shows a modal dialog for creating or editing a product, and builds its form by hand in the
 * render tree instead of in Razor markup. The parent opens it through OpenNew or OpenEditAsync,
 * and both reset every form field first; edit mode then loads the product's stock setup in the
 * background. Each input's change callback writes straight back into a private field, and
 * SaveProduct reads those fields. SaveProduct checks the form locally and then creates or updates
 * the product. After that it saves, in order, the pizza setup with its flavor photos, the stock
 * tracking and the sale hours, and only then closes and invokes OnSaved.
 */
using System.Linq.Expressions;
using RalriVan.Components.Pages.Stock;
using RalriVan.Models;
using RalriVan.Services.Item.Interfaces;
using RalriVan.Services.Menu;
using RalriVan.Services.Notification.Interfaces;
using RalriVan.Services.Product.Interfaces;
using RalriVan.Services.Stock.Interfaces;
using RalriVan.Shared.Enums;
using RalriVan.Shared.Models.Category;
using RalriVan.Shared.Models.Company;
using RalriVan.Shared.Models.Product;
using RalriVan.Shared.Models.SideDish;
using RalriVan.Shared.Models.Stock;
using RalriVan.Utilities;
using RalriVan.Shared.Rules;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Syncfusion.Blazor.Buttons;
using Syncfusion.Blazor.DropDowns;
using Syncfusion.Blazor.Inputs;
using Syncfusion.Blazor.Popups;
using Syncfusion.Blazor.Spinner;

namespace RalriVan.Components.Shared;

/// <summary>
/// A component with no markup of its own: the parent keeps a reference to it and calls OpenNew or
/// OpenEditAsync, and OnSaved tells the parent to reload.
/// </summary>
public class ProductEditor : ComponentBase
{
    [Inject] private IMenuLinkService MenuLink { get; set; } = default!;
    [Inject] private IToastService Toast { get; set; } = default!;
    [Inject] private IStockService StockService { get; set; } = default!;
    [Inject] private IItemService ItemService { get; set; } = default!;
    [Inject] private IProductService ProductService { get; set; } = default!;

    /// <summary>
    /// Data source of the category dropdown; the chosen Id is kept in formCategoryId.
    /// </summary>
    [Parameter, EditorRequired] public List<CategoryResponse> Categories { get; set; } = new();
    [Parameter, EditorRequired] public List<SideDishResponse> SideDishes { get; set; } = new();
    /// <summary>
    /// Every stock item; AvailableStockItems filters this list before RecipeEditor gets it.
    /// </summary>
    [Parameter, EditorRequired] public List<StockItemResponse> StockItems { get; set; } = new();

    /// <summary>
    /// Used to build the channel list when the dialog opens, and to set PizzaEditor's SellsOnIFood
    /// flag.
    /// </summary>
    [Parameter] public bool IFoodConnected { get; set; }
    [Parameter] public bool Food99Connected { get; set; }

    /// <summary>
    /// Invoked after a delete, after a full save, and also when the product saved but its pizza did
    /// not, so the parent's list shows the new product.
    /// </summary>
    [Parameter] public EventCallback OnSaved { get; set; }

    private bool showModal;
    private bool isEditing;
    /// <summary>
    /// Null in create mode. LoadProductStock compares it to drop a stock load that arrives late,
    /// and AvailableStockItems uses it to filter.
    /// </summary>
    private Guid? editingId;
    /// <summary>
    /// Has no input in the form; the value read from the product goes back unchanged in
    /// UpdateProductRequest.
    /// </summary>
    private bool editingActive = true;
    private string formName = string.Empty;
    private string? formDescription;
    private decimal formPrice;
    private Guid formCategoryId;
    private bool formSendToKitchen;
    /// <summary>
    /// Bit flags, one bit per channel; SetChannel sets or clears one bit at a time.
    /// </summary>
    private SaleChannel formChannels = SaleChannel.All;
    /// <summary>
    /// Channels the picker can show; OpenNew and OpenEditAsync replace it with the result of
    /// SaleChannelDisplay.Available.
    /// </summary>
    private IReadOnlyList<SaleChannel> channels = SaleChannelRules.Channels;
    private bool formLimitSaleHours;
    /// <summary>
    /// Kept even while the sale-hours switch is off; SaveProduct ignores it in that case and sends
    /// an empty list.
    /// </summary>
    private OpeningHoursEditor.OpeningHoursForm saleHoursForm = OpeningHoursEditor.OpeningHoursForm.From(Array.Empty<OpeningShiftResponse>());
    private List<Guid> selectedSideDishIds = new();
    /// <summary>
    /// A file picked in the dialog and not uploaded yet; it goes to the create or update call
    /// together with the request.
    /// </summary>
    private IBrowserFile? selectedImage;
    /// <summary>
    /// Image already stored for the product being edited; the photo picker shows it while no new
    /// file is picked.
    /// </summary>
    private string? currentImageUrl;
    /// <summary>
    /// Server validation errors keyed by field name, such as "Name", "Price" or "SaleChannels";
    /// each FieldError shows the entry for its own key.
    /// </summary>
    private Dictionary<string, string>? fieldErrors;
    private bool isSaving;
    /// <summary>
    /// Raised on every open. The side-dish multi-select uses it as its key, so it is rebuilt each
    /// time instead of keeping the last product's selection.
    /// </summary>
    private int formKey;

    private StockTracking stockTracking = StockTracking.None;
    private bool isLoadingStock;
    private List<RecipeEditor.RecipeRow> recipeRows = new();

    private bool formPizza;
    /// <summary>
    /// Whether the stored product had a pizza. It lets SavePizzaAsync remove the pizza when the
    /// switch is turned off, and skip the call when there never was one.
    /// </summary>
    private bool hadPizza;
    private PizzaEditor.PizzaForm pizzaForm = PizzaEditor.PizzaForm.New();

    /// <summary>
    /// With the pizza switch on, only channels that pass SellsPizza stay in the picker; SaveProduct
    /// also checks the selection against this list.
    /// </summary>
    private IReadOnlyList<SaleChannel> PickerChannels =>
        formPizza ? channels.Where(SaleChannelRules.SellsPizza).ToList() : channels;

    /// <summary>
    /// Leaves out stock items whose ProductId is the product being edited; in create mode editingId
    /// is null, so every item stays.
    /// </summary>
    private List<StockItemResponse> AvailableStockItems =>
        StockItems.Where(i => editingId is null || i.ProductId != editingId).ToList();

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Sequence numbers are fixed constants that rise in source order, so the renderer can
        // match frames between renders; new frames need numbers of their own that are not already
        // used.
        builder.OpenComponent<SfDialog>(0);
        builder.AddComponentParameter(1, "Width", "640px");
        builder.AddComponentParameter(2, "IsModal", true);
        builder.AddComponentParameter(3, "ShowCloseIcon", true);
        builder.AddComponentParameter(4, "Header", isEditing ? "Editar produto" : "Novo produto");
        builder.AddComponentParameter(5, "Visible", showModal);
        // Keeps showModal equal to the dialog's real state when the close icon or the overlay
        // hides it.
        builder.AddComponentParameter(6, "VisibleChanged", EventCallback.Factory.Create<bool>(this, value => showModal = value));
        builder.AddAttribute(7, "ChildContent", (RenderFragment)(templates =>
        {
            templates.OpenComponent<DialogTemplates>(8);
            templates.AddAttribute(9, "Content", (RenderFragment)BuildContent);
            // The footer is a separate fragment that uses its own sequence numbers, from 160
            // upward.
            templates.AddAttribute(159, "FooterTemplate", (RenderFragment)BuildFooter);
            templates.CloseComponent();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Renders the form. Each block is a label, an input bound to one field, and a FieldError for
    /// the matching server error key.
    /// </summary>
    private void BuildContent(RenderTreeBuilder content)
    {
        content.OpenElement(10, "div");
        content.AddAttribute(11, "class", "cg-form");

        content.OpenElement(12, "div");
        content.AddAttribute(13, "class", "ed-top");
        // The photo picker gets both the stored URL and the pending file, and the FileChanged
        // callback only stores the new file.
        content.OpenComponent<PhotoPicker>(14);
        content.AddComponentParameter(15, "CurrentUrl", currentImageUrl);
        content.AddComponentParameter(16, "File", selectedImage);
        content.AddComponentParameter(17, "FileChanged", EventCallback.Factory.Create<IBrowserFile>(this, value => selectedImage = value));
        content.CloseComponent();
        content.AddMarkupContent(18, "\r\n                    ");
        content.OpenElement(19, "div");
        content.AddAttribute(20, "class", "ed-fields");

        content.OpenElement(21, "div");
        content.AddAttribute(22, "class", "cg-field");
        content.AddMarkupContent(23, "<label>Nome</label>\r\n                            ");
        content.OpenComponent<SfTextBox>(24);
        content.AddComponentParameter(25, "Value", formName);
        content.AddComponentParameter(26, "ValueChanged", EventCallback.Factory.Create<string>(this, value => formName = value));
        content.AddComponentParameter(27, "ValueExpression", (Expression<Func<string>>)(() => formName));
        content.CloseComponent();
        content.AddMarkupContent(28, "\r\n                            ");
        content.OpenComponent<FieldError>(29);
        content.AddComponentParameter(30, "For", "Name");
        content.AddComponentParameter(31, "Errors", fieldErrors);
        content.CloseComponent();
        content.CloseElement();
        content.AddMarkupContent(32, "\r\n                        ");

        content.OpenElement(33, "div");
        content.AddAttribute(34, "class", "cg-field");
        content.AddMarkupContent(35, "<label>Descrição</label>\r\n                            ");
        content.OpenComponent<SfTextBox>(36);
        content.AddComponentParameter(37, "Multiline", true);
        content.AddComponentParameter(38, "Value", formDescription);
        content.AddComponentParameter(39, "ValueChanged", EventCallback.Factory.Create<string>(this, value => formDescription = value));
        content.AddComponentParameter(40, "ValueExpression", (Expression<Func<string?>>)(() => formDescription));
        content.CloseComponent();
        content.AddMarkupContent(41, "\r\n                            ");
        content.OpenComponent<FieldError>(42);
        content.AddComponentParameter(43, "For", "Description");
        content.AddComponentParameter(44, "Errors", fieldErrors);
        content.CloseComponent();
        content.CloseElement();

        content.CloseElement();
        content.CloseElement();
        content.AddMarkupContent(45, "\r\n                ");

        content.OpenElement(46, "div");
        content.AddAttribute(47, "class", "ed-row");
        content.OpenElement(48, "div");
        content.AddAttribute(49, "class", "cg-field");
        content.AddMarkupContent(50, "<label>Preço</label>");
        // A pizza has no price of its own: the box is disabled here, and SaveProduct replaces
        // formPrice with the lowest flavor price from pizzaForm.
        if (formPizza)
        {
            content.OpenComponent<SfTextBox>(51);
            content.AddComponentParameter(52, "Value", "Definido pela tabela de sabores");
            content.AddComponentParameter(53, "Enabled", false);
            content.CloseComponent();
        }
        else
        {
            content.OpenComponent<SfNumericTextBox<decimal>>(54);
            content.AddComponentParameter(55, "Format", "c2");
            content.AddComponentParameter(56, "Min", 0m);
            content.AddComponentParameter(57, "Value", formPrice);
            content.AddComponentParameter(58, "ValueChanged", EventCallback.Factory.Create<decimal>(this, value => formPrice = value));
            content.AddComponentParameter(59, "ValueExpression", (Expression<Func<decimal>>)(() => formPrice));
            content.CloseComponent();
        }
        content.OpenComponent<FieldError>(60);
        content.AddComponentParameter(61, "For", "Price");
        content.AddComponentParameter(62, "Errors", fieldErrors);
        content.CloseComponent();
        content.CloseElement();
        content.AddMarkupContent(63, "\r\n                    ");

        content.OpenElement(64, "div");
        content.AddAttribute(65, "class", "cg-field");
        content.AddMarkupContent(66, "<label>Categoria</label>\r\n                        ");
        // Guid.Empty means no category is chosen, and SaveProduct rejects it before any service
        // call.
        content.OpenComponent<SfDropDownList<Guid, CategoryResponse>>(67);
        content.AddComponentParameter(68, "DataSource", (IEnumerable<CategoryResponse>)Categories);
        content.AddComponentParameter(69, "Value", formCategoryId);
        content.AddComponentParameter(70, "ValueChanged", EventCallback.Factory.Create<Guid>(this, value => formCategoryId = value));
        content.AddComponentParameter(71, "ValueExpression", (Expression<Func<Guid>>)(() => formCategoryId));
        content.AddAttribute(72, "ChildContent", (RenderFragment)(settings =>
        {
            settings.OpenComponent<DropDownListFieldSettings>(73);
            settings.AddComponentParameter(74, "Text", "Name");
            settings.AddComponentParameter(75, "Value", "Id");
            settings.CloseComponent();
        }));
        content.CloseComponent();
        content.AddMarkupContent(76, "\r\n                        ");
        content.OpenComponent<FieldError>(77);
        content.AddComponentParameter(78, "For", "CategoryId");
        content.AddComponentParameter(79, "Errors", fieldErrors);
        content.CloseComponent();
        content.CloseElement();
        content.CloseElement();
        content.AddMarkupContent(80, "\r\n                ");

        content.OpenElement(81, "div");
        content.AddAttribute(82, "class", "ed-switch");
        content.AddMarkupContent(83, "<span>Cobrar meio a meio (pizza)</span>\r\n                    ");
        // Switching this on also changes the price box, shows the pizza section and narrows
        // PickerChannels at the next render.
        content.OpenComponent<SfSwitch<bool>>(84);
        content.AddComponentParameter(85, "Checked", formPizza);
        content.AddComponentParameter(86, "CheckedChanged", EventCallback.Factory.Create<bool>(this, value => formPizza = value));
        content.AddComponentParameter(87, "CheckedExpression", (Expression<Func<bool>>)(() => formPizza));
        content.CloseComponent();
        content.CloseElement();

        if (formPizza)
        {
            content.OpenElement(88, "section");
            content.AddAttribute(89, "class", "ed-section");
            content.AddMarkupContent(90, "<h3 class=\"ed-section-title\">Configuração da pizza</h3>\r\n                        ");
            content.OpenComponent<PizzaEditor>(91);
            content.AddComponentParameter(92, "Form", pizzaForm);
            // True only when iFood is connected and iFood is among the product's selected
            // channels; for example, with iFood connected but unchecked it is false.
            content.AddComponentParameter(93, "SellsOnIFood", IFoodConnected && SaleChannelRules.Sells(formChannels, SaleChannel.IFood));
            content.CloseComponent();
            content.CloseElement();
        }

        content.OpenElement(94, "div");
        content.AddAttribute(95, "class", "cg-field");
        content.AddMarkupContent(96, "<label>Complementos</label>\r\n                    ");
        // Only side dishes with no PizzaPart are kept in this selection, because OpenEditAsync
        // filters out the rest when it loads a product.
        content.OpenComponent<SfMultiSelect<List<Guid>, SideDishResponse>>(97);
        content.AddComponentParameter(98, "DataSource", (IEnumerable<SideDishResponse>)SideDishes);
        content.AddComponentParameter(99, "Mode", VisualMode.Box);
        content.AddComponentParameter(100, "Value", selectedSideDishIds);
        content.AddComponentParameter(101, "ValueChanged", EventCallback.Factory.Create<List<Guid>>(this, value => selectedSideDishIds = value));
        content.AddComponentParameter(102, "ValueExpression", (Expression<Func<List<Guid>>>)(() => selectedSideDishIds));
        content.AddAttribute(103, "ChildContent", (RenderFragment)(settings =>
        {
            settings.OpenComponent<MultiSelectFieldSettings>(104);
            settings.AddComponentParameter(105, "Text", "Name");
            settings.AddComponentParameter(106, "Value", "Id");
            settings.CloseComponent();
        }));
        // Uses formKey as the key, so a new open gives a fresh component instead of reusing the
        // old one's inner state.
        content.SetKey($"sd-{formKey}");
        content.CloseComponent();
        content.AddMarkupContent(107, "\r\n                    ");
        content.OpenComponent<FieldError>(108);
        content.AddComponentParameter(109, "For", "SideDish");
        content.AddComponentParameter(110, "Errors", fieldErrors);
        content.CloseComponent();
        content.CloseElement();
        content.AddMarkupContent(111, "\r\n\r\n                ");

        content.OpenElement(112, "section");
        content.AddAttribute(113, "class", "ed-section");
        content.AddMarkupContent(114, "<h3 class=\"ed-section-title\">Onde vende</h3>\r\n                    ");
        content.OpenComponent<ChannelPicker>(115);
        // The picker reports each checkbox as a (channel, checked) tuple, and SetChannel turns it
        // into a bit change.
        content.AddComponentParameter(116, "Value", formChannels);
        content.AddComponentParameter(117, "Channels", PickerChannels);
        content.AddComponentParameter(118, "OnToggle", EventCallback.Factory.Create<(SaleChannel, bool)>(this, change => SetChannel(change.Item1, change.Item2)));
        content.CloseComponent();
        content.AddMarkupContent(119, "\r\n                    ");
        content.OpenComponent<FieldError>(120);
        content.AddComponentParameter(121, "For", "SaleChannels");
        content.AddComponentParameter(122, "Errors", fieldErrors);
        content.CloseComponent();
        content.CloseElement();
        content.AddMarkupContent(123, "\r\n\r\n                ");

        content.OpenElement(124, "section");
        content.AddAttribute(125, "class", "ed-section");
        content.AddMarkupContent(126, "<h3 class=\"ed-section-title\">Preparo e horário</h3>\r\n                    ");
        content.OpenElement(127, "div");
        content.AddAttribute(128, "class", "ed-switch");
        content.AddMarkupContent(129, "<span>Vai para a cozinha</span>\r\n                        ");
        content.OpenComponent<SfSwitch<bool>>(130);
        content.AddComponentParameter(131, "Checked", formSendToKitchen);
        content.AddComponentParameter(132, "CheckedChanged", EventCallback.Factory.Create<bool>(this, value => formSendToKitchen = value));
        content.AddComponentParameter(133, "CheckedExpression", (Expression<Func<bool>>)(() => formSendToKitchen));
        content.CloseComponent();
        content.CloseElement();
        content.AddMarkupContent(134, "\r\n                    ");
        content.OpenElement(135, "div");
        content.AddAttribute(136, "class", "ed-switch");
        content.AddMarkupContent(137, "<span>Vender só em horários definidos</span>\r\n                        ");
        content.OpenComponent<SfSwitch<bool>>(138);
        content.AddComponentParameter(139, "Checked", formLimitSaleHours);
        content.AddComponentParameter(140, "CheckedChanged", EventCallback.Factory.Create<bool>(this, value => formLimitSaleHours = value));
        content.AddComponentParameter(141, "CheckedExpression", (Expression<Func<bool>>)(() => formLimitSaleHours));
        content.CloseComponent();
        content.CloseElement();
        // The hours editor is rendered only while the switch is on, but saleHoursForm keeps its
        // rows when the switch is turned off.
        if (formLimitSaleHours)
        {
            content.OpenComponent<OpeningHoursEditor>(142);
            content.AddComponentParameter(143, "Form", saleHoursForm);
            content.CloseComponent();
        }
        content.CloseElement();
        content.AddMarkupContent(144, "\r\n\r\n                ");

        content.OpenElement(145, "section");
        content.AddAttribute(146, "class", "ed-section");
        content.AddMarkupContent(147, "<h3 class=\"ed-section-title\">Estoque</h3>");
        // While OpenEditAsync is loading stock, a spinner takes the place of the tracking choice,
        // so a half-loaded recipe cannot be changed.
        if (isLoadingStock)
        {
            content.OpenComponent<SfSpinner>(148);
            content.AddComponentParameter(149, "Visible", true);
            content.AddComponentParameter(150, "Size", "20");
            content.CloseComponent();
        }
        else
        {
            // AllLabel is null, so there is no "all" entry and the user picks one of the product
            // tracking modes.
            content.OpenComponent<PanelFilters<StockTracking>>(151);
            content.AddComponentParameter(152, "Items", StockTrackingOptions.Product);
            content.AddComponentParameter(153, "Selected", (StockTracking?)stockTracking);
            content.AddComponentParameter(154, "AllLabel", (string?)null);
            content.AddComponentParameter(155, "OnSelect", EventCallback.Factory.Create<StockTracking?>(this, SetTracking));
            content.CloseComponent();
            // The recipe grid is shown only in Recipe mode, but recipeRows keep their values if
            // the user switches to another mode and back.
            if (stockTracking == StockTracking.Recipe)
            {
                content.OpenComponent<RecipeEditor>(156);
                content.AddComponentParameter(157, "Rows", recipeRows);
                content.AddComponentParameter(158, "Items", AvailableStockItems);
                content.CloseComponent();
            }
        }
        content.CloseElement();

        content.CloseElement();
    }

    /// <summary>
    /// Excluir appears only in edit mode. Excluir and Salvar are disabled while isSaving is set,
    /// and Cancelar stays active.
    /// </summary>
    private void BuildFooter(RenderTreeBuilder footer)
    {
        if (isEditing)
        {
            footer.OpenComponent<SfButton>(160);
            footer.AddComponentParameter(161, "CssClass", "e-flat e-danger cg-delete");
            footer.AddComponentParameter(162, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, DeleteAsync));
            footer.AddComponentParameter(163, "Disabled", isSaving);
            footer.AddAttribute(164, "ChildContent", (RenderFragment)(label => label.AddContent(165, "Excluir")));
            footer.CloseComponent();
        }
        footer.OpenComponent<SfButton>(166);
        footer.AddComponentParameter(167, "CssClass", "e-flat");
        footer.AddComponentParameter(168, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Close));
        footer.AddAttribute(169, "ChildContent", (RenderFragment)(label => label.AddContent(170, "Cancelar")));
        footer.CloseComponent();
        footer.AddMarkupContent(171, "\r\n            ");
        footer.OpenComponent<SfButton>(172);
        footer.AddComponentParameter(173, "CssClass", "e-primary");
        footer.AddComponentParameter(174, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, SaveProduct));
        footer.AddComponentParameter(175, "Disabled", isSaving);
        footer.AddAttribute(176, "ChildContent", (RenderFragment)(label => label.AddContent(177, isSaving ? "Salvando..." : "Salvar")));
        footer.CloseComponent();
    }

    /// <summary>
    /// Resets the form for a new product. categoryId, when given, preselects that category, and
    /// otherwise the dropdown starts empty.
    /// </summary>
    public void OpenNew(Guid? categoryId = null)
    {
        formKey++;
        isEditing = false;
        editingId = null;
        isLoadingStock = false;
        formName = string.Empty;
        formDescription = null;
        formPrice = 0;
        formCategoryId = categoryId ?? Guid.Empty;
        formSendToKitchen = false;
        formChannels = SaleChannel.All;
        // With no product, the channel list depends only on which integrations are connected.
        channels = SaleChannelDisplay.Available(null, IFoodConnected, Food99Connected);
        formLimitSaleHours = false;
        saleHoursForm = OpeningHoursEditor.OpeningHoursForm.From(Array.Empty<OpeningShiftResponse>());
        selectedSideDishIds = new List<Guid>();
        selectedImage = null;
        currentImageUrl = null;
        fieldErrors = null;
        stockTracking = StockTracking.None;
        recipeRows = new List<RecipeEditor.RecipeRow>();
        formPizza = false;
        hadPizza = false;
        pizzaForm = PizzaEditor.PizzaForm.New();
        showModal = true;

        // Called from outside the render cycle by the parent, so the component must ask to render
        // itself.
        StateHasChanged();
    }

    /// <summary>
    /// Fills the form from the product, then awaits the stock load. LoadProductStock renders first,
    /// so the dialog appears with a spinner before the load ends.
    /// </summary>
    public async Task OpenEditAsync(ProductResponse product)
    {
        formKey++;
        isEditing = true;
        editingId = product.Id;
        editingActive = product.Active;
        formName = product.Name ?? string.Empty;
        formDescription = product.Description;
        formPrice = product.Price;
        formCategoryId = product.Category?.Id ?? Guid.Empty;
        formSendToKitchen = product.SendToKitchen;
        formChannels = product.SaleChannels;
        channels = SaleChannelDisplay.Available(product, IFoodConnected, Food99Connected);
        // Any stored sale shift turns the switch on; a null or empty list leaves it off.
        formLimitSaleHours = product.SaleHours is { Count: > 0 };
        saleHoursForm = OpeningHoursEditor.OpeningHoursForm.From(product.SaleHours ?? new List<OpeningShiftResponse>());
        // Side dishes that have a PizzaPart are left out of the multi-select. A null list becomes
        // an empty selection.
        selectedSideDishIds = product.SideDishes?.Where(s => s.PizzaPart == null).Select(s => s.Id).ToList() ?? new List<Guid>();
        currentImageUrl = product.ImageUrl;
        selectedImage = null;
        fieldErrors = null;
        stockTracking = StockTracking.None;
        recipeRows = new List<RecipeEditor.RecipeRow>();
        formPizza = product.Pizza is not null;
        hadPizza = formPizza;
        // Built from the product even when it has no pizza, so turning the switch on starts from
        // that data.
        pizzaForm = PizzaEditor.PizzaForm.From(product);
        showModal = true;

        await LoadProductStock(product.Id);
    }

    /// <summary>
    /// Sets the stock section from the stock service. It runs only from OpenEditAsync, after
    /// editingId has been set to productId.
    /// </summary>
    private async Task LoadProductStock(Guid productId)
    {
        isLoadingStock = true;
        StateHasChanged();

        var stock = await StockService.GetProductStockAsync(productId);
        if (editingId != productId) return; // o usuário abriu outro produto enquanto carregava

        recipeRows = RecipeEditor.From(stock?.Recipe);
        // Resale comes first, then Recipe if any row has a stock item, then None. For example,
        // TrackResale true with two recipe rows gives Resale, and a null result gives None.
        stockTracking = stock?.TrackResale == true ? StockTracking.Resale
            : recipeRows.Any(r => r.StockItemId is not null) ? StockTracking.Recipe
            : StockTracking.None;
        isLoadingStock = false;
        StateHasChanged();
    }

    /// <summary>
    /// Asks for confirmation and deletes the product being edited. Does nothing in create mode or
    /// while another save or delete is running.
    /// </summary>
    private async Task DeleteAsync()
    {
        if (isSaving || editingId is not { } id) return;

        // Set before the confirmation prompt, so a second click during the prompt returns at the
        // guard above.
        isSaving = true;
        try
        {
            var confirmed = await Toast.ConfirmAsync(
                $"Excluir \"{formName}\"?", null, "Confirmar", "Cancelar");

            if (!confirmed)
                return;

            // A failed delete shows the server message and leaves the dialog open on the same
            // product.
            var result = await ProductService.DeleteAsync(id);

            if (!result.Success)
            {
                Toast.Error(result.ErrorMessage ?? "Não foi possível concluir a operação.");
                return;
            }

            // Closes first, then lets the parent reload, then posts the menu notice.
            Close();
            await OnSaved.InvokeAsync();
            MenuLink.NotifyUpdated("Produto excluído.");
        }
        finally
        {
            // Runs on every exit, including a cancelled confirmation, so the buttons are enabled
            // again.
            isSaving = false;
        }
    }

    /// <summary>
    /// Clears only the visibility and image state; the other fields stay until the next OpenNew or
    /// OpenEditAsync resets them.
    /// </summary>
    private void Close()
    {
        showModal = false;
        selectedImage = null;
        currentImageUrl = null;
    }

    /// <summary>
    /// Checks run in this order: name, pizza price, price, category, channels, recipe. The first
    /// one that fails shows a warning and stops, with no service call.
    /// </summary>
    private async Task SaveProduct()
    {
        if (isSaving) return;

        if (string.IsNullOrWhiteSpace(formName))
        {
            Toast.Warning("O nome do produto é obrigatório.");
            return;
        }

        if (formPizza)
        {
            // Pizza não tem preço próprio: usa o da tabela de sabores.
            if (pizzaForm.FromPrice is not { } pizzaPrice || pizzaPrice <= 0)
            {
                Toast.Warning("Informe o preço de pelo menos 1 sabor.");
                return;
            }

            // For example, if the cheapest flavor costs 39.90, formPrice becomes 39.90. The
            // channels are narrowed here with ForPizza, and the form keeps the narrowed value even
            // if a later step fails.
            formPrice = pizzaPrice;
            formChannels = SaleChannelRules.ForPizza(formChannels);
        }

        // In practice only ordinary products can fail this, since a pizza's price was checked
        // above.
        if (formPrice <= 0)
        {
            Toast.Warning("O preço deve ser maior que zero.");
            return;
        }

        if (formCategoryId == Guid.Empty)
        {
            Toast.Warning("Selecione uma categoria.");
            return;
        }

        // The flags must pass IsValid and include at least one channel the picker offers. Bits for
        // channels that are not offered do not count.
        if (!SaleChannelRules.IsValid(formChannels)
            || !PickerChannels.Any(channel => SaleChannelRules.Sells(formChannels, channel)))
        {
            Toast.Warning("Escolha pelo menos um canal de venda.");
            return;
        }

        if (stockTracking == StockTracking.Recipe)
        {
            var problem = RecipeEditor.Problem(recipeRows);
            if (problem is not null)
            {
                Toast.Warning(problem);
                return;
            }
        }

        // Rendered before the first await, so the button shows "Salvando..." and old field errors
        // go away during the request.
        isSaving = true;
        fieldErrors = null;
        StateHasChanged();

        // Read now because SavePizzaAsync can set isEditing to true.
        var wasEditing = isEditing;

        try
        {
            ApiResult<ProductResponse> result;

            // editingActive goes back unchanged. An empty side-dish list is sent as null.
            if (isEditing && editingId.HasValue)
            {
                var request = new UpdateProductRequest(
                    formName,
                    formDescription ?? string.Empty,
                    formPrice,
                    editingActive,
                    null,
                    formCategoryId,
                    selectedSideDishIds?.Count > 0 ? selectedSideDishIds : null,
                    formSendToKitchen,
                    formChannels);

                result = await ProductService.UpdateAsync(editingId.Value, request, selectedImage);
            }
            else
            {
                var request = new CreateProductRequest(
                    formName,
                    formDescription ?? string.Empty,
                    formPrice,
                    null,
                    formCategoryId,
                    selectedSideDishIds?.Count > 0 ? selectedSideDishIds : null,
                    formSendToKitchen,
                    formChannels);

                result = await ProductService.CreateAsync(request, selectedImage);
            }

            // The dialog stays open with the field errors shown next to their inputs; no follow-up
            // step runs.
            if (!result.Success)
            {
                Toast.Error(result.ErrorMessage ?? "Não foi possível concluir a operação.");
                fieldErrors = result.FieldErrors;
                return;
            }

            // If the response has no data, the pizza, stock and hours steps are skipped, but the
            // dialog still closes as a success.
            ProductResponse? saved = result.Data;

            if (saved is not null)
            {
                // Avisos de integração vêm no corpo, não no status: salvar funcionou, o iFood deu problema.
                if (saved.IntegrationWarning is { } warning)
                    Toast.Warning(warning);

                // A pizza failure stops here, and SavePizzaAsync has already switched the form to
                // edit mode so the user can retry.
                if (!await SavePizzaAsync(saved))
                    return;

                // Always sent. In None mode an empty recipe and a false resale flag clear any
                // earlier stock setup; Resale sends only the flag.
                var stockResult = await StockService.SaveProductStockAsync(saved.Id, new SaveProductStockRequest(
                    stockTracking == StockTracking.Recipe ? RecipeEditor.ToRequest(recipeRows) : new List<RecipeLineRequest>(),
                    stockTracking == StockTracking.Resale));

                // A stock failure is only a warning; the hours are still saved and the dialog
                // closes.
                if (!stockResult.Success)
                    Toast.Warning("Produto salvo, mas a ficha técnica não: " + stockResult.ErrorMessage);

                // An empty list when the switch is off clears any hours stored before.
                var hoursResult = await ProductService.UpdateSaleHoursAsync(
                    saved.Id,
                    new UpdateSaleHoursRequest(formLimitSaleHours ? saleHoursForm.ToRequest() : new List<OpeningShiftRequest>()));

                // An integration warning from the hours call is shown only when the product save
                // gave none, so the user sees at most one of the two.
                if (!hoursResult.Success)
                    Toast.Warning("Produto salvo, mas o horário de venda não: " + hoursResult.ErrorMessage);
                else if (hoursResult.Data?.IntegrationWarning is { } hoursWarning && saved.IntegrationWarning is null)
                    Toast.Warning(hoursWarning);
            }

            // Reached after a full save, and also after partial stock or hours failures, which
            // were only warnings.
            Close();
            await OnSaved.InvokeAsync();
            MenuLink.NotifyUpdated(wasEditing ? "Produto atualizado." : "Produto criado.");
        }
        catch (Exception ex)
        {
            // Any exception keeps the dialog open with the entered values and shows the error
            // text.
            Toast.Error("Erro ao salvar produto. " + ErrorText.Of(ex));
        }
        finally
        {
            // Always clears the flag and renders, so the buttons come back after success, failure
            // or an exception.
            isSaving = false;
            StateHasChanged();
        }
    }

    /// <summary>
    /// Grava a pizza do produto. Devolve <c>false</c> se a pizza falhou.
    /// </summary>
    private async Task<bool> SavePizzaAsync(ProductResponse saved)
    {
        // The switch is off and there was no pizza before, so there is nothing to save or remove.
        if (!formPizza && !hadPizza)
            return true;

        // Flavors with a changed photo are collected before the call, because pizzaForm is
        // replaced by the server's version after a successful save.
        var photos = formPizza
            ? pizzaForm.Flavors.Where(f => f.PhotoChanged).ToList()
            : new List<PizzaEditor.OptionRow>();

        // Switch on saves the whole pizza setup; switch off with a stored pizza removes it.
        var result = formPizza
            ? await ProductService.SavePizzaAsync(saved.Id, pizzaForm.ToRequest())
            : await ProductService.RemovePizzaAsync(saved.Id);

        if (result.Success)
        {
            // Updated right away, so that after removing the pizza a later save with the switch
            // off makes no call.
            hadPizza = formPizza;

            // Photos are sent only after the pizza itself has saved; a failed photo only gives a
            // warning.
            await SaveFlavorPhotosAsync(photos);

            // Rebuilt from the server's reply; after a removal it goes back to an empty form.
            if (result.Data is not null)
                pizzaForm = formPizza ? PizzaEditor.PizzaForm.From(result.Data) : PizzaEditor.PizzaForm.New();

            if (result.Data?.IntegrationWarning is { } warning && saved.IntegrationWarning is null)
                Toast.Warning(warning);

            return true;
        }

        // O produto já foi criado, então o que resta é abri-lo para editar a pizza.
        isEditing = true;
        // Puts the form in edit mode on the saved product, so a retry updates it instead of
        // creating a copy; the Active value comes from the server's reply.
        editingId = saved.Id;
        editingActive = saved.Active;
        fieldErrors = result.FieldErrors;
        Toast.Error("Produto salvo, mas a pizza não: " + result.ErrorMessage);
        await OnSaved.InvokeAsync();
        // false makes SaveProduct stop without the stock and hours steps and without closing the
        // dialog.
        return false;
    }

    /// <summary>
    /// Troca ou remove a foto de cada sabor alterado. Falha em uma foto não aborta a pizza.
    /// </summary>
    private async Task SaveFlavorPhotosAsync(List<PizzaEditor.OptionRow> flavors)
    {
        // Each flavor is handled on its own: a failure shows a warning for that flavor and the
        // loop goes on.
        foreach (var flavor in flavors)
        {
            // A new file is uploaded; a changed flavor with no new file has its photo removed.
            var result = flavor.NewImage is { } image
                ? await ItemService.UpdateImageAsync(flavor.Id!.Value, image)
                : await ItemService.RemoveImageAsync(flavor.Id!.Value);

            if (!result.Success)
                Toast.Warning($"Pizza salva, mas a foto de {flavor.Name} não: " + result.ErrorMessage);
        }
    }

    private void SetChannel(SaleChannel channel, bool sells)
    {
        // For example, with iFood and one other channel set, unchecking the other channel clears
        // its bit and leaves only iFood.
        formChannels = sells ? formChannels | channel : formChannels & ~channel;
    }

    /// <summary>
    /// Called by the tracking filter; a null choice is ignored and the mode stays as it was.
    /// </summary>
    private void SetTracking(StockTracking? tracking)
    {
        if (tracking is not { } chosen) return;
        stockTracking = chosen;
        // Switching from Resale to another mode does not turn the kitchen flag back on.
        if (chosen == StockTracking.Resale) formSendToKitchen = false; // revenda não passa pela cozinha
    }
}
