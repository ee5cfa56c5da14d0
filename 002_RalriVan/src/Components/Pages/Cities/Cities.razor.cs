/*
 * Renders a city management page with a header, a name search bar, a paged grid of cities and one
 * dialog used for both creating and editing. OnInitializedAsync runs the role check and clears
 * isLoading. Until then only a spinner shows, and the search bar and grid render only when access
 * was granted. A search replaces _query, which is passed to the grid, and refreshes the grid
 * through the reference captured at render time. The dialog's form fields are shared state:
 * OpenCreateModal and OpenEditModal reset them, and SaveCity validates them and sends them to
 * ICityService. Save and delete both refresh the grid on success, and isSaving and busy block
 * repeated clicks while a call is pending.
 */
using System.Linq.Expressions;
using RalriVan.Components.Shared;
using RalriVan.Services.Auth.Interfaces;
using RalriVan.Services.City.Interfaces;
using RalriVan.Shared.Constants;
using RalriVan.Shared.Models.City;
using RalriVan.Utilities;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Syncfusion.Blazor;
using Syncfusion.Blazor.Buttons;
using Syncfusion.Blazor.Data;
using Syncfusion.Blazor.DropDowns;
using Syncfusion.Blazor.Grids;
using Syncfusion.Blazor.Inputs;
using Syncfusion.Blazor.Popups;
using Syncfusion.Blazor.Spinner;

namespace RalriVan.Components.Pages.Cities;

[Route("/city")]
public class Cities : ComponentBase
{
    /// <summary>
    /// Injected by the framework after construction. The null! initializers only silence nullable
    /// warnings, so these services must not be used from a constructor.
    /// </summary>
    [Inject] private RalriVan.Services.Notification.Interfaces.IToastService Toast { get; set; } = null!;
    [Inject] private NavigationManager Navigation { get; set; } = null!;
    [Inject] private IAuthService AuthService { get; set; } = null!;
    [Inject] private ICityService CityService { get; set; } = null!;

    /// <summary>
    /// Set by the reference capture when the grid renders. It stays null while loading or when
    /// access is denied, which is why every Refresh call checks it first.
    /// </summary>
    private SfGrid<CityResponse>? _grid;

    /// <summary>
    /// Passed to the grid as its Query parameter. ApplySearch replaces it rather than mutating it,
    /// and an empty Query means no name filter.
    /// </summary>
    private Query _query = new();
    /// <summary>
    /// Page sizes offered by the pager. The grid starts at 10, the first entry.
    /// </summary>
    private readonly int[] _pageSizes = { 10, 20, 50, 100 };

    /// <summary>
    /// Starts true so the first render shows only the spinner while the access check is still
    /// pending.
    /// </summary>
    private bool isLoading = true;
    /// <summary>
    /// False hides the search bar and the grid, but the header and the dialog still render.
    /// </summary>
    private bool _authorized;

    /// <summary>
    /// Bound to the search box. The grid sees it only when ApplySearch builds a new Query from it.
    /// </summary>
    private string? filterName;

    /// <summary>
    /// Dialog state shared by the create and edit paths. A null editingId means create. fieldErrors
    /// holds per-field messages from a failed save. isSaving guards SaveCity and busy guards
    /// DeleteCity.
    /// </summary>
    private bool showModal;
    private bool isEditing;
    private Guid? editingId;
    private string formName = string.Empty;
    private string? formState;
    private Dictionary<string, string>? fieldErrors;
    private bool isSaving;
    private bool busy;

