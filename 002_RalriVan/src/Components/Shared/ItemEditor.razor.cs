/*
 * A Blazor modal for creating or editing a complement: it holds the name, extra price, active
 * flag, a pending photo change and a stock mode with its recipe rows. The parent calls OpenNew or
 * OpenEditAsync, which reset the form state and show the dialog; the edit path then loads the
 * saved recipe asynchronously. SaveItem checks the form locally, then creates or updates the item.
 * After that it applies the photo change, saves the recipe, closes the modal, invokes OnSaved and
 * announces the change through MenuLink. DeleteAsync shares the isSaving flag with SaveItem, so
 * only one of the two runs at a time.
 */
using System.Linq.Expressions;
using RalriVan.Components.Pages.Stock;
using RalriVan.Models;
using RalriVan.Services.Item.Interfaces;
using RalriVan.Services.Menu;
using RalriVan.Services.Notification.Interfaces;
using RalriVan.Services.Stock.Interfaces;
using RalriVan.Shared.Models.Item;
using RalriVan.Shared.Models.Stock;
using RalriVan.Utilities;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Syncfusion.Blazor.Buttons;
using Syncfusion.Blazor.Inputs;
using Syncfusion.Blazor.Popups;
using Syncfusion.Blazor.Spinner;

namespace RalriVan.Components.Shared;

/// <summary>
/// Modal de cadastro/edição de um complemento (acompanhamento/extra): nome, preço adicional,
/// foto e o estoque, que pode ser controlado por uma ficha técnica ou não ser contado (o padrão).
/// Os erros de validação vêm do back.
/// </summary>
public class ItemEditor : ComponentBase
{
    /// <summary>
    /// MenuLink is only used to announce a finished save or delete, after OnSaved has been awaited.
    /// </summary>
    [Inject] private IMenuLinkService MenuLink { get; set; } = default!;
    [Inject] private IToastService Toast { get; set; } = default!;
    [Inject] private IStockService StockService { get; set; } = default!;
    [Inject] private IItemService ItemService { get; set; } = default!;

    /// <summary>Insumos para o vínculo do complemento — carregados pela página pai.</summary>
    [Parameter, EditorRequired] public List<StockItemResponse> StockItems { get; set; } = new();

    /// <summary>Avisa a página que um complemento foi criado ou alterado, para ela recarregar.</summary>
    [Parameter] public EventCallback OnSaved { get; set; }

    /// <summary>
    /// Bound two-way to the dialog's Visible parameter, so closing through the close icon flips it
    /// without running Close.
    /// </summary>
    private bool showModal;
    private bool isEditing;
    /// <summary>
    /// Besides choosing update over create, this acts as a token: OpenEditAsync compares it after
    /// its await, and DeleteAsync refuses to run while it is null.
    /// </summary>
    private Guid? editingId;

    private string formName = string.Empty;
    private decimal formPrice;
    private bool formActive = true;

    /// <summary>
    /// These three fields hold a photo change that is not yet applied; SaveImageAsync applies it
    /// only after the item itself is saved.
    /// </summary>
    private IBrowserFile? selectedImage;
    private string? currentImageUrl;
    private bool removeImage;

    /// <summary>
    /// Keyed by field name ("Name", "Price") as passed to each FieldError; null means there are no
    /// errors to show.
    /// </summary>
    private Dictionary<string, string>? fieldErrors;
    private bool isSaving;

    /// <summary>A ficha técnica do complemento.</summary>
    private List<RecipeEditor.RecipeRow> recipeRows = new();
    /// <summary>
    /// While true, the stock section shows a spinner instead of the mode picker and recipe editor.
    /// </summary>
    private bool isLoadingStock;
    /// <summary>
    /// None means stock is not counted; Recipe means the recipe rows drive it.
    /// </summary>
    private StockTracking stockTracking = StockTracking.None;

    /// <summary>Abre o modal de criação.</summary>
    public void OpenNew()
    {
        // Resetting the loading flag and the id also handles an edit load that is still pending:
        // its result no longer matches editingId and is dropped.
        isEditing = false;
        editingId = null;
        isLoadingStock = false;
        formName = string.Empty;
        formPrice = 0;
        formActive = true;
        ResetImage(null);
        fieldErrors = null;
        recipeRows = new();
        stockTracking = StockTracking.None;
        showModal = true;
        // This is needed because the method is called by the parent, outside this component's own
        // event handlers, which Blazor would otherwise re-render after.
        StateHasChanged();
    }

