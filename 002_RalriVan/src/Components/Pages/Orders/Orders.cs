/*
 * Routable page at /order that lists orders, with search, status, source, payment and date
 * filters, paging, and child dialogs for new or edited orders, details, payment, printing and
 * status changes. The render tree is built by hand. Filter controls write into private fields, and
 * their change handlers reset to page 1 and call LoadOrders; hub events and child dialog callbacks
 * call LoadOrders too. Page 1 comes from the API when online, with locally pending orders placed
 * in front, and falls back to stored offline orders filtered in memory by FilterLocal; later pages
 * come only from the API. A version counter shared by all loads means only the newest call writes
 * results, and selectedOrder is shared by the status dialog and the details dialog.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading;
using System.Threading.Tasks;
using RalriVan.Components.Shared;
using RalriVan.Models;
using RalriVan.Services.Auth.Interfaces;
using RalriVan.Services.Notification.Interfaces;
using RalriVan.Services.Offline;
using RalriVan.Services.Order.Interfaces;
using RalriVan.Services.Payment.Interfaces;
using RalriVan.Shared.Enums;
using RalriVan.Shared.Models.Order;
using RalriVan.Utilities;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Syncfusion.Blazor.Buttons;
using Syncfusion.Blazor.Calendars;
using Syncfusion.Blazor.DropDowns;
using Syncfusion.Blazor.Inputs;
using Syncfusion.Blazor.Popups;
using Syncfusion.Blazor.Spinner;

namespace RalriVan.Components.Pages.Orders
{
    /// <summary>
    /// The page implements IAsyncDisposable so DisposeAsync can detach the hub event handlers that
    /// InitializeSignalR attaches.
    /// </summary>
    [Route("/order")]
    public class Orders : ComponentBase, IAsyncDisposable
    {
        /// <summary>
        /// Scoped CSS attribute name. It is added as a valueless attribute to every rendered
        /// element and also appears literally inside the markup strings, so both places must carry
        /// the same value for the page styles to apply.
        /// </summary>
        private const string CssScope = "b-0oxq5am0w5";

        /// <summary>
        /// All injected services are set by the framework before OnInitializedAsync runs, so they
        /// can be used there and from every handler.
        /// </summary>
        [Inject] private IToastService Toast { get; set; }
        [Inject] private NavigationManager Navigation { get; set; }
        [Inject] private IConnectivityService Connectivity { get; set; }
        [Inject] private IOfflineOrderService OfflineOrders { get; set; }
        [Inject] private IPaymentService PaymentService { get; set; }
        [Inject] private INotificationHubService NotificationHub { get; set; }
        [Inject] private IAuthService AuthService { get; set; }
        [Inject] private IOrderService OrderService { get; set; }

        /// <summary>
        /// Orders currently shown. Each completed load replaces the whole list and never edits it
        /// in place, so the render loop always iterates a complete list.
        /// </summary>
        private List<OrderResponse> orders = new List<OrderResponse>();
        /// <summary>
        /// Starts true so the spinner shows until the first load finishes. Only the API path for
        /// pages after the first sets it back to true.
        /// </summary>
        private bool isLoading = true;
        /// <summary>
        /// 1-based page number. Page 1 uses the API-with-offline-fallback path in LoadOrders, and
        /// any other page is API only.
        /// </summary>
        private int pageIndex = 1;
        private int pageSize = 10;
        /// <summary>
        /// Upper bound used by GoToPage. It is set from the server's TotalPages, or to 1 when the
        /// server reports zero or the list came from the offline store.
        /// </summary>
        private int totalPages = 1;
        /// <summary>
        /// Empty or whitespace means no search. BuildFilters sends null for it, and FilterLocal
        /// then skips the text match.
        /// </summary>
        private string searchTerm = string.Empty;
        /// <summary>
        /// Filter fields hold the Value of the chosen option record. Null or empty means no filter
        /// for both BuildFilters and FilterLocal.
        /// </summary>
        private string filterStatus;
        private string sourceFilter;
        private string paymentFilter;
        /// <summary>
        /// Picked calendar days. Only the date part is used, and BuildFilters and FilterLocal widen
        /// it to whole days.
        /// </summary>
        private DateTime? dateFrom;
        private DateTime? dateTo;

        /// <summary>
        /// Built once in the static constructor and shared by every instance of the page.
        /// </summary>
        private static readonly List<StatusFilterOption> statusFilterOptions;
        private static readonly int[] pageSizeOptions;

        /// <summary>
        /// Rebuilt by OpenStatusModal for the order being edited, so the status dropdown lists what
        /// OrderDisplay.GetSelectableStatuses returns for that order.
        /// </summary>
        private List<StatusOption> statusOptions = new List<StatusOption>();
        /// <summary>
        /// Value bound to the status dropdown. OpenStatusModal seeds it with the order's current
        /// status and UpdateStatus sends it. Closing the dialog does not reset it.
        /// </summary>
        private OrderStatus newStatus = OrderStatus.Pending;

        /// <summary>
        /// Each Value string is compared with o.Source.ToString() in FilterLocal and is also sent
        /// as-is to the server. The empty first entry clears the filter.
        /// </summary>
        private readonly List<SourceFilterOption> sourceFilterOptions = new List<SourceFilterOption>
        {
            new SourceFilterOption("", "Todas"),
            new SourceFilterOption("App", "Web"),
            new SourceFilterOption("IFood", "iFood"),
            new SourceFilterOption("Food99", "99Food"),
            new SourceFilterOption("Counter", "Balcão"),
            new SourceFilterOption("Table", "Mesa"),
            new SourceFilterOption("WhatsApp", "WhatsApp")
        };

        /// <summary>
        /// FilterLocal treats "Paid" as OrderDisplay.IsFullyPaid and any other non-blank value,
        /// here "Pending", as OrderDisplay.CanCollect.
        /// </summary>
        private readonly List<PaymentFilterOption> paymentFilterOptions = new List<PaymentFilterOption>
        {
            new PaymentFilterOption("", "Todos"),
            new PaymentFilterOption("Paid", "Pago"),
            new PaymentFilterOption("Pending", "A pagar")
        };

        /// <summary>
        /// Child component references filled by AddComponentReferenceCapture during rendering. They
        /// stay null until the first render completes, which is why they are used only from click,
        /// child or hub handlers.
        /// </summary>
        private OrderModal orderModal;
        private bool showStatusModal;
        /// <summary>
        /// Order that the status dialog or the details dialog is working on. Both read this one
        /// field, so when CloseStatusModal clears it, the details dialog also receives null.
        /// </summary>
        private OrderResponse selectedOrder;
        /// <summary>
        /// Blocks a second UpdateStatus while a change is in flight, and drives the disabled state
        /// and label of the confirm button.
        /// </summary>
        private bool isSaving;
        private bool showDetailsModal;
        private PaymentModal paymentModal;
        /// <summary>
        /// The hub handler null-checks this reference, which covers a notification that arrives
        /// before the first render has captured the panel.
        /// </summary>
        private IFoodDisputesPanel disputesPanel;
        /// <summary>
        /// Incremented by every LoadOrders call. Each load keeps its own number and drops its
        /// results once the field has moved on. Example: a page 1 load takes version 4, then a
        /// filter change starts version 5; when request 4 returns, the check 4 != 5 discards it.
        /// </summary>
        private int loadVersion;
        /// <summary>
        /// Token source for the pending 350 ms search delay. Each keystroke cancels the previous
        /// one and replaces it, and DisposeAsync cancels it again.
        /// </summary>
        private CancellationTokenSource searchDebounce;
        private StatusChangeFlow statusChangeFlow;
        private PrinterPicker printerPicker;

        static Orders()
        {
            var options = new List<StatusFilterOption> { new StatusFilterOption("", "Todos") };
            options.AddRange(OrderDisplay.StatusFlow.Select(s => new StatusFilterOption(s.ToString(), OrderDisplay.GetStatusText(s))));
            statusFilterOptions = options;
            // Page sizes offered in the footer. The default pageSize of 10 is among them, so the
            // dropdown starts on a listed value.
            pageSizeOptions = new[] { 5, 10, 15, 25 };
        }

        /// <summary>
        /// The integer in each call is the sequence number that Blazor's diff uses to match frames
        /// between renders. Each call site must keep one fixed literal, including inside lambdas
        /// and loops, or updates are applied to the wrong frames.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "orders-page-wrapper");
            builder.AddAttribute(2, CssScope);
            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", "orders-page");
            builder.AddAttribute(5, CssScope);

            // Cabeçalho
            builder.OpenElement(6, "div");
            builder.AddAttribute(7, "class", "page-header");
            builder.AddAttribute(8, CssScope);
            builder.AddMarkupContent(9, "<h1 b-0oxq5am0w5>Pedidos</h1>\r\n            ");
            builder.OpenComponent<SfButton>(10);
            builder.AddComponentParameter(11, "CssClass", "e-primary pn-hide-mobile");
            builder.AddComponentParameter(12, "IconCss", "e-icons e-plus");
            // orderModal is captured later in this same render, so it is set by the time the
            // button can be clicked.
            builder.AddComponentParameter(13, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, async () => await orderModal.OpenNewAsync(null)));
            builder.AddAttribute(14, "ChildContent", (RenderFragment)(b => b.AddContent(15, "Novo Pedido")));
            builder.CloseComponent();
            builder.AddMarkupContent(16, "\r\n            ");
            // Second entry point to the same OpenNewAsync(null) call as the button above, shown as
            // a floating menu item.
            builder.OpenComponent<FabMenu>(17);
            builder.AddAttribute(18, "ChildContent", (RenderFragment)(b =>
            {
                b.OpenComponent<FabMenuItem>(19);
                b.AddComponentParameter(20, "Label", "Novo pedido");
                b.AddComponentParameter(21, "OnClick", EventCallback.Factory.Create(this, async () => await orderModal.OpenNewAsync(null)));
                b.CloseComponent();
            }));
            builder.CloseComponent();
            builder.CloseElement();
            builder.AddMarkupContent(22, "\r\n\r\n        ");

            // Filtros
            builder.OpenElement(23, "div");
            builder.AddAttribute(24, "class", "filters-section");
            builder.AddAttribute(25, CssScope);
            builder.OpenElement(26, "div");
            builder.AddAttribute(27, "class", "search-filter");
            builder.AddAttribute(28, CssScope);
            builder.AddMarkupContent(29, "<label b-0oxq5am0w5>Buscar:</label>\r\n                ");
            builder.OpenComponent<SfTextBox>(30);
            builder.AddComponentParameter(31, "CssClass", "search-input");
            builder.AddComponentParameter(32, "Placeholder", "Buscar por cliente, telefone ou nº da comanda...");
            builder.AddComponentParameter(33, "ShowClearButton", true);
            // Input fires on every keystroke and feeds the debounce in OnSearchTermInput.
            // ValueChanged also writes searchTerm but starts no load.
            builder.AddComponentParameter(34, "Input", EventCallback.Factory.Create<Syncfusion.Blazor.Inputs.InputEventArgs>(this, args => OnSearchTermInput(args.Value)));
            builder.AddComponentParameter(35, "Value", searchTerm);
            builder.AddComponentParameter(36, "ValueChanged", EventCallback.Factory.Create<string>(this, value => searchTerm = value));
            builder.AddComponentParameter(37, "ValueExpression", (Expression<Func<string>>)(() => searchTerm));
            builder.CloseComponent();
            builder.CloseElement();
            builder.AddMarkupContent(38, "\r\n\r\n            ");

            builder.OpenElement(39, "div");
            builder.AddAttribute(40, "class", "filter-row");
            builder.AddAttribute(41, CssScope);

            builder.OpenElement(42, "div");
            builder.AddAttribute(43, "class", "filter-group");
            builder.AddAttribute(44, CssScope);
            builder.AddMarkupContent(45, "<label b-0oxq5am0w5>Status:</label>\r\n                    ");
            // ValueChanged keeps filterStatus in step with the dropdown. The ValueChange event
            // handler below is what resets to page 1 and reloads.
            builder.OpenComponent<SfDropDownList<string, StatusFilterOption>>(46);
            builder.AddComponentParameter(47, "CssClass", "filter-select");
            builder.AddComponentParameter(48, "DataSource", (IEnumerable<StatusFilterOption>)statusFilterOptions);
            builder.AddComponentParameter(49, "Value", filterStatus);
            builder.AddComponentParameter(50, "ValueChanged", EventCallback.Factory.Create<string>(this, value => filterStatus = value));
            builder.AddComponentParameter(51, "ValueExpression", (Expression<Func<string>>)(() => filterStatus));
            builder.AddAttribute(52, "ChildContent", (RenderFragment)(b =>
            {
                // Maps the dropdown's text and value to the Text and Value properties of the
                // option records.
                b.OpenComponent<DropDownListFieldSettings>(53);
                b.AddComponentParameter(54, "Text", "Text");
                b.AddComponentParameter(55, "Value", "Value");
                b.CloseComponent();
                b.AddMarkupContent(56, "\r\n                        ");
                b.OpenComponent<DropDownListEvents<string, StatusFilterOption>>(57);
                b.AddComponentParameter(58, "ValueChange", EventCallback.Factory.Create<Syncfusion.Blazor.DropDowns.ChangeEventArgs<string, StatusFilterOption>>(this, OnStatusFilterChange));
                b.CloseComponent();
            }));
            builder.CloseComponent();
            builder.CloseElement();
            builder.AddMarkupContent(59, "\r\n\r\n                ");

            builder.OpenElement(60, "div");
            builder.AddAttribute(61, "class", "filter-group");
            builder.AddAttribute(62, CssScope);
            builder.AddMarkupContent(63, "<label b-0oxq5am0w5>Origem:</label>\r\n                    ");
            builder.OpenComponent<SfDropDownList<string, SourceFilterOption>>(64);
            builder.AddComponentParameter(65, "CssClass", "filter-select");
            builder.AddComponentParameter(66, "DataSource", (IEnumerable<SourceFilterOption>)sourceFilterOptions);
            builder.AddComponentParameter(67, "Value", sourceFilter);
            builder.AddComponentParameter(68, "ValueChanged", EventCallback.Factory.Create<string>(this, value => sourceFilter = value));
            builder.AddComponentParameter(69, "ValueExpression", (Expression<Func<string>>)(() => sourceFilter));
            builder.AddAttribute(70, "ChildContent", (RenderFragment)(b =>
            {
                b.OpenComponent<DropDownListFieldSettings>(71);
                b.AddComponentParameter(72, "Text", "Text");
                b.AddComponentParameter(73, "Value", "Value");
                b.CloseComponent();
                b.AddMarkupContent(74, "\r\n                        ");
                b.OpenComponent<DropDownListEvents<string, SourceFilterOption>>(75);
                b.AddComponentParameter(76, "ValueChange", EventCallback.Factory.Create<Syncfusion.Blazor.DropDowns.ChangeEventArgs<string, SourceFilterOption>>(this, OnSourceFilterChange));
                b.CloseComponent();
            }));
            builder.CloseComponent();
            builder.CloseElement();
            builder.AddMarkupContent(77, "\r\n\r\n                ");

            builder.OpenElement(78, "div");
            builder.AddAttribute(79, "class", "filter-group");
            builder.AddAttribute(80, CssScope);
            builder.AddMarkupContent(81, "<label b-0oxq5am0w5>Pagamento:</label>\r\n                    ");
            builder.OpenComponent<SfDropDownList<string, PaymentFilterOption>>(82);
            builder.AddComponentParameter(83, "CssClass", "filter-select");
            builder.AddComponentParameter(84, "DataSource", (IEnumerable<PaymentFilterOption>)paymentFilterOptions);
            builder.AddComponentParameter(85, "Value", paymentFilter);
            builder.AddComponentParameter(86, "ValueChanged", EventCallback.Factory.Create<string>(this, value => paymentFilter = value));
            builder.AddComponentParameter(87, "ValueExpression", (Expression<Func<string>>)(() => paymentFilter));
            builder.AddAttribute(88, "ChildContent", (RenderFragment)(b =>
            {
                b.OpenComponent<DropDownListFieldSettings>(89);
                b.AddComponentParameter(90, "Text", "Text");
                b.AddComponentParameter(91, "Value", "Value");
                b.CloseComponent();
                b.AddMarkupContent(92, "\r\n                        ");
                b.OpenComponent<DropDownListEvents<string, PaymentFilterOption>>(93);
                b.AddComponentParameter(94, "ValueChange", EventCallback.Factory.Create<Syncfusion.Blazor.DropDowns.ChangeEventArgs<string, PaymentFilterOption>>(this, OnPaymentFilterChange));
                b.CloseComponent();
            }));
            builder.CloseComponent();
            builder.CloseElement();
            builder.AddMarkupContent(95, "\r\n\r\n                ");

            builder.OpenElement(96, "div");
            builder.AddAttribute(97, "class", "filter-group");
            builder.AddAttribute(98, CssScope);
            builder.AddMarkupContent(99, "<label b-0oxq5am0w5>De:</label>\r\n                    ");
            // Both date pickers share OnDateFilterChange, which reads dateFrom and dateTo from the
            // fields written by ValueChanged and ignores its event argument.
            builder.OpenComponent<SfDatePicker<DateTime?>>(100);
            builder.AddComponentParameter(101, "CssClass", "filter-select");
            builder.AddComponentParameter(102, "Format", "dd/MM/yyyy");
            builder.AddComponentParameter(103, "Value", dateFrom);
            builder.AddComponentParameter(104, "ValueChanged", EventCallback.Factory.Create<DateTime?>(this, value => dateFrom = value));
            builder.AddComponentParameter(105, "ValueExpression", (Expression<Func<DateTime?>>)(() => dateFrom));
            builder.AddAttribute(106, "ChildContent", (RenderFragment)(b =>
            {
                b.OpenComponent<DatePickerEvents<DateTime?>>(107);
                b.AddComponentParameter(108, "ValueChange", EventCallback.Factory.Create<Syncfusion.Blazor.Calendars.ChangedEventArgs<DateTime?>>(this, OnDateFilterChange));
                b.CloseComponent();
            }));
            builder.CloseComponent();
            builder.CloseElement();
            builder.AddMarkupContent(109, "\r\n\r\n                ");

            builder.OpenElement(110, "div");
            builder.AddAttribute(111, "class", "filter-group");
            builder.AddAttribute(112, CssScope);
            builder.AddMarkupContent(113, "<label b-0oxq5am0w5>Até:</label>\r\n                    ");
            builder.OpenComponent<SfDatePicker<DateTime?>>(114);
            builder.AddComponentParameter(115, "CssClass", "filter-select");
            builder.AddComponentParameter(116, "Format", "dd/MM/yyyy");
            builder.AddComponentParameter(117, "Value", dateTo);
            builder.AddComponentParameter(118, "ValueChanged", EventCallback.Factory.Create<DateTime?>(this, value => dateTo = value));
            builder.AddComponentParameter(119, "ValueExpression", (Expression<Func<DateTime?>>)(() => dateTo));
            builder.AddAttribute(120, "ChildContent", (RenderFragment)(b =>
            {
                b.OpenComponent<DatePickerEvents<DateTime?>>(121);
                b.AddComponentParameter(122, "ValueChange", EventCallback.Factory.Create<Syncfusion.Blazor.Calendars.ChangedEventArgs<DateTime?>>(this, OnDateFilterChange));
                b.CloseComponent();
            }));
            builder.CloseComponent();
            builder.CloseElement();
            builder.AddMarkupContent(123, "\r\n\r\n                ");

            // Resets every filter and the search term, then reloads page 1 through ClearFilters.
            builder.OpenComponent<SfButton>(124);
            builder.AddComponentParameter(125, "IconCss", "e-icons e-refresh");
            builder.AddComponentParameter(126, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, ClearFilters));
            builder.AddComponentParameter(127, "Title", "Limpar filtros");
            builder.AddAttribute(128, "ChildContent", (RenderFragment)(b => b.AddContent(129, "Limpar")));
            builder.CloseComponent();
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(130, "\r\n\r\n        ");

            // The reference is kept so HandleOrderStatusChanged can ask the panel to reload when
            // an order reports DISPUTE.
            builder.OpenComponent<IFoodDisputesPanel>(131);
            builder.AddComponentReferenceCapture(132, component => disputesPanel = (IFoodDisputesPanel)component);
            builder.CloseComponent();
            builder.AddMarkupContent(133, "\r\n\r\n        ");

            // Lista de pedidos
            builder.OpenElement(134, "div");
            builder.AddAttribute(135, "class", "orders-content");
            builder.AddAttribute(136, CssScope);
            // Three exclusive states: a spinner while loading, an empty message when a finished
            // load returned nothing, and otherwise one OrderCard per order.
            if (isLoading)
            {
                builder.OpenElement(137, "div");
                builder.AddAttribute(138, "class", "grid-loading");
                builder.AddAttribute(139, CssScope);
                builder.OpenComponent<SfSpinner>(140);
                builder.AddComponentParameter(141, "Visible", true);
                builder.CloseComponent();
                builder.CloseElement();
            }
            else if (orders.Count == 0)
            {
                builder.AddMarkupContent(142, "<div class=\"empty-state\" b-0oxq5am0w5><p b-0oxq5am0w5>Nenhum pedido encontrado.</p></div>");
            }
            else
            {
                builder.OpenElement(143, "div");
                builder.AddAttribute(144, "class", "orders-list");
                builder.AddAttribute(145, CssScope);
                // Every card gets the same sequence numbers and no key, so Blazor matches cards by
                // position when the list changes.
                foreach (var order in orders)
                {
                    builder.OpenComponent<OrderCard>(146);
                    builder.AddComponentParameter(147, "Order", order);
                    builder.AddComponentParameter(148, "OnDetails", EventCallback.Factory.Create<OrderResponse>(this, ViewOrder));
                    builder.AddComponentParameter(149, "OnPrint", EventCallback.Factory.Create<OrderResponse>(this, PrintOrder));
                    builder.AddComponentParameter(150, "OnStatus", EventCallback.Factory.Create<OrderResponse>(this, OpenStatusModal));
                    builder.AddComponentParameter(151, "OnPayment", EventCallback.Factory.Create<OrderResponse>(this, OpenPaymentModal));
                    // Edit opens the shared order modal with a false second argument, and a later
                    // save comes back through OnSaved.
                    builder.AddComponentParameter(152, "OnEdit", EventCallback.Factory.Create<OrderResponse>(this, o => orderModal.OpenEditAsync(o, false)));
                    builder.CloseComponent();
                }
                builder.CloseElement();
            }
            builder.CloseElement();

            // Paginação
            if (!isLoading && orders.Count > 0)
            {
                // Shown only when a finished load has orders, so an empty result hides both the
                // page size selector and the pager.
                builder.OpenElement(153, "div");
                builder.AddAttribute(154, "class", "pagination-footer");
                builder.AddAttribute(155, CssScope);
                builder.OpenElement(156, "div");
                builder.AddAttribute(157, "class", "page-size-control");
                builder.AddAttribute(158, CssScope);
                builder.AddMarkupContent(159, "<label for=\"page-size-select\" b-0oxq5am0w5>Itens por página</label>\r\n                    ");
                // As with the filters, ValueChanged updates pageSize, and the ValueChange handler
                // OnPageSizeChanged decides whether to reload.
                builder.OpenComponent<SfDropDownList<int, int>>(160);
                builder.AddComponentParameter(161, "CssClass", "page-size-select");
                builder.AddComponentParameter(162, "DataSource", (IEnumerable<int>)pageSizeOptions);
                builder.AddComponentParameter(163, "Value", pageSize);
                builder.AddComponentParameter(164, "ValueChanged", EventCallback.Factory.Create<int>(this, value => pageSize = value));
                builder.AddComponentParameter(165, "ValueExpression", (Expression<Func<int>>)(() => pageSize));
                builder.AddAttribute(166, "ChildContent", (RenderFragment)(b =>
                {
                    b.OpenComponent<DropDownListEvents<int, int>>(167);
                    b.AddComponentParameter(168, "ValueChange", EventCallback.Factory.Create<Syncfusion.Blazor.DropDowns.ChangeEventArgs<int, int>>(this, OnPageSizeChanged));
                    b.CloseComponent();
                }));
                builder.CloseComponent();
                builder.CloseElement();
                builder.AddMarkupContent(169, "\r\n                ");
                // The pager reports a requested page, and GoToPage ignores requests outside
                // 1..totalPages or equal to the current page.
                builder.OpenComponent<Pager>(170);
                builder.AddComponentParameter(171, "PageIndex", pageIndex);
                builder.AddComponentParameter(172, "TotalPages", totalPages);
                builder.AddComponentParameter(173, "OnPageChange", EventCallback.Factory.Create<int>(this, GoToPage));
                builder.CloseComponent();
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(174, "\r\n");

            builder.OpenComponent<OrderModal>(175);
            // Any save in the order modal reloads the current page with the current filters.
            builder.AddComponentParameter(176, "OnSaved", EventCallback.Factory.Create(this, OnOrderSaved));
            builder.AddComponentReferenceCapture(177, component => orderModal = (OrderModal)component);
            builder.CloseComponent();
            builder.AddMarkupContent(178, "\r\n\r\n");

            // Modal de status
            builder.OpenComponent<SfDialog>(179);
            builder.AddComponentParameter(180, "IsModal", true);
            builder.AddComponentParameter(181, "ShowCloseIcon", true);
            builder.AddComponentParameter(182, "Header", "Atualizar Status do Pedido");
            builder.AddComponentParameter(183, "Width", "480px");
            builder.AddComponentParameter(184, "Visible", showStatusModal);
            builder.AddComponentParameter(185, "VisibleChanged", EventCallback.Factory.Create<bool>(this, value => showStatusModal = value));
            builder.AddAttribute(186, "ChildContent", (RenderFragment)(dialog =>
            {
                dialog.OpenComponent<DialogTemplates>(187);
                dialog.AddAttribute(188, "Content", (RenderFragment)(content =>
                {
                    // Content is built only while an order is selected, so the dropdown never
                    // renders against a null order.
                    if (selectedOrder != null)
                    {
                        content.OpenElement(189, "div");
                        content.AddAttribute(190, "class", "form-group");
                        content.AddAttribute(191, CssScope);
                        content.AddMarkupContent(192, "<label b-0oxq5am0w5>Novo Status</label>\r\n                ");
                        content.OpenComponent<SfDropDownList<OrderStatus, StatusOption>>(193);
                        content.AddComponentParameter(194, "CssClass", "form-select");
                        // statusOptions is rebuilt per order in OpenStatusModal, so the choices
                        // differ from one order to the next.
                        content.AddComponentParameter(195, "DataSource", (IEnumerable<StatusOption>)statusOptions);
                        content.AddComponentParameter(196, "Value", newStatus);
                        content.AddComponentParameter(197, "ValueChanged", EventCallback.Factory.Create<OrderStatus>(this, value => newStatus = value));
                        content.AddComponentParameter(198, "ValueExpression", (Expression<Func<OrderStatus>>)(() => newStatus));
                        content.AddAttribute(199, "ChildContent", (RenderFragment)(b =>
                        {
                            b.OpenComponent<DropDownListFieldSettings>(200);
                            b.AddComponentParameter(201, "Text", "Text");
                            b.AddComponentParameter(202, "Value", "Value");
                            b.CloseComponent();
                        }));
                        content.CloseComponent();
                        content.CloseElement();
                    }
                }));
                dialog.AddAttribute(203, "FooterTemplate", (RenderFragment)(footer =>
                {
                    footer.OpenComponent<SfButton>(204);
                    footer.AddComponentParameter(205, "CssClass", "e-flat");
                    footer.AddComponentParameter(206, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, CloseStatusModal));
                    footer.AddAttribute(207, "ChildContent", (RenderFragment)(b => b.AddContent(208, "Cancelar")));
                    footer.CloseComponent();
                    footer.AddMarkupContent(209, "\r\n            ");
                    footer.OpenComponent<SfButton>(210);
                    footer.AddComponentParameter(211, "CssClass", "e-primary");
                    // Disabled while isSaving, so confirm cannot be pressed again until the
                    // finally block in UpdateStatus clears the flag.
                    footer.AddComponentParameter(212, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, UpdateStatus));
                    footer.AddComponentParameter(213, "Disabled", isSaving);
                    footer.AddAttribute(214, "ChildContent", (RenderFragment)(b => b.AddContent(215, isSaving ? "Atualizando..." : "Atualizar")));
                    footer.CloseComponent();
                }));
                dialog.CloseComponent();
            }));
            builder.CloseComponent();
            builder.AddMarkupContent(216, "\r\n\r\n");

            builder.OpenComponent<PrinterPicker>(217);
            builder.AddComponentReferenceCapture(218, component => printerPicker = (PrinterPicker)component);
            builder.CloseComponent();
            builder.AddMarkupContent(219, "\r\n\r\n");

            // The details dialog shows selectedOrder. Its OnChanged goes to RefreshAfterPayment,
            // which passes in the reloaded copy of the same order.
            builder.OpenComponent<OrderDetailsDialog>(220);
            builder.AddComponentParameter(221, "Order", selectedOrder);
            builder.AddComponentParameter(222, "OnPrint", EventCallback.Factory.Create<OrderResponse>(this, PrintOrder));
            builder.AddComponentParameter(223, "OnChanged", EventCallback.Factory.Create(this, RefreshAfterPayment));
            builder.AddComponentParameter(224, "Visible", showDetailsModal);
            builder.AddComponentParameter(225, "VisibleChanged", EventCallback.Factory.Create<bool>(this, value => showDetailsModal = value));
            builder.CloseComponent();
            builder.AddMarkupContent(226, "\r\n\r\n");

            // Opened on demand by OpenPaymentModal. It reports changes through the same
            // RefreshAfterPayment path as the details dialog.
            builder.OpenComponent<PaymentModal>(227);
            builder.AddComponentParameter(228, "OnChanged", EventCallback.Factory.Create(this, RefreshAfterPayment));
            builder.AddComponentReferenceCapture(229, component => paymentModal = (PaymentModal)component);
            builder.CloseComponent();
            builder.AddMarkupContent(230, "\r\n\r\n");

            // Rendered with no parameters. UpdateStatus calls its PrepareAsync before every status
            // change.
            builder.OpenComponent<StatusChangeFlow>(231);
            builder.AddComponentReferenceCapture(232, component => statusChangeFlow = (StatusChangeFlow)component);
            builder.CloseComponent();
        }

        /// <summary>
        /// Raised by the order modal after a save, and reloads the page currently shown.
        /// </summary>
        private async Task OnOrderSaved()
        {
            await LoadOrders();
        }

        /// <summary>
        /// The payment button lives on a card, so it can only be clicked after the render that
        /// captured paymentModal.
        /// </summary>
        private void OpenPaymentModal(OrderResponse order)
        {
            paymentModal.Open(order);
        }

        /// <summary>
        /// Remembers the open order's Id, reloads, then swaps selectedOrder for the reloaded
        /// instance so the details dialog shows fresh data. If the order is no longer in the list,
        /// for example because it was filtered out or is on another page, the old instance stays
        /// selected.
        /// </summary>
        private async Task RefreshAfterPayment()
        {
            var openId = selectedOrder?.Id;
            await LoadOrders();
            if (openId.HasValue)
            {
                selectedOrder = orders.FirstOrDefault(o => o.Id == openId) ?? selectedOrder;
            }
        }

        /// <summary>
        /// Stops before any hub subscription or load when RoleAccess.EnsureAsync returns false. The
        /// hub start is not awaited, so the first load is not held up by the connection.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            if (!await RoleAccess.EnsureAsync(AuthService, Navigation, new[] { "Waiter" }))
            {
                return;
            }

            _ = InitializeSignalR();
            await LoadOrders();
        }

        /// <summary>
        /// Attaches the four handlers first, then starts the hub. Any exception, including one from
        /// StartAsync, is swallowed, and the list then refreshes only through user actions. The
        /// handlers stay attached either way and are removed in DisposeAsync.
        /// </summary>
        private async Task InitializeSignalR()
        {
            try
            {
                NotificationHub.OnNewOrder += HandleNewOrder;
                NotificationHub.OnOrderChanged += HandleOrderChanged;
                NotificationHub.OnOrderStatusChanged += HandleOrderStatusChanged;
                NotificationHub.OnPaymentStatusChanged += HandlePaymentStatusChanged;
                await NotificationHub.StartAsync();
            }
            catch
            {
            }
        }

        /// <summary>
        /// New and changed orders both reload the current page through ReloadOrders.
        /// </summary>
        private void HandleNewOrder(NewOrderNotification notification)
        {
            ReloadOrders();
        }

        private void HandleOrderChanged(OrderChangedNotification notification)
        {
            ReloadOrders();
        }

        /// <summary>
        /// Hub events can be raised outside the renderer's context, so the load runs inside
        /// InvokeAsync. The returned task is not awaited, so the hub callback returns at once. The
        /// extra StateHasChanged covers LoadOrders paths that return without rendering.
        /// </summary>
        private void ReloadOrders()
        {
            InvokeAsync(async () =>
            {
                await LoadOrders();
                StateHasChanged();
            });
        }

        /// <summary>
        /// Besides reloading, a new status equal to DISPUTE (ignoring case) also reloads the
        /// disputes panel. That step is skipped if the panel reference is not captured yet.
        /// </summary>
        private void HandleOrderStatusChanged(OrderStatusChangedNotification notification)
        {
            InvokeAsync(async () =>
            {
                await LoadOrders();
                if (string.Equals(notification.NewStatus, "DISPUTE", StringComparison.OrdinalIgnoreCase) && disputesPanel != null)
                {
                    await disputesPanel.ReloadAsync();
                }
                StateHasChanged();
            });
        }

        /// <summary>
        /// Payment changes reload the list so the cards and the payment filter reflect the new
        /// state.
        /// </summary>
        private void HandlePaymentStatusChanged(PaymentStatusChangedNotification notification)
        {
            InvokeAsync(async () =>
            {
                await LoadOrders();
                StateHasChanged();
            });
        }

        /// <summary>
        /// Maps the page's filter fields into the server request, turning blank strings into null.
        /// Dates become whole-day bounds: dateTo on day D gives D at 23:59:59.9999999, one tick
        /// before the next midnight, so the last day is fully included. new
        /// DateTimeOffset(DateTime) takes its offset from the value's Kind, using the local zone
        /// for Local and Unspecified values.
        /// </summary>
        private OrderFilterRequest BuildFilters()
        {
            DateTimeOffset? from = dateFrom.HasValue
                ? new DateTimeOffset(dateFrom.Value.Date)
                : null;
            DateTimeOffset? to = dateTo.HasValue
                ? new DateTimeOffset(dateTo.Value.Date.AddDays(1).AddTicks(-1))
                : null;

            return new OrderFilterRequest(
                1,
                10,
                string.IsNullOrWhiteSpace(searchTerm) ? null : searchTerm,
                string.IsNullOrWhiteSpace(filterStatus) ? null : filterStatus,
                string.IsNullOrWhiteSpace(sourceFilter) ? null : sourceFilter,
                string.IsNullOrWhiteSpace(paymentFilter) ? null : paymentFilter,
                from,
                to);
        }

        /// <summary>
        /// Loads the current page into orders. For page 1 it tries LoadFirstPageFromApiAsync when
        /// online. If that returns false and this call is still current, it shows offline-store
        /// orders filtered by FilterLocal. Other pages come from the API, or restart at page 1 when
        /// offline. Each await is followed by a version check, so only the newest call writes
        /// state.
        /// </summary>
        private async Task LoadOrders()
        {
            // Captures this call's number. Any later call bumps loadVersion and makes this one
            // stale.
            var version = ++loadVersion;

            if (pageIndex == 1)
            {
                if (Connectivity.IsOnline && await LoadFirstPageFromApiAsync(version))
                {
                    return;
                }
                // A newer load started while the API attempt ran and now owns the state, so this
                // call stops without touching it.
                if (version != loadVersion)
                {
                    return;
                }

                var local = FilterLocal(await OfflineOrders.GetOfflineOrdersAsync());
                if (version != loadVersion)
                {
                    return;
                }

                // Offline data has no server paging, so only the first pageSize matches are shown
                // and the pager shows a single page.
                orders = local.Take(pageSize).ToList();
                totalPages = 1;
                isLoading = false;
                StateHasChanged();
                return;
            }

            // Pages past the first need the server, so when offline the load jumps to page 1,
            // which the local store can answer. The recursive call takes its own version number.
            if (!Connectivity.IsOnline)
            {
                pageIndex = 1;
                await LoadOrders();
                return;
            }

            // Only this path shows the spinner. The page 1 path keeps the old list visible until
            // its replacement is ready.
            isLoading = true;
            StateHasChanged();
            try
            {
                // Like the page 1 path, this request is checked against the version when it
                // returns, so a result for filters that changed while it was in flight is dropped.
                var result = await OrderService.GetAllAsync(pageIndex, pageSize, BuildFilters());
                if (version != loadVersion)
                {
                    return;
                }
                // A null result keeps the previous list and totalPages on screen and reports the
                // failure with a toast.
                if (result == null)
                {
                    Toast.Error("Não foi possível carregar os pedidos do servidor.", null);
                }
                else
                {
                    // Null Items is treated as an empty page, and TotalPages of 0 becomes 1 so the
                    // pager always has at least one page. The page is written to the offline cache
                    // without awaiting.
                    var items = result.Items?.ToList() ?? new List<OrderResponse>();
                    totalPages = result.TotalPages > 0 ? result.TotalPages : 1;
                    OfflineOrders.CacheServerOrdersAsync(items, null);
                    orders = items;
                }
            }
            catch
            {
            }

            // Reached after success, a null result or a swallowed exception, so a current load
            // always clears the spinner. Stale loads returned earlier and leave that to the newer
            // call.
            isLoading = false;
            StateHasChanged();
        }

        /// <summary>
        /// Returns true when the caller must stop, either because the page was shown or because a
        /// newer load superseded this one. Returns false only for a null result or a failing
        /// request, which sends the caller to the offline store. OperationCanceledException is
        /// excluded from the catch, so a cancellation propagates to the caller.
        /// </summary>
        private async Task<bool> LoadFirstPageFromApiAsync(int version)
        {
            try
            {
                var result = await OrderService.GetAllAsync(1, pageSize, BuildFilters());
                if (result == null)
                {
                    return false;
                }
                if (version != loadVersion)
                {
                    return true;
                }

                var apiOrders = result.Items?.ToList() ?? new List<OrderResponse>();
                // The server page is cached without awaiting, so pending local orders are read
                // right away.
                OfflineOrders.CacheServerOrdersAsync(apiOrders, null);

                // Local orders that have not reached the server pass through the same FilterLocal
                // as offline data and go in front of the server page. Example: 2 pending orders
                // plus a server page of 10 show 12 cards, while totalPages still comes from the
                // server alone.
                var pending = FilterLocal(await OfflineOrders.GetPendingLocalOrdersAsync());
                if (version != loadVersion)
                {
                    return true;
                }

                orders = pending.Count > 0 ? pending.Concat(apiOrders).ToList() : apiOrders;
                totalPages = result.TotalPages > 0 ? result.TotalPages : 1;
                isLoading = false;
                StateHasChanged();
                return true;
            }
            catch (Exception ex) when (ex is not OperationCanceledException)
            {
                return false;
            }
        }

        /// <summary>
        /// Shared entry for the filter handlers. resetPage restarts from page 1 because the old
        /// page may not exist under the new filters.
        /// </summary>
        private async Task ReloadOrdersAsync(bool resetPage = false)
        {
            if (resetPage)
            {
                pageIndex = 1;
            }
            await LoadOrders();
        }

        /// <summary>
        /// A null value from a cleared dropdown becomes empty, and both mean no filter.
        /// </summary>
        private async Task OnStatusFilterChange(Syncfusion.Blazor.DropDowns.ChangeEventArgs<string, StatusFilterOption> e)
        {
            filterStatus = e.Value ?? string.Empty;
            await ReloadOrdersAsync(true);
        }

        /// <summary>
        /// searchTerm becomes empty while the other filters become null, and each form reads as no
        /// filter.
        /// </summary>
        private async Task ClearFilters()
        {
            searchTerm = string.Empty;
            filterStatus = null;
            sourceFilter = null;
            paymentFilter = null;
            dateFrom = null;
            dateTo = null;
            await ReloadOrdersAsync(true);
        }

        private async Task OnPaymentFilterChange(Syncfusion.Blazor.DropDowns.ChangeEventArgs<string, PaymentFilterOption> e)
        {
            paymentFilter = e.Value;
            await ReloadOrdersAsync(true);
        }

        /// <summary>
        /// Ignores its argument and reads dateFrom and dateTo from the fields written by the
        /// pickers' ValueChanged bindings.
        /// </summary>
        private async Task OnDateFilterChange(Syncfusion.Blazor.Calendars.ChangedEventArgs<DateTime?> e)
        {
            await ReloadOrdersAsync(true);
        }

        private async Task OnSearchInput()
        {
            await ReloadOrdersAsync(true);
        }

        /// <summary>
        /// Debounces typing: each call cancels the previous delay and starts a new 350 ms one, and
        /// only a call whose delay finishes uncancelled reloads. Example: keys at 0, 200 and 400 ms
        /// cancel the first two delays, so a single reload runs near 750 ms with the full term.
        /// </summary>
        private async Task OnSearchTermInput(string value)
        {
            searchTerm = value ?? string.Empty;
            searchDebounce?.Cancel();
            searchDebounce = new CancellationTokenSource();
            try
            {
                await Task.Delay(350, searchDebounce.Token);
            }
            catch (TaskCanceledException)
            {
                return;
            }
            await OnSearchInput();
        }

        /// <summary>
        /// In-memory copy of the server filters, used for offline and pending local orders. Status
        /// and source match by string form, and dates test CreatedAt in local time. The search term
        /// matches customer name or delivery address ignoring case, phone as an exact substring, or
        /// the order number against the term's digits. Example: the term "mesa 12" gives digits
        /// "12", which matches order number 12.
        /// </summary>
        private List<OrderResponse> FilterLocal(IEnumerable<OrderResponse> source)
        {
            var term = searchTerm?.Trim();
            var digits = new string((term ?? "").Where(char.IsDigit).ToArray());
            DateTime? from = dateFrom.HasValue ? dateFrom.Value.Date : null;
            // The upper bound is the next midnight compared with <, the exclusive form of the
            // one-tick-earlier bound that BuildFilters sends.
            DateTime? to = dateTo.HasValue ? dateTo.Value.Date.AddDays(1) : null;

            return source.Where(o =>
            {
                if (!string.IsNullOrWhiteSpace(filterStatus) && o.Status.ToString() != filterStatus)
                    return false;
                if (!string.IsNullOrWhiteSpace(sourceFilter) && o.Source.ToString() != sourceFilter)
                    return false;
                if (!string.IsNullOrWhiteSpace(paymentFilter)
                    && !(paymentFilter == "Paid" ? OrderDisplay.IsFullyPaid(o) : OrderDisplay.CanCollect(o)))
                    return false;
                if (from.HasValue && !(o.CreatedAt.LocalDateTime >= from.Value))
                    return false;
                if (to.HasValue && !(o.CreatedAt.LocalDateTime < to.Value))
                    return false;
                if (string.IsNullOrWhiteSpace(term))
                    return true;

                return OrderDisplay.GetCustomerName(o).Contains(term, StringComparison.OrdinalIgnoreCase)
                    || (o.Customer?.Phone?.Contains(term) ?? false)
                    || (o.DeliveryAddress?.Contains(term, StringComparison.OrdinalIgnoreCase) ?? false)
                    || (digits.Length > 0 && o.OrderNumber.ToString() == digits);
            }).ToList();
        }

        /// <summary>
        /// Ignores pages outside 1..totalPages and the page already shown, so the pager cannot
        /// start an out-of-range or repeated load.
        /// </summary>
        private async Task GoToPage(int page)
        {
            if (page < 1 || page > totalPages || page == pageIndex)
            {
                return;
            }
            pageIndex = page;
            await LoadOrders();
        }

        /// <summary>
        /// Ignores non-positive sizes and a pick equal to the previous one. A new size always
        /// restarts at page 1 because the old index may exceed the new page count: 45 orders are 9
        /// pages at 5 per page but only 2 at 25.
        /// </summary>
        private async Task OnPageSizeChanged(Syncfusion.Blazor.DropDowns.ChangeEventArgs<int, int> e)
        {
            var size = e.Value;
            if (size <= 0 || e.PreviousItemData == size)
            {
                return;
            }
            pageSize = size;
            pageIndex = 1;
            await LoadOrders();
        }

        private async Task OnSourceFilterChange(Syncfusion.Blazor.DropDowns.ChangeEventArgs<string, SourceFilterOption> e)
        {
            sourceFilter = e.Value;
            await ReloadOrdersAsync(true);
        }

        /// <summary>
        /// Only sets state. The details dialog receives selectedOrder and showDetailsModal on the
        /// re-render that follows the event callback.
        /// </summary>
        private void ViewOrder(OrderResponse order)
        {
            selectedOrder = order;
            showDetailsModal = true;
        }

        /// <summary>
        /// Seeds the dropdown with the order's current status and rebuilds the options for this
        /// order before the dialog is shown.
        /// </summary>
        private void OpenStatusModal(OrderResponse order)
        {
            selectedOrder = order;
            newStatus = order.Status;
            statusOptions = OrderDisplay.GetSelectableStatuses(order)
                .Select(s => new StatusOption(s, OrderDisplay.GetStatusText(s, order)))
                .ToList();
            showStatusModal = true;
        }

        /// <summary>
        /// Also clears selectedOrder, which the details dialog shares.
        /// </summary>
        private void CloseStatusModal()
        {
            showStatusModal = false;
            selectedOrder = null;
        }

        /// <summary>
        /// Returns at once if no order is selected or a save is already running. A null result from
        /// PrepareAsync stops before any server call. On a failed result the dialog stays open and
        /// an error toast shows. On success the dialog closes, the list reloads, and the toast
        /// depends on OrderDisplay.AwaitsIFoodCancellation. The finally block clears isSaving on
        /// every path, and exceptions still propagate.
        /// </summary>
        private async Task UpdateStatus()
        {
            if (selectedOrder == null || isSaving)
            {
                return;
            }

            isSaving = true;
            try
            {
                // PrepareAsync receives the order and target status, and returns the reason codes
                // that are sent with the update.
                var change = await statusChangeFlow.PrepareAsync(selectedOrder, newStatus);
                if (change == null)
                {
                    return;
                }

                // Renders the busy state before the server call.
                StateHasChanged();
                // selectedOrder.Id is read here, before CloseStatusModal clears the field.
                var result = await OrderService.UpdateStatusAsync(
                    selectedOrder.Id,
                    newStatus,
                    change.CancellationReasonCode,
                    change.CancellationReasonDescription,
                    change.DeliveryReasonCode);

                if (!result.Success)
                {
                    Toast.Error(result.ErrorMessage ?? "Não foi possível atualizar o status.", null);
                    return;
                }

                // Closing before the reload clears selectedOrder, but newStatus survives and is
                // still read below.
                CloseStatusModal();
                await LoadOrders();

                if (newStatus == OrderStatus.Cancelled && OrderDisplay.AwaitsIFoodCancellation(result.Data))
                {
                    Toast.Info("Cancelamento enviado ao iFood. O pedido será cancelado quando o iFood confirmar.", null);
                }
                else
                {
                    Toast.Success("Status do pedido atualizado.", null);
                }

                StockAlerts.Warn(Toast, result.Data);
            }
            finally
            {
                isSaving = false;
                StateHasChanged();
            }
        }

        /// <summary>
        /// printerPicker is captured during render, and this method is used by both the cards and
        /// the details dialog.
        /// </summary>
        private void PrintOrder(OrderResponse order)
        {
            printerPicker.Open(order);
        }

        /// <summary>
        /// Detaches the four handlers InitializeSignalR attached, so hub events no longer reach
        /// this page, and cancels any pending search delay so it cannot start a reload. Nothing
        /// here is asynchronous, so it returns a completed ValueTask.
        /// </summary>
        public ValueTask DisposeAsync()
        {
            NotificationHub.OnNewOrder -= HandleNewOrder;
            NotificationHub.OnOrderChanged -= HandleOrderChanged;
            NotificationHub.OnOrderStatusChanged -= HandleOrderStatusChanged;
            NotificationHub.OnPaymentStatusChanged -= HandlePaymentStatusChanged;
            searchDebounce?.Cancel();
            return ValueTask.CompletedTask;
        }

        /// <summary>
        /// Option records for the dropdowns. DropDownListFieldSettings maps their Text and Value
        /// properties by name.
        /// </summary>
        private sealed record StatusFilterOption(string Value, string Text);

        /// <summary>
        /// Value is the OrderStatus itself, so the status dropdown binds directly to newStatus.
        /// </summary>
        private sealed record StatusOption(OrderStatus Value, string Text);

        private record SourceFilterOption(string Value, string Text);

        private record PaymentFilterOption(string Value, string Text);
    }
}