    /// <summary>
    /// Hand-written render tree. The sequence numbers are fixed literals so the renderer can match
    /// frames between renders, so keep them unique and unchanged when editing, including inside
    /// conditional branches.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "cg-page");

        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "page-header");
        builder.AddMarkupContent(4, "<h1>Cidades</h1>\n");
        // Both this button and the FabMenu item below open the same create dialog.
        builder.OpenComponent<SfButton>(5);
        builder.AddComponentParameter(6, "CssClass", "e-primary pn-hide-mobile");
        builder.AddComponentParameter(7, "IconCss", "e-icons e-plus");
        builder.AddComponentParameter(8, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OpenCreateModal));
        builder.AddAttribute(9, "ChildContent", (RenderFragment)(b => b.AddContent(10, "Nova Cidade")));
        builder.CloseComponent();
        builder.AddMarkupContent(11, "\n");
        builder.OpenComponent<FabMenu>(12);
        builder.AddAttribute(13, "ChildContent", (RenderFragment)(b =>
        {
            b.OpenComponent<FabMenuItem>(14);
            b.AddComponentParameter(15, "Label", "Nova cidade");
            b.AddComponentParameter(16, "OnClick", EventCallback.Factory.Create(this, OpenCreateModal));
            b.CloseComponent();
        }));
        builder.CloseComponent();
        builder.CloseElement();

        // After loading, if access was denied neither branch renders and only the header stays
        // visible.
        if (isLoading)
        {
            builder.OpenElement(17, "div");
            builder.AddAttribute(18, "class", "grid-loading");
            builder.OpenComponent<SfSpinner>(19);
            builder.AddComponentParameter(20, "Visible", true);
            builder.CloseComponent();
            builder.CloseElement();
        }
        else if (_authorized)
        {
            builder.OpenElement(21, "div");
            builder.AddAttribute(22, "class", "cg-search-bar");
            // The keyup handler sits on the whole bar, so Enter pressed inside the text box
            // bubbles up to OnSearchKey.
            builder.AddAttribute(23, "onkeyup", EventCallback.Factory.Create<KeyboardEventArgs>(this, OnSearchKey));

            builder.OpenElement(24, "div");
            builder.AddAttribute(25, "class", "cg-search-field");
            builder.AddMarkupContent(26, "<label>Nome</label>");
            builder.OpenComponent<SfTextBox>(27);
            builder.AddComponentParameter(28, "Value", filterName);
            builder.AddComponentParameter(29, "ValueChanged", EventCallback.Factory.Create<string>(this, value => filterName = value));
            builder.AddComponentParameter(30, "ValueExpression", (Expression<Func<string?>>)(() => filterName));
            builder.CloseComponent();
            builder.CloseElement();

            builder.AddMarkupContent(31, "\n");
            builder.OpenComponent<SfButton>(32);
            builder.AddComponentParameter(33, "CssClass", "e-primary");
            builder.AddComponentParameter(34, "IconCss", "e-icons e-search");
            builder.AddComponentParameter(35, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, ApplySearch));
            builder.AddAttribute(36, "ChildContent", (RenderFragment)(b => b.AddContent(37, "Buscar")));
            builder.CloseComponent();

            // The clear button appears only while filterName holds non-whitespace text.
            if (!string.IsNullOrWhiteSpace(filterName))
            {
                builder.OpenComponent<SfButton>(38);
                builder.AddComponentParameter(39, "CssClass", "e-flat");
                builder.AddComponentParameter(40, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, ClearSearch));
                builder.AddAttribute(41, "ChildContent", (RenderFragment)(b => b.AddContent(42, "Limpar")));
                builder.CloseComponent();
            }
            builder.CloseElement();

            builder.OpenComponent<SfGrid<CityResponse>>(43);
            builder.AddComponentParameter(44, "AllowPaging", true);
            builder.AddComponentParameter(45, "AllowSorting", false);
            builder.AddComponentParameter(46, "Query", _query);
            builder.AddAttribute(47, "ChildContent", (RenderFragment)(gridBuilder =>
            {
                gridBuilder.OpenComponent<SfDataManager>(48);
                // CustomAdaptor mode sends the grid's data requests to an instance of
                // CityDataAdaptor instead of a local list.
                gridBuilder.AddComponentParameter(49, "AdaptorInstance", typeof(CityDataAdaptor));
                gridBuilder.AddComponentParameter(50, "Adaptor", Adaptors.CustomAdaptor);
                gridBuilder.CloseComponent();
                gridBuilder.AddMarkupContent(51, "\n");

                gridBuilder.OpenComponent<GridPageSettings>(52);
                gridBuilder.AddComponentParameter(53, "PageSize", 10);
                gridBuilder.AddComponentParameter(54, "PageSizes", (object)_pageSizes);
                gridBuilder.CloseComponent();
                gridBuilder.AddMarkupContent(55, "\n");

                gridBuilder.OpenComponent<GridColumns>(56);
                gridBuilder.AddAttribute(57, "ChildContent", (RenderFragment)(columnsBuilder =>
                {
                    columnsBuilder.OpenComponent<GridColumn>(58);
                    columnsBuilder.AddComponentParameter(59, "Width", "220");
                    columnsBuilder.AddComponentParameter(60, "Field", "Name");
                    columnsBuilder.AddComponentParameter(61, "HeaderText", "Nome");
                    columnsBuilder.CloseComponent();
                    columnsBuilder.AddMarkupContent(62, "\n");

                    columnsBuilder.OpenComponent<GridColumn>(63);
                    columnsBuilder.AddComponentParameter(64, "Field", "State");
                    columnsBuilder.AddComponentParameter(65, "HeaderText", "UF");
                    columnsBuilder.AddComponentParameter(66, "Width", "80");
                    columnsBuilder.CloseComponent();
                    columnsBuilder.AddMarkupContent(67, "\n");

                    columnsBuilder.OpenComponent<GridColumn>(68);
                    columnsBuilder.AddComponentParameter(69, "HeaderText", "");
                    columnsBuilder.AddComponentParameter(70, "Width", "140");
                    columnsBuilder.AddComponentParameter(71, "TextAlign", TextAlign.Right);
                    columnsBuilder.AddComponentParameter(72, "AllowSorting", false);
                    columnsBuilder.AddAttribute(73, "Template", (RenderFragment<object>)(context => cellBuilder =>
                    {
                        // The row arrives as object and is cast with as. The two handlers below
                        // capture c, so each button acts on its own row.
                        var c = context as CityResponse;

                        cellBuilder.OpenComponent<SfButton>(74);
                        cellBuilder.AddComponentParameter(75, "CssClass", "e-flat");
                        cellBuilder.AddComponentParameter(76, "IconCss", "e-icons e-edit");
                        cellBuilder.AddComponentParameter(77, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OpenEditModal(c!)));
                        cellBuilder.AddComponentParameter(78, "Title", "Editar");
                        cellBuilder.CloseComponent();
                        cellBuilder.AddMarkupContent(79, "\n");

                        cellBuilder.OpenComponent<SfButton>(80);
                        cellBuilder.AddComponentParameter(81, "CssClass", "e-flat e-danger");
                        cellBuilder.AddComponentParameter(82, "IconCss", "e-icons e-trash");
                        cellBuilder.AddComponentParameter(83, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => DeleteCity(c!)));
                        cellBuilder.AddComponentParameter(84, "Title", "Excluir");
                        cellBuilder.CloseComponent();
                    }));
                    columnsBuilder.CloseComponent();
                }));
                gridBuilder.CloseComponent();
            }));
            // Captures the grid so ApplySearch, SaveCity and DeleteCity can call Refresh. This
            // only runs when the authorized branch renders the grid.
            builder.AddComponentReferenceCapture(85, reference => _grid = (SfGrid<CityResponse>)reference);
            builder.CloseComponent();
        }
        builder.CloseElement();

        builder.AddMarkupContent(86, "\n\n");

        // The dialog is built on every render whatever the loading or access state, and showModal
        // alone decides whether it is visible.
        builder.OpenComponent<SfDialog>(87);
        builder.AddComponentParameter(88, "Width", "480px");
        builder.AddComponentParameter(89, "IsModal", true);
        builder.AddComponentParameter(90, "ShowCloseIcon", true);
        builder.AddComponentParameter(91, "Header", isEditing ? "Editar Cidade" : "Nova Cidade");
        builder.AddComponentParameter(92, "Visible", showModal);
        // Keeps showModal in sync when the dialog closes itself, for example through the close
        // icon, so a later open sets a changed value.
        builder.AddComponentParameter(93, "VisibleChanged", EventCallback.Factory.Create<bool>(this, value => showModal = value));
        builder.AddAttribute(94, "ChildContent", (RenderFragment)(dialogBuilder =>
        {
            dialogBuilder.OpenComponent<DialogTemplates>(95);
            dialogBuilder.AddAttribute(96, "Content", (RenderFragment)(contentBuilder =>
            {
                contentBuilder.OpenElement(97, "div");
                contentBuilder.AddAttribute(98, "class", "cg-form");

                contentBuilder.OpenElement(99, "div");
                contentBuilder.AddAttribute(100, "class", "cg-field");
                contentBuilder.AddMarkupContent(101, "<label>Nome da Cidade</label>\n");
                contentBuilder.OpenComponent<SfTextBox>(102);
                contentBuilder.AddComponentParameter(103, "Value", formName);
                contentBuilder.AddComponentParameter(104, "ValueChanged", EventCallback.Factory.Create<string>(this, value => formName = value));
                contentBuilder.AddComponentParameter(105, "ValueExpression", (Expression<Func<string>>)(() => formName));
                contentBuilder.CloseComponent();
                contentBuilder.AddMarkupContent(106, "\n");
                // fieldErrors is passed together with the key "Name". It is filled only after a
                // failed save and is set to null when the dialog opens or a save starts.
                contentBuilder.OpenComponent<FieldError>(107);
                contentBuilder.AddComponentParameter(108, "For", "Name");
                contentBuilder.AddComponentParameter(109, "Errors", fieldErrors);
                contentBuilder.CloseComponent();
                contentBuilder.CloseElement();

                contentBuilder.AddMarkupContent(110, "\n");

                contentBuilder.OpenElement(111, "div");
                contentBuilder.AddAttribute(112, "class", "cg-field");
                contentBuilder.AddMarkupContent(113, "<label>UF</label>\n");
                contentBuilder.OpenComponent<SfDropDownList<string, string>>(114);
                // Options come from BrazilianStates.All. SaveCity checks the chosen value again
                // with BrazilianStates.IsValid before sending it.
                contentBuilder.AddComponentParameter(115, "DataSource", (IEnumerable<string>)BrazilianStates.All);
                contentBuilder.AddComponentParameter(116, "AllowFiltering", true);
                contentBuilder.AddComponentParameter(117, "Placeholder", "Selecione");
                contentBuilder.AddComponentParameter(118, "Value", formState);
                contentBuilder.AddComponentParameter(119, "ValueChanged", EventCallback.Factory.Create<string>(this, value => formState = value));
                contentBuilder.AddComponentParameter(120, "ValueExpression", (Expression<Func<string?>>)(() => formState));
                contentBuilder.CloseComponent();
                contentBuilder.AddMarkupContent(121, "\n");
                contentBuilder.OpenComponent<FieldError>(122);
                contentBuilder.AddComponentParameter(123, "For", "State");
                contentBuilder.AddComponentParameter(124, "Errors", fieldErrors);
                contentBuilder.CloseComponent();
                contentBuilder.CloseElement();

                contentBuilder.CloseElement();
            }));
            dialogBuilder.AddAttribute(125, "FooterTemplate", (RenderFragment)(footerBuilder =>
            {
                footerBuilder.OpenComponent<SfButton>(126);
                footerBuilder.AddComponentParameter(127, "CssClass", "e-flat");
                footerBuilder.AddComponentParameter(128, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, CloseModal));
                footerBuilder.AddAttribute(129, "ChildContent", (RenderFragment)(b => b.AddContent(130, "Cancelar")));
                footerBuilder.CloseComponent();
                footerBuilder.AddMarkupContent(131, "\n");

                footerBuilder.OpenComponent<SfButton>(132);
                footerBuilder.AddComponentParameter(133, "CssClass", "e-primary");
                footerBuilder.AddComponentParameter(134, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, SaveCity));
                // Disabled while saving. SaveCity also returns early on isSaving, because a click
                // can arrive before the disabled state has rendered.
                footerBuilder.AddComponentParameter(135, "Disabled", isSaving);
                footerBuilder.AddAttribute(136, "ChildContent", (RenderFragment)(b => b.AddContent(137, isSaving ? "Salvando..." : "Salvar")));
                footerBuilder.CloseComponent();
            }));
            dialogBuilder.CloseComponent();
        }));
        builder.CloseComponent();
    }

    protected override async Task OnInitializedAsync()
    {
        // EnsureAsync receives Navigation along with the auth service. isLoading is cleared once
        // it returns, and the framework rerenders after this task completes.
        _authorized = await RoleAccess.EnsureAsync(AuthService, Navigation);
        isLoading = false;
    }

    private async Task ApplySearch()
    {
        // A blank box gives an empty Query. Otherwise the text is trimmed and added as a "name"
        // param, for example "  Recife " becomes name=Recife, while "   " resets to no filter.
        _query = string.IsNullOrWhiteSpace(filterName)
            ? new Query()
            : new Query().AddParams("name", filterName.Trim());

        // Skipped when the grid has not been captured yet.
        if (_grid is not null)
            await _grid.Refresh();
    }

    private async Task ClearSearch()
    {
        // Clearing the text lets ApplySearch install an empty Query and refresh the grid.
        filterName = null;
        await ApplySearch();
    }

    private async Task OnSearchKey(KeyboardEventArgs e)
    {
        // Both the main Enter key and the numpad Enter key run the search, and every other key is
        // ignored here.
        if (e.Key is "Enter" or "NumpadEnter")
            await ApplySearch();
    }

    private void OpenCreateModal()
    {
        // Resets every form field so values from an earlier edit or failed save do not carry over.
        // isEditing false and a null editingId make SaveCity call CreateAsync.
        isEditing = false;
        editingId = null;
        formName = string.Empty;
        formState = null;
        fieldErrors = null;
        showModal = true;
    }

    private void OpenEditModal(CityResponse city)
    {
        isEditing = true;
        editingId = city.Id;
        // A null Name becomes empty, so the required-name check in SaveCity still works. The
        // editingId set above routes SaveCity to UpdateAsync.
        formName = city.Name ?? string.Empty;
        formState = city.State;
        fieldErrors = null;
        showModal = true;
    }

    private void CloseModal()
    {
        // Only hides the dialog. The form fields keep their values until the next Open call resets
        // them.
        showModal = false;
    }

    private async Task SaveCity()
    {
        // Client-side checks come first and return with a warning before isSaving is set, so the
        // dialog stays open for correction.
        if (isSaving) return;

        if (string.IsNullOrWhiteSpace(formName))
        {
            Toast.Warning("O nome da cidade é obrigatório.");
            return;
        }

        if (!BrazilianStates.IsValid(formState))
        {
            Toast.Warning("Selecione a UF da cidade.");
            return;
        }

        isSaving = true;
        fieldErrors = null;
        // Forces a render so the button shows "Salvando..." and is disabled before the awaited
        // service call.
        StateHasChanged();

        try
        {
            // Captured before the await so the success message matches the request that was
            // actually sent.
            var wasEditing = isEditing && editingId is not null;

            // Update needs both isEditing and an id. An edit state without an id falls back to
            // create.
            var result = isEditing && editingId is not null
                ? await CityService.UpdateAsync(editingId.Value,
                    new UpdateCityRequest(formName, formState))
                : await CityService.CreateAsync(
                    new CreateCityRequest(formName, formState));

            // On failure the dialog stays open and the result's field errors go to the FieldError
            // components, while the finally block still clears isSaving.
            if (!result.Success)
            {
                Toast.Error(result.ErrorMessage ?? "Não foi possível salvar a cidade.");
                fieldErrors = result.FieldErrors;
                return;
            }

            // The dialog closes only on success, and the grid then refreshes to show the new or
            // changed row.
            CloseModal();

            if (_grid is not null)
                await _grid.Refresh();

            Toast.Success(wasEditing ? "Cidade atualizada." : "Cidade criada.");
        }
        finally
        {
            // Runs on every exit from the try, including a failed result and an exception, so the
            // Save button is enabled again.
            isSaving = false;
            StateHasChanged();
        }
    }

    private async Task DeleteCity(CityResponse city)
    {
        // busy blocks overlapping deletes, including a second click while the confirmation is
        // open. It is reset in finally whether the user confirmed, cancelled or the call failed.
        if (busy) return;
        busy = true;

        try
        {
            var confirm = await Toast.ConfirmAsync(
                $"Excluir a cidade \"{city.Name}\"?",
                null,
                "Confirmar",
                "Cancelar");

            // Declining returns before any service call, and the grid is left unchanged.
            if (!confirm) return;

            var result = await CityService.DeleteAsync(city.Id);

            if (!result.Success)
            {
                Toast.Error(result.ErrorMessage ?? "Não foi possível excluir a cidade.");
                return;
            }

            if (_grid is not null)
                await _grid.Refresh();

            Toast.Success("Cidade excluída.");
        }
        finally
        {
            busy = false;
        }
    }
}