    /// <summary>Abre o modal para editar.</summary>
    public async Task OpenEditAsync(ItemResponse item)
    {
        isEditing = true;
        editingId = item.Id;
        formName = item.Name ?? string.Empty;
        formPrice = item.Price;
        formActive = item.Active;
        ResetImage(item.ImageUrl);
        fieldErrors = null;
        recipeRows = new();
        stockTracking = StockTracking.None;
        showModal = true;
        isLoadingStock = true;
        // This first render shows the dialog at once, with a spinner in the stock section, before
        // the recipe request returns.
        StateHasChanged();

        var recipe = await StockService.GetOptionRecipeAsync(item.Id);

        // Se outro complemento foi aberto no intervalo, o resultado é descartado.
        if (editingId != item.Id) return;

        recipeRows = RecipeEditor.From(recipe);
        // Recipe mode is chosen only if at least one loaded row is linked to a stock item; for
        // example, rows whose StockItemId is all null open in None mode.
        stockTracking = recipeRows.Any(r => r.StockItemId is not null) ? StockTracking.Recipe : StockTracking.None;
        isLoadingStock = false;
        StateHasChanged();
    }

    /// <summary>Confirma e exclui o complemento em edição.</summary>
    private async Task DeleteAsync()
    {
        // The property pattern also binds the id, so delete only proceeds in edit mode and not
        // while a save or delete is running.
        if (isSaving || editingId is not { } id) return;

        isSaving = true;
        try
        {
            // The confirmation is awaited while isSaving is already true, so the Delete and Save
            // buttons stay disabled; on cancel, finally clears the flag.
            var ok = await Toast.ConfirmAsync($"Excluir o complemento \"{formName}\"?", null, "Confirmar", "Cancelar");
            if (!ok) return;

            var result = await ItemService.DeleteAsync(id);
            if (!result.Success)
            {
                Toast.Error(result.ErrorMessage ?? "Não foi possível excluir o complemento.");
                return;
            }

            // The modal closes first, then the parent reloads, and only then is the change
            // announced.
            Close();
            await OnSaved.InvokeAsync();
            MenuLink.NotifyUpdated("Complemento excluído.");
        }
        finally
        {
            isSaving = false;
        }
    }

    private void Close()
    {
        // Resetting the image here keeps a discarded photo pick from carrying over to the next
        // opening; the other fields are reset by the Open methods.
        showModal = false;
        ResetImage(null);
    }

    // ------------------------------ foto ------------------------------

    /// <summary>Volta o estado da foto para o da foto salva (ou para nenhuma).</summary>
    private void ResetImage(string? url)
    {
        selectedImage = null;
        currentImageUrl = url;
        removeImage = false;
    }

    private void RemoveImage()
    {
        // selectedImage is left as it is, so if a file was also picked, SaveImageAsync uploads
        // that file instead of removing the photo.
        currentImageUrl = null;
        removeImage = true;
    }

