/*
 * Lists neighborhoods in a paged Syncfusion grid and lets the user search them by name, create and
 * edit them in a modal dialog, switch them active or inactive, and delete them, with the render
 * tree built by hand in C#. OnInitializedAsync checks role access and loads the cities for the
 * dialog's dropdown, then clears isLoading so the search bar and grid appear. The grid fetches its
 * rows through a custom data adaptor. The page steers it only through _query, which ApplySearch
 * replaces before refreshing the grid. OpenCreateModal and OpenEditModal fill the form fields that
 * the dialog binds and SaveNeighborhood validates and sends. The isSaving and busy flags keep
 * saves, toggles and deletes from overlapping, and each successful change refreshes the grid when
 * a grid reference has been captured.
 */
using System.Linq.Expressions;
using Syncfusion.Blazor.Grids;
using RalriVan.Components.Shared;
using RalriVan.Models;
using Syncfusion.Blazor.Popups;
using RalriVan.Services.Auth.Interfaces;
using RalriVan.Services.City.Interfaces;
using Syncfusion.Blazor.Data;
using Syncfusion.Blazor.Buttons;
using Syncfusion.Blazor.DropDowns;
using Syncfusion.Blazor.Inputs;
using Syncfusion.Blazor.Spinner;
using RalriVan.Services.Notification.Interfaces;
using RalriVan.Services.Neighborhood.Interfaces;
using RalriVan.Shared.Models.City;
using RalriVan.Shared.Models.Neighborhood;
using RalriVan.Utilities;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace RalriVan.Components.Pages.Neighborhoods;

[Route("/neighborhood")]
public class Neighborhoods : ComponentBase
{
    /// <summary>
    /// Set by the reference capture in BuildGrid, so it stays null until the grid has rendered
    /// once; every Refresh call checks it first for that reason.
    /// </summary>
    private SfGrid<NeighborhoodResponse> _grid = null!;
    /// <summary>
    /// Page-size choices offered by the pager; the grid starts at 10 rows per page.
    /// </summary>
    private readonly int[] _pageSizes = { 10, 20, 50, 100 };
    /// <summary>
    /// Passed to the grid as its Query parameter. ApplySearch swaps in a new instance rather than
    /// editing this one, so a name parameter from an earlier search never lingers.
    /// </summary>
    private Query _query = new Query();
    /// <summary>
    /// Stays false when RoleAccess.EnsureAsync refuses. In that case isLoading is never cleared
    /// either, so the page keeps showing the spinner and never renders the search bar or grid.
    /// </summary>
    private bool _authorized = false;

    private bool isLoading = true;
    private List<CityResponse> cities = new();

    /// <summary>
    /// Starts as null; every check on it uses IsNullOrWhiteSpace, so null and blank both mean no
    /// filter.
    /// </summary>
    private string filterName = null!;

    private bool showModal = false;
    private bool isEditing = false;
    private Guid? editingId = null;
    private string formName = string.Empty;
    private Guid formCityId = Guid.Empty;
    private decimal? formFixedDeliveryFee = null;
    /// <summary>
    /// Sent only in update requests. OpenEditModal copies the row's Active value here, so saving
    /// from the dialog keeps the current active state; the create request does not carry it.
    /// </summary>
    private bool formActive = true;
    /// <summary>
    /// Server validation errors keyed by field name, matched by the FieldError components with For
    /// set to "Name", "CityId" and "FixedDeliveryFee"; null means no errors to show.
    /// </summary>
    private Dictionary<string, string>? fieldErrors = null;
    /// <summary>
    /// Disables the Save button and makes SaveNeighborhood return at once while a save is in
    /// flight.
    /// </summary>
    private bool isSaving = false;
    /// <summary>
    /// Shared by SetActiveAsync and DeleteNeighborhood. It disables every active switch in the grid
    /// and blocks a second delete while one toggle or delete is running.
    /// </summary>
    private bool busy = false;

    [Inject] private IToastService Toast { get; set; } = null!;
    [Inject] private NavigationManager Navigation { get; set; } = null!;
    [Inject] private IAuthService AuthService { get; set; } = null!;
    [Inject] private ICityService CityService { get; set; } = null!;
    [Inject] private INeighborhoodService NeighborhoodService { get; set; } = null!;

