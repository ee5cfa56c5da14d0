/*
 * Shows a paged, filterable customer list with create, edit, message and delete actions. Filter
 * values live in component fields. The text boxes only store what is typed, while ApplySearch
 * rebuilds a fresh Query from every field, hands it to the grid through its Query parameter and
 * refreshes the grid. The grid loads rows through CustomerDataAdaptor, which receives those query
 * parameters. The search bar, filters and grid render only after OnInitializedAsync has run the
 * role check and found access allowed. The two dialogs are captured by reference, and the form
 * dialog's Saved callback refreshes the grid so created or edited rows appear.
 */
using System.Linq.Expressions;
using RalriVan.Components.Shared;
using RalriVan.Models;
using RalriVan.Services.Auth.Interfaces;
using RalriVan.Services.Customer.Interfaces;
using RalriVan.Services.Notification.Interfaces;
using RalriVan.Shared.Enums;
using RalriVan.Shared.Models.Customer;
using RalriVan.Shared.Rules;
using RalriVan.Utilities;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Syncfusion.Blazor;
using Syncfusion.Blazor.Buttons;
using Syncfusion.Blazor.Data;
using Syncfusion.Blazor.Grids;
using Syncfusion.Blazor.Inputs;
using Syncfusion.Blazor.Navigations;
using Syncfusion.Blazor.Spinner;

namespace RalriVan.Components.Pages.Customers;

/// <summary>
/// Anyone can route to this page; RoleAccess.EnsureAsync in OnInitializedAsync decides whether the
/// list itself renders.
/// </summary>
[Route("/customer")]
public class Customers : ComponentBase
{
    /// <summary>
    /// Starting inactivity window and the fallback when no window is chosen. It is one of
    /// inactiveDayOptions, so a matching chip exists for it.
    /// </summary>
    private const int DefaultInactiveDays = 30;
    /// <summary>
    /// Bare attribute added to each scoped element. The same token is also written literally inside
    /// the markup strings, so a change here must be repeated there.
    /// </summary>
    private const string CssScope = "b-jespkc2qkl";

    /// <summary>
    /// Set by the reference capture after the grid renders. The grid exists only in the authorized,
    /// loaded state, so every caller checks it for null.
    /// </summary>
    private SfGrid<CustomerListItemResponse>? _grid;
    /// <summary>
    /// Replaced as a whole by ApplySearch and never mutated, so no parameters from an earlier
    /// search carry over.
    /// </summary>
    private Query _query = new();

    /// <summary>
    /// Both dialogs render outside the authorization branch, so their references are set after the
    /// first render whatever the role check decided.
    /// </summary>
    private CustomerMessageDialog? messageDialog;
    private CustomerFormDialog? formDialog;

    private readonly int[] _pageSizes = [10, 20, 50, 100];
    /// <summary>
    /// Stays true until OnInitializedAsync finishes and shows the spinner in place of the filters
    /// and grid.
    /// </summary>
    private bool isLoading = true;

    /// <summary>
    /// False hides the search bar, filters and grid once loading ends. Only the header and the
    /// dialogs remain.
    /// </summary>
    private bool _authorized;

    /// <summary>
    /// Two-way bound to the text boxes. A typed value has no effect on the grid until ApplySearch
    /// runs.
    /// </summary>
    private string? filterName;
    private string? filterPhone;
    private CustomerSegment? segment;
    /// <summary>
    /// Sent to the server only while segment is Inactive. Otherwise the value is kept but ignored.
    /// </summary>
    private int? inactiveDays = DefaultInactiveDays;

    private static readonly int[] inactiveDayOptions = [15, 30, 60, 90];

    /// <summary>
    /// List order is the order the segment chips are shown in.
    /// </summary>
    private static readonly IReadOnlyList<(CustomerSegment Value, string Label)> segmentFilters =
    [
        (CustomerSegment.Inactive, "Sumidos"),
        (CustomerSegment.Birthdays, "Aniversariantes do mês"),
        (CustomerSegment.Frequent, "Mais frequentes"),
        (CustomerSegment.New, "Novos"),
    ];