    /// <summary>
    /// Envia o formulário e, depois, a foto e a ficha técnica do complemento salvo.
    /// Os erros de campo são atribuídos a cada input.
    /// </summary>
    private async Task SaveItem()
    {
        if (isSaving) return;

        // These checks run before any request, so a blank or whitespace name, or invalid recipe
        // rows, never reach the service; rows are only checked in Recipe mode.
        if (string.IsNullOrWhiteSpace(formName))
        {
            Toast.Warning("O nome do complemento é obrigatório.");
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

        isSaving = true;
        fieldErrors = null;
        // This renders the disabled "Salvando..." button before the first await.
        StateHasChanged();

        try
        {
            var wasEditing = isEditing && editingId.HasValue;

            ApiResult<ItemResponse> result;
            // Only the update request carries formActive; the create request sends just the name
            // and price.
            if (isEditing && editingId.HasValue)
            {
                var request = new UpdateItemRequest(formName, formActive, formPrice);
                result = await ItemService.UpdateAsync(editingId.Value, request);
            }
            else
            {
                var request = new CreateItemRequest(formName, formPrice);
                result = await ItemService.CreateAsync(request);
            }

            // On failure the modal stays open, and the returned field errors appear under the
            // matching inputs.
            if (!result.Success)
            {
                Toast.Error(result.ErrorMessage ?? "Não foi possível salvar o complemento.");
                fieldErrors = result.FieldErrors;
                return;
            }

            // The photo and recipe steps need the saved item's id, which for a new item is only
            // known from the response, so both are skipped when Data is null.
            var saved = result.Data;
            if (saved is not null)
            {
                // A failed photo or recipe save only raises a warning; the item is already saved,
                // and the modal still closes.
                var imageError = await SaveImageAsync(saved.Id);
                if (imageError is not null)
                    Toast.Warning($"Complemento salvo, mas a foto não: {imageError}");

                // In None mode an empty line list is still sent, instead of skipping the call.
                var stockResult = await StockService.SaveOptionRecipeAsync(saved.Id,
                    new SaveRecipeRequest(stockTracking == StockTracking.Recipe
                        ? RecipeEditor.ToRequest(recipeRows)
                        : new List<RecipeLineRequest>()));

                if (!stockResult.Success)
                    Toast.Warning($"Complemento salvo, mas a ficha técnica não: {stockResult.ErrorMessage}");
            }

            Close();
            await OnSaved.InvokeAsync();
            MenuLink.NotifyUpdated(wasEditing ? "Complemento atualizado." : "Complemento criado.");
        }
        finally
        {
            // This runs on every exit, including the early return on failure and exceptions, so
            // the buttons are always re-enabled.
            isSaving = false;
            StateHasChanged();
        }
    }

    private void SetTracking(StockTracking? tracking)
    {
        // A null selection from the filter is ignored, so stockTracking always keeps a concrete
        // mode.
        if (tracking is not null) stockTracking = tracking.Value;
    }

    /// <summary>Aplica o que foi feito na foto. Retorna a mensagem do erro, ou null.</summary>
    private async Task<string?> SaveImageAsync(Guid itemId)
    {
        // A newly picked file wins over a removal request; with neither set, nothing is sent and
        // null is returned.
        if (selectedImage is not null)
        {
            var result = await ItemService.UpdateImageAsync(itemId, selectedImage);
            return result.Success ? null : result.ErrorMessage;
        }

        if (removeImage)
        {
            var result = await ItemService.RemoveImageAsync(itemId);
            return result.Success ? null : result.ErrorMessage;
        }

        return null;
    }

    // ------------------------------ layout ------------------------------

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // The sequence numbers are fixed literals for each call site, as Blazor's diffing expects,
        // and stay the same across the conditional branches below.
        builder.OpenComponent<SfDialog>(0);
        builder.AddComponentParameter(1, "Width", "560px");
        builder.AddComponentParameter(2, "IsModal", true);
        builder.AddComponentParameter(3, "ShowCloseIcon", true);
        builder.AddComponentParameter(4, "Header", isEditing ? "Editar complemento" : "Novo complemento");
        builder.AddComponentParameter(5, "Visible", showModal);
        // This keeps showModal in step when the dialog closes itself, so the next render does not
        // pass a stale true.
        builder.AddComponentParameter(6, "VisibleChanged",
            EventCallback.Factory.Create<bool>(this, value => showModal = value));
        builder.AddAttribute(7, "ChildContent", (RenderFragment)(dialog =>
        {
            dialog.OpenComponent<DialogTemplates>(8);
            dialog.AddAttribute(9, "Content", (RenderFragment)BuildContent);
            // 62 sits between the content's last sequence (61) and the footer's first (63).
            dialog.AddAttribute(62, "FooterTemplate", (RenderFragment)BuildFooter);
            dialog.CloseComponent();
        }));
        builder.CloseComponent();
    }