    /// <summary>
    /// The sequence numbers passed to the builder are fixed per source position so Blazor can diff
    /// renders; they run on through the helper methods and must stay unique and unchanged across
    /// them. The header always renders, then either the spinner or the search bar and grid.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "cg-page");

        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "page-header");
        builder.AddMarkupContent(4, "<h1>Bairros</h1>\n        ");
        builder.OpenComponent<SfButton>(5);
        builder.AddComponentParameter(6, "CssClass", "e-primary pn-hide-mobile");
        builder.AddComponentParameter(7, "IconCss", "e-icons e-plus");
        builder.AddComponentParameter(8, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OpenCreateModal));
        builder.AddComponentParameter(9, "ChildContent", (RenderFragment)(content => content.AddContent(10, "Novo Bairro")));
        builder.CloseComponent();
        builder.AddMarkupContent(11, "\n        ");
        // Gives a second entry point to OpenCreateModal next to the header button, which carries
        // the pn-hide-mobile class.
        builder.OpenComponent<FabMenu>(12);
        builder.AddComponentParameter(13, "ChildContent", (RenderFragment)(menu =>
        {
            menu.OpenComponent<FabMenuItem>(14);
            menu.AddComponentParameter(15, "Label", "Novo bairro");
            menu.AddComponentParameter(16, "OnClick", EventCallback.Factory.Create(this, OpenCreateModal));
            menu.CloseComponent();
        }));
        builder.CloseComponent();
        builder.CloseElement();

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
            BuildSearchBar(builder);
            BuildGrid(builder);
        }

        builder.CloseElement();
        builder.AddMarkupContent(102, "\n\n");
        // Rendered outside the page div and regardless of loading or authorization; only showModal
        // decides whether it is shown.
        BuildDialog(builder);
    }

    /// <summary>
    /// Typing only updates filterName. The grid is filtered only when Buscar is clicked or Enter is
    /// pressed.
    /// </summary>
    private void BuildSearchBar(RenderTreeBuilder builder)
    {
        builder.OpenElement(21, "div");
        builder.AddAttribute(22, "class", "cg-search-bar");
        // Attached to the container div, so Enter pressed inside the text box reaches OnSearchKey
        // because keyup events bubble up to it.
        builder.AddAttribute(23, "onkeyup", EventCallback.Factory.Create<KeyboardEventArgs>(this, OnSearchKey));

        builder.OpenElement(24, "div");
        builder.AddAttribute(25, "class", "cg-search-field");
        builder.AddMarkupContent(26, "<label>Nome</label>");
        builder.OpenComponent<SfTextBox>(27);
        builder.AddComponentParameter(28, "Value", filterName);
        builder.AddComponentParameter(29, "ValueChanged", EventCallback.Factory.Create<string>(this, (string value) => filterName = value));
        builder.AddComponentParameter(30, "ValueExpression", (Expression<Func<string>>)(() => filterName));
        builder.CloseComponent();
        builder.CloseElement();

        builder.AddMarkupContent(31, "\n            ");
        builder.OpenComponent<SfButton>(32);
        builder.AddComponentParameter(33, "CssClass", "e-primary");
        builder.AddComponentParameter(34, "IconCss", "e-icons e-search");
        builder.AddComponentParameter(35, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, ApplySearch));
        builder.AddComponentParameter(36, "ChildContent", (RenderFragment)(content => content.AddContent(37, "Buscar")));
        builder.CloseComponent();

        // The Limpar button appears only while filterName holds non-whitespace text.
        if (!string.IsNullOrWhiteSpace(filterName))
        {
            builder.OpenComponent<SfButton>(38);
            builder.AddComponentParameter(39, "CssClass", "e-flat");
            builder.AddComponentParameter(40, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, ClearSearch));
            builder.AddComponentParameter(41, "ChildContent", (RenderFragment)(content => content.AddContent(42, "Limpar")));
            builder.CloseComponent();
        }

        builder.CloseElement();
    }

    /// <summary>
    /// The grid never holds a row list from this page. SfDataManager is given the
    /// NeighborhoodDataAdaptor type with the custom adaptor mode and loads each page through it,
    /// with _query's parameters going along with the grid's query.
    /// </summary>
    private void BuildGrid(RenderTreeBuilder builder)
    {
        builder.OpenComponent<SfGrid<NeighborhoodResponse>>(43);
        builder.AddComponentParameter(44, "AllowPaging", true);
        builder.AddComponentParameter(45, "AllowSorting", false);
        builder.AddComponentParameter(46, "Query", _query);
        builder.AddComponentParameter(47, "ChildContent", (RenderFragment)(grid =>
        {
            grid.OpenComponent<SfDataManager>(48);
            grid.AddComponentParameter(49, "AdaptorInstance", typeof(NeighborhoodDataAdaptor));
            grid.AddComponentParameter(50, "Adaptor", Syncfusion.Blazor.Adaptors.CustomAdaptor);
            grid.CloseComponent();
            grid.AddMarkupContent(51, "\n            ");

            grid.OpenComponent<GridPageSettings>(52);
            grid.AddComponentParameter(53, "PageSize", 10);
            grid.AddComponentParameter(54, "PageSizes", (object)_pageSizes);
            grid.CloseComponent();
            grid.AddMarkupContent(55, "\n            ");

            grid.OpenComponent<GridColumns>(56);
            grid.AddComponentParameter(57, "ChildContent", (RenderFragment)(columns =>
            {
                columns.OpenComponent<GridColumn>(58);
                columns.AddComponentParameter(59, "Width", "200");
                columns.AddComponentParameter(60, "Field", "Name");
                columns.AddComponentParameter(61, "HeaderText", "Nome");
                columns.CloseComponent();
                columns.AddMarkupContent(62, "\n                ");

                columns.OpenComponent<GridColumn>(63);
                columns.AddComponentParameter(64, "Width", "180");
                columns.AddComponentParameter(65, "HeaderText", "Cidade");
                columns.AddComponentParameter(66, "Template", (RenderFragment<object>)(context => cell =>
                {
                    // The null-forgiving use below assumes every row context is a
                    // NeighborhoodResponse.
                    var item = context as NeighborhoodResponse;
                    cell.AddContent(67, item!.City?.Name ?? "—");
                }));
                columns.CloseComponent();
                columns.AddMarkupContent(68, "\n                ");

                columns.OpenComponent<GridColumn>(69);
                columns.AddComponentParameter(70, "HeaderText", "Frete fixo");
                columns.AddComponentParameter(71, "Width", "140");
                columns.AddComponentParameter(72, "Template", (RenderFragment<object>)(context => cell =>
                {
                    var item = context as NeighborhoodResponse;
                    // "C" formats with the current culture's currency; a null fee shows a dash,
                    // the same as a missing city.
                    cell.AddContent(73, item!.FixedDeliveryFee?.ToString("C") ?? "—");
                }));
                columns.CloseComponent();
                columns.AddMarkupContent(74, "\n                ");

                columns.OpenComponent<GridColumn>(75);
                columns.AddComponentParameter(76, "HeaderText", "Ativo");
                columns.AddComponentParameter(77, "Width", "130");
                columns.AddComponentParameter(78, "Template", (RenderFragment<object>)(context => cell =>
                {
                    var item = context as NeighborhoodResponse;
                    cell.OpenComponent<PanelSwitch>(79);
                    cell.AddComponentParameter(80, "On", item!.Active);
                    // Read at render time, so while busy is true every switch is disabled until
                    // the next render after it is cleared.
                    cell.AddComponentParameter(81, "Disabled", busy);
                    // The lambda captures this row's item, so the toggle updates the neighborhood
                    // shown in that row.
                    cell.AddComponentParameter(82, "OnChange", EventCallback.Factory.Create<bool>(this, (bool active) => SetActiveAsync(item, active)));
                    cell.CloseComponent();
                }));
                columns.CloseComponent();
                columns.AddMarkupContent(83, "\n                ");

                columns.OpenComponent<GridColumn>(84);
                columns.AddComponentParameter(85, "HeaderText", "");
                columns.AddComponentParameter(86, "Width", "140");
                columns.AddComponentParameter(87, "TextAlign", Syncfusion.Blazor.Grids.TextAlign.Justify);
                columns.AddComponentParameter(88, "AllowSorting", false);
                columns.AddComponentParameter(89, "Template", (RenderFragment<object>)(context => cell =>
                {
                    var item = context as NeighborhoodResponse;
                    cell.OpenComponent<SfButton>(90);
                    cell.AddComponentParameter(91, "CssClass", "e-flat");
                    cell.AddComponentParameter(92, "IconCss", "e-icons e-edit");
                    cell.AddComponentParameter(93, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OpenEditModal(item!)));
                    cell.AddComponentParameter(94, "Title", "Editar");
                    cell.CloseComponent();
                    cell.AddMarkupContent(95, "\n                        ");
                    cell.OpenComponent<SfButton>(96);
                    cell.AddComponentParameter(97, "CssClass", "e-flat e-danger");
                    cell.AddComponentParameter(98, "IconCss", "e-icons e-trash");
                    cell.AddComponentParameter(99, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => DeleteNeighborhood(item!)));
                    cell.AddComponentParameter(100, "Title", "Excluir");
                    cell.CloseComponent();
                }));
                columns.CloseComponent();
            }));
            grid.CloseComponent();
        }));
        // Stores the rendered grid so ApplySearch and the save, toggle and delete handlers can
        // call Refresh on it.
        builder.AddComponentReferenceCapture(101, reference => _grid = (SfGrid<NeighborhoodResponse>)reference);
        builder.CloseComponent();
    }

    /// <summary>
    /// The header text follows isEditing. VisibleChanged writes back into showModal when the dialog
    /// closes itself, for example through its close icon, so the field matches what is on screen.
    /// </summary>
    private void BuildDialog(RenderTreeBuilder builder)
    {
        builder.OpenComponent<SfDialog>(103);
        builder.AddComponentParameter(104, "Width", "480px");
        builder.AddComponentParameter(105, "IsModal", true);
        builder.AddComponentParameter(106, "ShowCloseIcon", true);
        builder.AddComponentParameter(107, "Header", isEditing ? "Editar Bairro" : "Novo Bairro");
        builder.AddComponentParameter(108, "Visible", showModal);
        builder.AddComponentParameter(109, "VisibleChanged", EventCallback.Factory.Create<bool>(this, (bool value) => showModal = value));
        builder.AddComponentParameter(110, "ChildContent", (RenderFragment)(dialog =>
        {
            dialog.OpenComponent<DialogTemplates>(111);
            dialog.AddComponentParameter(112, "Content", (RenderFragment)(form =>
            {
                form.OpenElement(113, "div");
                form.AddAttribute(114, "class", "cg-form");

                form.OpenElement(115, "div");
                form.AddAttribute(116, "class", "cg-field");
                form.AddMarkupContent(117, "<label>Nome do Bairro</label>\n                    ");
                form.OpenComponent<SfTextBox>(118);
                form.AddComponentParameter(119, "Value", formName);
                form.AddComponentParameter(120, "ValueChanged", EventCallback.Factory.Create<string>(this, (string value) => formName = value));
                form.AddComponentParameter(121, "ValueExpression", (Expression<Func<string>>)(() => formName));
                form.CloseComponent();
                form.AddMarkupContent(122, "\n                    ");
                form.OpenComponent<FieldError>(123);
                form.AddComponentParameter(124, "For", "Name");
                form.AddComponentParameter(125, "Errors", fieldErrors);
                form.CloseComponent();
                form.CloseElement();
                form.AddMarkupContent(126, "\n                ");

                form.OpenElement(127, "div");
                form.AddAttribute(128, "class", "cg-field");
                form.AddMarkupContent(129, "<label>Cidade</label>\n                    ");
                form.OpenComponent<SfDropDownList<Guid, CityResponse>>(130);
                // Filled once by LoadCities. Items are shown by Name and selected by Id, and
                // Guid.Empty in formCityId means nothing is chosen.
                form.AddComponentParameter(131, "DataSource", (IEnumerable<CityResponse>)cities);
                form.AddComponentParameter(132, "Value", formCityId);
                form.AddComponentParameter(133, "ValueChanged", EventCallback.Factory.Create<Guid>(this, (Guid value) => formCityId = value));
                form.AddComponentParameter(134, "ValueExpression", (Expression<Func<Guid>>)(() => formCityId));
                form.AddComponentParameter(135, "ChildContent", (RenderFragment)(fields =>
                {
                    fields.OpenComponent<DropDownListFieldSettings>(136);
                    fields.AddComponentParameter(137, "Text", "Name");
                    fields.AddComponentParameter(138, "Value", "Id");
                    fields.CloseComponent();
                }));
                form.CloseComponent();
                form.AddMarkupContent(139, "\n                    ");
                form.OpenComponent<FieldError>(140);
                form.AddComponentParameter(141, "For", "CityId");
                form.AddComponentParameter(142, "Errors", fieldErrors);
                form.CloseComponent();
                form.CloseElement();
                form.AddMarkupContent(143, "\n                ");

                form.OpenElement(144, "div");
                form.AddAttribute(145, "class", "cg-field");
                form.AddMarkupContent(146, "<label>Frete fixo (R$)</label>\n                    ");
                form.OpenComponent<SfNumericTextBox<decimal?>>(147);
                // Shows the fee as currency with two decimals; clearing the box leaves
                // formFixedDeliveryFee null, which is sent as no fixed fee.
                form.AddComponentParameter(148, "Format", "c2");
                form.AddComponentParameter(149, "Value", formFixedDeliveryFee);
                form.AddComponentParameter(150, "ValueChanged", EventCallback.Factory.Create<decimal?>(this, (decimal? value) => formFixedDeliveryFee = value));
                form.AddComponentParameter(151, "ValueExpression", (Expression<Func<decimal?>>)(() => formFixedDeliveryFee));
                form.CloseComponent();
                form.AddMarkupContent(152, "\n                    ");
                form.OpenComponent<FieldError>(153);
                form.AddComponentParameter(154, "For", "FixedDeliveryFee");
                form.AddComponentParameter(155, "Errors", fieldErrors);
                form.CloseComponent();
                form.CloseElement();

                form.CloseElement();
            }));
            dialog.AddComponentParameter(156, "FooterTemplate", (RenderFragment)(footer =>
            {
                footer.OpenComponent<SfButton>(157);
                footer.AddComponentParameter(158, "CssClass", "e-flat");
                footer.AddComponentParameter(159, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, CloseModal));
                footer.AddComponentParameter(160, "ChildContent", (RenderFragment)(content => content.AddContent(161, "Cancelar")));
                footer.CloseComponent();
                footer.AddMarkupContent(162, "\n            ");
                footer.OpenComponent<SfButton>(163);
                footer.AddComponentParameter(164, "CssClass", "e-primary");
                footer.AddComponentParameter(165, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, SaveNeighborhood));
                // While isSaving is true the button is disabled and reads "Salvando...".
                footer.AddComponentParameter(166, "Disabled", isSaving);
                footer.AddComponentParameter(167, "ChildContent", (RenderFragment)(content => content.AddContent(168, isSaving ? "Salvando..." : "Salvar")));
                footer.CloseComponent();
            }));
            dialog.CloseComponent();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Access is checked before any data is loaded. Only after the cities have arrived is isLoading
    /// cleared, so the dropdown never opens empty because of a race with the grid.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        _authorized = await RoleAccess.EnsureAsync(AuthService, Navigation);
        if (!_authorized) return;

        await LoadCities();
        isLoading = false;
    }

    private async Task LoadCities()
    {
        var result = await CityService.GetAllAsync(1, 100);
        // A null result or null Items gives an empty list, so the dropdown renders with no options
        // rather than throwing.
        cities = result?.Items?.ToList() ?? new List<CityResponse>();
    }

    /// <summary>
    /// For example, filterName "  Centro " gives a Query with the parameter name="Centro", while
    /// null or blank text gives an empty Query that lists every neighborhood. The grid is then
    /// refreshed so it fetches again with the new query.
    /// </summary>
    private async Task ApplySearch()
    {
        _query = string.IsNullOrWhiteSpace(filterName)
            ? new Query()
            : new Query().AddParams("name", filterName.Trim());

        if (_grid is not null)
            await _grid.Refresh();
    }

    /// <summary>
    /// Clearing filterName first makes ApplySearch build the empty Query, which removes the filter
    /// and refreshes the grid.
    /// </summary>
    private async Task ClearSearch() { filterName = null!; await ApplySearch(); }

    private async Task OnSearchKey(KeyboardEventArgs e)
    {
        // Both the main Enter key and the keypad Enter key trigger the search; every other key is
        // ignored.
        if (e.Key is "Enter" or "NumpadEnter") await ApplySearch();
    }

    /// <summary>
    /// Resets every form field a create uses, plus editingId and fieldErrors, so nothing carries
    /// over from an earlier edit. formActive is left alone because the create request does not send
    /// it.
    /// </summary>
    private void OpenCreateModal()
    {
        isEditing = false;
        editingId = null;
        formName = string.Empty;
        formCityId = Guid.Empty;
        formFixedDeliveryFee = null;
        fieldErrors = null;
        showModal = true;
    }

    /// <summary>
    /// Copies the row's values into the form. A row with no city leaves formCityId at Guid.Empty,
    /// which SaveNeighborhood then rejects with "Selecione uma cidade." until a city is chosen.
    /// </summary>
    private void OpenEditModal(NeighborhoodResponse neighborhood)
    {
        isEditing = true;
        editingId = neighborhood.Id;
        formName = neighborhood.Name ?? string.Empty;
        formCityId = neighborhood.City?.Id ?? Guid.Empty;
        formFixedDeliveryFee = neighborhood.FixedDeliveryFee;
        formActive = neighborhood.Active;
        fieldErrors = null;
        showModal = true;
    }

    /// <summary>
    /// Changes only the active state by sending a full update rebuilt from the row's current values
    /// with the new active flag. On failure it shows the error and skips the grid refresh. The
    /// finally block clears busy even if the call throws.
    /// </summary>
    private async Task SetActiveAsync(NeighborhoodResponse neighborhood, bool active)
    {
        busy = true;
        try
        {
            // A missing name becomes an empty string and a missing city becomes Guid.Empty, the
            // same fallbacks OpenEditModal uses.
            var result = await NeighborhoodService.UpdateAsync(neighborhood.Id,
                new UpdateNeighborhoodRequest(neighborhood.Name ?? string.Empty,
                    neighborhood.City?.Id ?? Guid.Empty, neighborhood.FixedDeliveryFee, active));
            if (!result.Success)
            {
                Toast.Error(result.ErrorMessage ?? "Não foi possível salvar o bairro.");
                return;
            }

            Toast.Success(active ? "Bairro ativado." : "Bairro desativado.");
            if (_grid is not null) await _grid.Refresh();
        }
        finally
        {
            busy = false;
        }
    }

    private void CloseModal() => showModal = false;

    /// <summary>
    /// Checks run in order: re-entry guard, then the name and city checks. Failing either check
    /// only shows a warning and leaves isSaving and fieldErrors untouched.
    /// </summary>
    private async Task SaveNeighborhood()
    {
        if (isSaving) return;

        if (string.IsNullOrWhiteSpace(formName))
        {
            Toast.Warning("O nome do bairro é obrigatório.");
            return;
        }
        if (formCityId == Guid.Empty)
        {
            Toast.Warning("Selecione uma cidade.");
            return;
        }

        // Captured before any await so the success message names the operation that was actually
        // sent, even if the dialog state changes while waiting.
        var wasEditing = isEditing;
        isSaving = true;
        fieldErrors = null;
        // Renders now so the disabled "Salvando..." button and the cleared errors show before the
        // request is awaited.
        StateHasChanged();

        try
        {
            ApiResult<NeighborhoodResponse> result;
            // An update needs both isEditing and an editingId; if either is missing, the form is
            // sent as a create.
            if (isEditing && editingId.HasValue)
            {
                var request = new UpdateNeighborhoodRequest(formName, formCityId,
                    formFixedDeliveryFee, formActive);
                result = await NeighborhoodService.UpdateAsync(editingId.Value, request);
            }
            else
            {
                var request = new CreateNeighborhoodRequest(formName, formCityId,
                    formFixedDeliveryFee);
                result = await NeighborhoodService.CreateAsync(request);
            }

            // On failure the dialog stays open with its values, and the server's field errors are
            // shown under the matching inputs.
            if (!result.Success)
            {
                Toast.Error(result.ErrorMessage ?? "Não foi possível concluir a operação.");
                fieldErrors = result.FieldErrors;
                return;
            }

            Toast.Success(wasEditing ? "Bairro atualizado com sucesso." : "Bairro criado com sucesso.");
            // The dialog is closed first, then the grid is reloaded so the new or changed row
            // appears.
            CloseModal();
            if (_grid is not null) await _grid.Refresh();
        }
        finally
        {
            // Runs on success, failure and exception alike, re-enabling Save and re-rendering so
            // any field errors become visible.
            isSaving = false;
            StateHasChanged();
        }
    }

    /// <summary>
    /// busy is set before the confirmation prompt and held while it is open, so a second delete
    /// click, or a toggle, cannot start until this one finishes or is cancelled.
    /// </summary>
    private async Task DeleteNeighborhood(NeighborhoodResponse neighborhood)
    {
        if (busy)
            return;
        busy = true;
        try
        {
            // Returning on cancel still runs the finally block, so busy is cleared and nothing is
            // deleted.
            if (!await Toast.ConfirmAsync($"Excluir \"{neighborhood.Name}\"?", null, "Confirmar", "Cancelar"))
                return;

            var result = await NeighborhoodService.DeleteAsync(neighborhood.Id);
            // On failure the grid is left as it is and only the error message is shown.
            if (!result.Success)
            {
                Toast.Error(result.ErrorMessage ?? "Não foi possível concluir a operação.");
                return;
            }

            Toast.Success("Bairro excluído.");
            if (_grid is not null)
                await _grid.Refresh();
        }
        finally
        {
            busy = false;
        }
    }
}