    /// <summary>
    /// Built once from inactiveDayOptions. For example, 60 becomes (60, "Há 60 dias").
    /// </summary>
    private static readonly IReadOnlyList<(int Value, string Label)> inactiveFilters =
        inactiveDayOptions.Select(d => (d, $"Há {d} dias")).ToList();

    /// <summary>
    /// Sequence numbers are fixed per position so the renderer's diff can match elements between
    /// renders. Numbers inside the conditional branches must stay distinct from one another.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // The outer div holds the header and then either the spinner or the list. The dialogs are
        // added after it closes.
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "cg-page");
        builder.AddAttribute(2, CssScope);

        builder.OpenElement(3, "div");
        builder.AddAttribute(4, "class", "page-header");
        builder.AddAttribute(5, CssScope);
        builder.AddMarkupContent(6, "<h1 b-jespkc2qkl>Clientes</h1>\r\n        ");
        // Both this button and the FabMenu item call OpenCreateModal. The button carries a CSS
        // class meant to hide it on small screens.
        builder.OpenComponent<SfButton>(7);
        builder.AddComponentParameter(8, "CssClass", "e-primary pn-hide-mobile");
        builder.AddComponentParameter(9, "IconCss", "e-icons e-plus");
        builder.AddComponentParameter(10, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OpenCreateModal));
        builder.AddAttribute(11, "ChildContent", (RenderFragment)(content => content.AddContent(12, "Novo Cliente")));
        builder.CloseComponent();
        builder.AddMarkupContent(13, "\r\n        ");
        builder.OpenComponent<FabMenu>(14);
        builder.AddAttribute(15, "ChildContent", (RenderFragment)(menu =>
        {
            menu.OpenComponent<FabMenuItem>(16);
            menu.AddComponentParameter(17, "Label", "Novo cliente");
            menu.AddComponentParameter(18, "OnClick", EventCallback.Factory.Create(this, OpenCreateModal));
            menu.CloseComponent();
        }));
        builder.CloseComponent();
        builder.CloseElement();

        // Three states. While loading, only the spinner shows. Once loaded and authorized, the
        // filters and grid show. Once loaded without access, nothing shows below the header.
        if (isLoading)
        {
            builder.OpenElement(19, "div");
            builder.AddAttribute(20, "class", "grid-loading");
            builder.AddAttribute(21, CssScope);
            builder.OpenComponent<SfSpinner>(22);
            builder.AddComponentParameter(23, "Visible", true);
            builder.CloseComponent();
            builder.CloseElement();
        }
        else if (_authorized)
        {
            builder.OpenElement(24, "div");
            builder.AddAttribute(25, "class", "cg-search-bar");
            // The handler sits on the container, so an Enter key released in either text box
            // bubbles up here and runs the search.
            builder.AddAttribute(26, "onkeyup", EventCallback.Factory.Create<KeyboardEventArgs>(this, OnSearchKey));
            builder.AddAttribute(27, CssScope);

            builder.OpenElement(28, "div");
            builder.AddAttribute(29, "class", "cg-search-field");
            builder.AddAttribute(30, CssScope);
            builder.AddMarkupContent(31, "<label b-jespkc2qkl>Nome</label>");
            builder.OpenComponent<SfTextBox>(32);
            builder.AddComponentParameter(33, "Value", filterName);
            // Only stores the value. The grid is not refreshed here.
            builder.AddComponentParameter(34, "ValueChanged", EventCallback.Factory.Create<string>(this, value => filterName = value));
            builder.AddComponentParameter(35, "ValueExpression", (Expression<Func<string>>)(() => filterName!));
            builder.CloseComponent();
            builder.CloseElement();
            builder.AddMarkupContent(36, "\r\n            ");

            builder.OpenElement(37, "div");
            builder.AddAttribute(38, "class", "cg-search-field");
            builder.AddAttribute(39, CssScope);
            builder.AddMarkupContent(40, "<label b-jespkc2qkl>Telefone</label>");
            builder.OpenComponent<SfTextBox>(41);
            builder.AddComponentParameter(42, "Value", filterPhone);
            builder.AddComponentParameter(43, "ValueChanged", EventCallback.Factory.Create<string>(this, value => filterPhone = value));
            builder.AddComponentParameter(44, "ValueExpression", (Expression<Func<string>>)(() => filterPhone!));
            builder.CloseComponent();
            builder.CloseElement();
            builder.AddMarkupContent(45, "\r\n            ");

            builder.OpenComponent<SfButton>(46);
            builder.AddComponentParameter(47, "CssClass", "e-primary");
            builder.AddComponentParameter(48, "IconCss", "e-icons e-search");
            builder.AddComponentParameter(49, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, ApplySearch));
            builder.AddAttribute(50, "ChildContent", (RenderFragment)(content => content.AddContent(51, "Buscar")));
            builder.CloseComponent();

            // Evaluated at render time from the stored filter values. The Limpar button therefore
            // appears once a text filter holds non-blank text.
            if (!string.IsNullOrWhiteSpace(filterName) || !string.IsNullOrWhiteSpace(filterPhone))
            {
                builder.OpenComponent<SfButton>(52);
                builder.AddComponentParameter(53, "CssClass", "e-flat");
                builder.AddComponentParameter(54, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, ClearSearch));
                builder.AddAttribute(55, "ChildContent", (RenderFragment)(content => content.AddContent(56, "Limpar")));
                builder.CloseComponent();
            }
            builder.CloseElement();

            builder.OpenElement(57, "div");
            builder.AddAttribute(58, "class", "cu-filters");
            builder.AddAttribute(59, CssScope);
            builder.OpenComponent<PanelFilters<CustomerSegment>>(60);
            builder.AddComponentParameter(61, "Items", segmentFilters);
            builder.AddComponentParameter(62, "Selected", segment);
            builder.AddComponentParameter(63, "AllLabel", "Todos");
            // A chip choice, unlike typing, triggers ApplySearch at once through
            // SelectSegmentAsync.
            builder.AddComponentParameter(64, "OnSelect", EventCallback.Factory.Create<CustomerSegment?>(this, SelectSegmentAsync));
            builder.CloseComponent();

            // The inactivity chips exist only for the Inactive segment, which is also the only
            // case where ApplySearch sends inactiveDays.
            if (segment == CustomerSegment.Inactive)
            {
                builder.OpenComponent<PanelFilters<int>>(65);
                builder.AddComponentParameter(66, "Items", inactiveFilters);
                builder.AddComponentParameter(67, "Selected", inactiveDays);
                builder.AddComponentParameter(68, "AllLabel", (string?)null);
                // A null from the chips is turned back into DefaultInactiveDays by
                // SelectInactiveDaysAsync.
                builder.AddComponentParameter(69, "OnSelect", EventCallback.Factory.Create<int?>(this, SelectInactiveDaysAsync));
                builder.CloseComponent();
            }
            builder.CloseElement();

            builder.OpenComponent<SfGrid<CustomerListItemResponse>>(70);
            builder.AddComponentParameter(71, "AllowPaging", true);
            builder.AddComponentParameter(72, "AllowSorting", false);
            // The parameters ApplySearch adds to this Query travel with each data request the grid
            // makes.
            builder.AddComponentParameter(73, "Query", _query);
            builder.AddAttribute(74, "ChildContent", (RenderFragment)(grid =>
            {
                grid.OpenComponent<SfDataManager>(75);
                // Rows are fetched, paged and filtered by CustomerDataAdaptor through the custom
                // adaptor, not from an in-memory list.
                grid.AddComponentParameter(76, "AdaptorInstance", typeof(CustomerDataAdaptor));
                grid.AddComponentParameter(77, "Adaptor", Adaptors.CustomAdaptor);
                grid.CloseComponent();
                grid.AddMarkupContent(78, "\r\n            ");

                grid.OpenComponent<GridPageSettings>(79);
                // The initial page size matches the first entry of _pageSizes.
                grid.AddComponentParameter(80, "PageSize", 10);
                grid.AddComponentParameter(81, "PageSizes", (object)_pageSizes);
                grid.CloseComponent();
                grid.AddMarkupContent(82, "\r\n            ");

                grid.OpenComponent<GridColumns>(83);
                grid.AddAttribute(84, "ChildContent", (RenderFragment)(columns =>
                {
                    columns.OpenComponent<GridColumn>(85);
                    columns.AddComponentParameter(86, "Width", "200");
                    columns.AddComponentParameter(87, "Field", "Name");
                    columns.AddComponentParameter(88, "HeaderText", "Nome");
                    columns.CloseComponent();
                    columns.AddMarkupContent(89, "\r\n                ");

                    columns.OpenComponent<GridColumn>(90);
                    columns.AddComponentParameter(91, "Width", "150");
                    columns.AddComponentParameter(92, "Field", "Phone");
                    columns.AddComponentParameter(93, "HeaderText", "Telefone");
                    columns.CloseComponent();
                    columns.AddMarkupContent(94, "\r\n                ");

                    columns.OpenComponent<GridColumn>(95);
                    columns.AddComponentParameter(96, "Width", "130");
                    columns.AddComponentParameter(97, "HeaderText", "Último pedido");
                    // Template columns have no Field and cast the row context to
                    // CustomerListItemResponse. A different row type would throw here.
                    columns.AddAttribute(98, "Template", (RenderFragment<object>)(context => cell =>
                        cell.AddContent(99, LastOrderLabel(((CustomerListItemResponse)context).LastOrderAt))));
                    columns.CloseComponent();
                    columns.AddMarkupContent(100, "\r\n                ");

                    columns.OpenComponent<GridColumn>(101);
                    columns.AddComponentParameter(102, "Width", "100");
                    columns.AddComponentParameter(103, "Field", "OrderCount");
                    columns.AddComponentParameter(104, "HeaderText", "Pedidos");
                    columns.AddComponentParameter(105, "TextAlign", Syncfusion.Blazor.Grids.TextAlign.Center);
                    columns.CloseComponent();
                    columns.AddMarkupContent(106, "\r\n                ");

                    columns.OpenComponent<GridColumn>(107);
                    columns.AddComponentParameter(108, "Width", "130");
                    columns.AddComponentParameter(109, "HeaderText", "Total gasto");
                    columns.AddComponentParameter(110, "TextAlign", Syncfusion.Blazor.Grids.TextAlign.Center);
                    // Formats with BrazilCulture, so currency symbol and separators follow that
                    // culture rather than the server's culture.
                    columns.AddAttribute(111, "Template", (RenderFragment<object>)(context => cell =>
                        cell.AddContent(112, ((CustomerListItemResponse)context).TotalSpent.ToString("C2", BrazilCulture.Value))));
                    columns.CloseComponent();
                    columns.AddMarkupContent(113, "\r\n                ");

                    columns.OpenComponent<GridColumn>(114);
                    columns.AddComponentParameter(115, "Width", "120");
                    columns.AddComponentParameter(116, "HeaderText", "Aniversário");
                    // Text comes from BirthdayRules.Label using the row's day and month values.
                    columns.AddAttribute(117, "Template", (RenderFragment<object>)(context => cell =>
                    {
                        var item = (CustomerListItemResponse)context;
                        cell.AddContent(118, BirthdayRules.Label(item.BirthDay, item.BirthMonth));
                    }));
                    columns.CloseComponent();
                    columns.AddMarkupContent(119, "\r\n                ");

                    columns.OpenComponent<GridColumn>(120);
                    columns.AddComponentParameter(121, "Width", "280");
                    columns.AddComponentParameter(122, "Field", "Address");
                    columns.AddComponentParameter(123, "HeaderText", "Endereço");
                    columns.CloseComponent();
                    columns.AddMarkupContent(124, "\r\n                ");

                    columns.OpenComponent<GridColumn>(125);
                    columns.AddComponentParameter(126, "HeaderText", "");
                    columns.AddComponentParameter(127, "Width", "160");
                    columns.AddComponentParameter(128, "TextAlign", Syncfusion.Blazor.Grids.TextAlign.Justify);
                    columns.AddComponentParameter(129, "AllowSorting", false);
                    columns.AddAttribute(130, "Template", (RenderFragment<object>)(context => cell =>
                    {
                        var customer = (CustomerListItemResponse)context;

                        // The message button shows only when OrderTrackingLinks.WhatsAppNumber
                        // returns a value for the phone. The edit and delete buttons always show.
                        if (OrderTrackingLinks.WhatsAppNumber(customer.Phone) != null)
                        {
                            cell.OpenComponent<SfButton>(131);
                            cell.AddComponentParameter(132, "CssClass", "e-flat");
                            cell.AddComponentParameter(133, "IconCss", "e-icons e-send");
                            // The lambda reads the segment field when clicked, not when rendered,
                            // so the dialog gets whatever segment is selected then. The ! relies
                            // on the dialog reference having been captured.
                            cell.AddComponentParameter(134, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => messageDialog!.OpenAsync(customer, segment)));
                            cell.AddComponentParameter(135, "Title", "WhatsApp");
                            cell.CloseComponent();
                        }

                        cell.OpenComponent<SfButton>(136);
                        cell.AddComponentParameter(137, "CssClass", "e-flat");
                        cell.AddComponentParameter(138, "IconCss", "e-icons e-edit");
                        cell.AddComponentParameter(139, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OpenEditModal(customer)));
                        cell.AddComponentParameter(140, "Title", "Editar");
                        cell.CloseComponent();
                        cell.AddMarkupContent(141, "\r\n                        ");

                        cell.OpenComponent<SfButton>(142);
                        cell.AddComponentParameter(143, "CssClass", "e-flat e-danger");
                        cell.AddComponentParameter(144, "IconCss", "e-icons e-trash");
                        // DeleteCustomer guards against a second delete starting while one is
                        // still pending.
                        cell.AddComponentParameter(145, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => DeleteCustomer(customer)));
                        cell.AddComponentParameter(146, "Title", "Excluir");
                        cell.CloseComponent();
                    }));
                    columns.CloseComponent();
                }));
                grid.CloseComponent();
            }));
            // Runs after the grid instance is created, which makes _grid usable by ApplySearch and
            // RefreshGridAsync.
            builder.AddComponentReferenceCapture(147, value => _grid = (SfGrid<CustomerListItemResponse>)value);
            builder.CloseComponent();
        }
        builder.CloseElement();

        builder.AddMarkupContent(148, "\r\n\r\n");
        builder.OpenComponent<CustomerMessageDialog>(149);
        builder.AddComponentReferenceCapture(150, value => messageDialog = (CustomerMessageDialog)value);
        builder.CloseComponent();
        builder.AddMarkupContent(151, "\r\n");
        builder.OpenComponent<CustomerFormDialog>(152);
        // After a create or edit is saved, the grid re-queries with the current _query, so the
        // active filters stay in place.
        builder.AddComponentParameter(153, "Saved", EventCallback.Factory.Create(this, RefreshGridAsync));
        builder.AddComponentReferenceCapture(154, value => formDialog = (CustomerFormDialog)value);
        builder.CloseComponent();
    }

    /// <summary>
    /// The access result is stored before isLoading is cleared. The render that follows
    /// initialization then picks the authorized or empty branch, never the spinner.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        _authorized = await RoleAccess.EnsureAsync(AuthService, Navigation);
        isLoading = false;
    }

    private async Task SelectSegmentAsync(CustomerSegment? value)
    {
        segment = value;
        await ApplySearch();
    }

    private async Task SelectInactiveDaysAsync(int? value)
    {
        // Falls back to 30 when the chips send null, so an Inactive search always has a window.
        inactiveDays = value ?? DefaultInactiveDays;
        await ApplySearch();
    }

    /// <summary>
    /// Builds the query from scratch each time. For example, name " Ana ", blank phone, segment
    /// Inactive and 60 days give name="Ana", segment="Inactive" and inactiveDays=60. A later call
    /// with the name cleared drops the name parameter completely.
    /// </summary>
    private async Task ApplySearch()
    {
        var query = new Query();

        if (!string.IsNullOrWhiteSpace(filterName))
            query = query.AddParams("name", filterName.Trim());

        if (!string.IsNullOrWhiteSpace(filterPhone))
            query = query.AddParams("phone", filterPhone.Trim());

        // The enum name is sent as text, for example "Frequent", so the server must parse the same
        // names.
        if (segment is CustomerSegment s)
            query = query.AddParams("segment", s.ToString());

        if (segment == CustomerSegment.Inactive)
            query = query.AddParams("inactiveDays", inactiveDays ?? DefaultInactiveDays);

        _query = query;

        // Before the grid exists, only _query is updated. The grid picks it up through its
        // parameter when it first renders.
        if (_grid is not null)
            await _grid.Refresh();
    }

    private async Task ClearSearch()
    {
        // Only the text filters are reset. The segment and the inactivity window stay as they are.
        filterName = null;
        filterPhone = null;
        await ApplySearch();
    }

    private async Task OnSearchKey(KeyboardEventArgs e)
    {
        // Both the main Enter key and the keypad Enter trigger the search. Other keys are ignored.
        if (e.Key is "Enter" or "NumpadEnter")
            await ApplySearch();
    }

    /// <summary>
    /// Counts calendar days between dates converted to Brazil time, not elapsed hours. An order at
    /// 23:50 seen at 00:10 the next day gives 1, shown as "Ontem". A null date shows a dash, and
    /// same-day or future dates give 0 or less, shown as "Hoje".
    /// </summary>
    private static string LastOrderLabel(DateTimeOffset? lastOrderAt)
    {
        if (lastOrderAt is not DateTimeOffset dt)
            return "—";

        var days = (StoreRules.BrazilNow().Date - StoreRules.ToBrazil(dt).Date).Days;

        return days switch
        {
            <= 0 => "Hoje",
            1 => "Ontem",
            _ => $"Há {days} dias",
        };
    }

    [Inject]
    private IToastService Toast { get; set; } = default!;

    [Inject]
    private NavigationManager Navigation { get; set; } = default!;

    [Inject]
    private IAuthService AuthService { get; set; } = default!;

    [Inject]
    private ICustomerService CustomerService { get; set; } = default!;

    private void OpenCreateModal()
    {
        // Does nothing if the dialog reference is not yet captured.
        formDialog?.OpenCreate();
    }

    private void OpenEditModal(CustomerListItemResponse customer)
    {
        formDialog?.OpenEdit(customer);
    }

    private async Task RefreshGridAsync()
    {
        if (_grid is not null)
            await _grid.Refresh();
    }

    /// <summary>
    /// Reentrancy flag. It is set for the whole delete flow, including the confirmation prompt, and
    /// cleared in finally on every exit path.
    /// </summary>
    private bool busy;

    /// <summary>
    /// The order is confirm, then call the service, then refresh, then toast. A cancel or a failed
    /// delete returns early with the grid untouched, and finally still clears busy.
    /// </summary>
    private async Task DeleteCustomer(CustomerListItemResponse customer)
    {
        if (busy)
            return;

        busy = true;
        try
        {
            // The confirmation text quotes the customer's name so the user can check which row is
            // about to be removed.
            var confirmed = await Toast.ConfirmAsync($"Excluir o cliente \"{customer.Name}\"?");

            if (!confirmed)
                return;

            var result = await CustomerService.DeleteAsync(customer.Id);

            if (!result.Success)
            {
                // The service's own message is shown when there is one. Otherwise the generic text
                // is used.
                Toast.Error(result.ErrorMessage ?? "Não foi possível excluir o cliente.");
                return;
            }

            // The grid is refreshed before the success toast, so the deleted row is already gone
            // when the message appears.
            await RefreshGridAsync();
            Toast.Success("Cliente excluído.");
        }
        finally
        {
            busy = false;
        }
    }
}