    private void BuildContent(RenderTreeBuilder builder)
    {
        builder.OpenElement(10, "div");
        builder.AddAttribute(11, "class", "cg-form");

        builder.OpenElement(12, "div");
        builder.AddAttribute(13, "class", "ed-top");

        builder.OpenComponent<PhotoPicker>(14);
        // PhotoPicker shows the saved photo's URL, and it reports a new file through FileChanged
        // and a removal through RemoveImage.
        builder.AddComponentParameter(15, "CurrentUrl", currentImageUrl);
        builder.AddComponentParameter(16, "OnRemove", EventCallback.Factory.Create(this, RemoveImage));
        builder.AddComponentParameter(17, "File", selectedImage);
        builder.AddComponentParameter(18, "FileChanged",
            EventCallback.Factory.Create<IBrowserFile>(this, file => selectedImage = file));
        builder.CloseComponent();
        builder.AddMarkupContent(19, "\n");

        builder.OpenElement(20, "div");
        builder.AddAttribute(21, "class", "ed-fields");

        builder.OpenElement(22, "div");
        builder.AddAttribute(23, "class", "cg-field");
        builder.AddMarkupContent(24, "<label>Nome</label>\n");
        builder.OpenComponent<SfTextBox>(25);
        builder.AddComponentParameter(26, "Value", formName);
        builder.AddComponentParameter(27, "ValueChanged",
            EventCallback.Factory.Create<string>(this, value => formName = value));
        // ValueExpression is passed along with Value and ValueChanged, the same trio that
        // @bind-Value would produce.
        builder.AddComponentParameter(28, "ValueExpression", (Expression<Func<string>>)(() => formName));
        builder.CloseComponent();
        builder.AddMarkupContent(29, "\n");
        builder.OpenComponent<FieldError>(30);
        builder.AddComponentParameter(31, "For", "Name");
        builder.AddComponentParameter(32, "Errors", fieldErrors);
        builder.CloseComponent();
        builder.CloseElement();
        builder.AddMarkupContent(33, "\n");

        builder.OpenElement(34, "div");
        builder.AddAttribute(35, "class", "cg-field");
        builder.AddMarkupContent(36, "<label>Preço adicional</label>\n");
        builder.OpenComponent<SfNumericTextBox<decimal>>(37);
        // "c2" shows currency with two decimals, and Min keeps the input from going below zero.
        builder.AddComponentParameter(38, "Format", "c2");
        builder.AddComponentParameter(39, "Min", 0m);
        builder.AddComponentParameter(40, "Value", formPrice);
        builder.AddComponentParameter(41, "ValueChanged",
            EventCallback.Factory.Create<decimal>(this, value => formPrice = value));
        builder.AddComponentParameter(42, "ValueExpression", (Expression<Func<decimal>>)(() => formPrice));
        builder.CloseComponent();
        builder.AddMarkupContent(43, "\n");
        builder.OpenComponent<FieldError>(44);
        builder.AddComponentParameter(45, "For", "Price");
        builder.AddComponentParameter(46, "Errors", fieldErrors);
        builder.CloseComponent();
        builder.CloseElement();

        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(47, "\n\n");

        builder.OpenElement(48, "section");
        builder.AddAttribute(49, "class", "ed-section");
        builder.AddMarkupContent(50, "<h3 class=\"ed-section-title\">Estoque</h3>");
        if (isLoadingStock)
        {
            builder.OpenComponent<SfSpinner>(51);
            builder.AddComponentParameter(52, "Visible", true);
            builder.AddComponentParameter(53, "Size", "20");
            builder.CloseComponent();
        }
        else
        {
            builder.OpenComponent<PanelFilters<StockTracking>>(54);
            builder.AddComponentParameter(55, "Items", StockTrackingOptions.Option);
            // The cast matches the picker's nullable Selected parameter type.
            builder.AddComponentParameter(56, "Selected", (StockTracking?)stockTracking);
            builder.AddComponentParameter(57, "AllLabel", (string?)null);
            builder.AddComponentParameter(58, "OnSelect",
                EventCallback.Factory.Create<StockTracking?>(this, SetTracking));
            builder.CloseComponent();

            if (stockTracking == StockTracking.Recipe)
            {
                builder.OpenComponent<RecipeEditor>(59);
                // The list object itself is passed, not a copy, so SaveItem reads whatever rows
                // this list holds at submit time.
                builder.AddComponentParameter(60, "Rows", recipeRows);
                builder.AddComponentParameter(61, "Items", StockItems);
                builder.CloseComponent();
            }
        }
        builder.CloseElement();

        builder.CloseElement();
    }

    private void BuildFooter(RenderTreeBuilder builder)
    {
        // Delete appears only in edit mode and shares isSaving with Save, so neither can start
        // while the other is running.
        if (isEditing)
        {
            builder.OpenComponent<SfButton>(63);
            builder.AddComponentParameter(64, "CssClass", "e-flat e-danger cg-delete");
            builder.AddComponentParameter(65, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, DeleteAsync));
            builder.AddComponentParameter(66, "Disabled", isSaving);
            builder.AddAttribute(67, "ChildContent", (RenderFragment)(content => content.AddContent(68, "Excluir")));
            builder.CloseComponent();
        }

        builder.OpenComponent<SfButton>(69);
        builder.AddComponentParameter(70, "CssClass", "e-flat");
        // Cancel has no Disabled parameter, so it stays clickable during a save and just calls
        // Close.
        builder.AddComponentParameter(71, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Close));
        builder.AddAttribute(72, "ChildContent", (RenderFragment)(content => content.AddContent(73, "Cancelar")));
        builder.CloseComponent();
        builder.AddMarkupContent(74, "\n");

        builder.OpenComponent<SfButton>(75);
        builder.AddComponentParameter(76, "CssClass", "e-primary");
        builder.AddComponentParameter(77, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, SaveItem));
        builder.AddComponentParameter(78, "Disabled", isSaving);
        builder.AddAttribute(79, "ChildContent",
            (RenderFragment)(content => content.AddContent(80, isSaving ? "Salvando..." : "Salvar")));
        builder.CloseComponent();
    }
}
