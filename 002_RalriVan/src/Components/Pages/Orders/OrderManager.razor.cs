/*
 * Hosts the order board page. It draws the header, origin chips, status tabs and either the column
 * board or a single list, plus the dialogs that the card actions open. On init it runs the
 * RoleAccess check, subscribes to the notification hub and connectivity events, loads the board
 * and then the store preferences, starts a 30-second redraw timer and starts the hub; Dispose
 * removes each subscription again. The board script calls back through the JSInvokable methods for
 * single-column mode, double taps and drops. Drops go through MoveOrderAsync, the same path the
 * card buttons use. Child dialogs are captured by reference and report changes through OnChanged,
 * which reloads the board.
 */
using System.Linq.Expressions;
using RalriVan.Components.Shared;
using RalriVan.Models;
using RalriVan.Services.Auth.Interfaces;
using RalriVan.Services.Config.Interfaces;
using RalriVan.Services.Courier.Interfaces;
using RalriVan.Services.Delivery.Interfaces;
using RalriVan.Services.Notification.Interfaces;
using RalriVan.Services.Offline;
using RalriVan.Services.Order.Interfaces;
using RalriVan.Shared.Enums;
using RalriVan.Shared.Models.Company;
using RalriVan.Shared.Models.Delivery;
using RalriVan.Shared.Models.Order;
using RalriVan.Shared.Models.OrderProduct;
using RalriVan.Shared.Rules;
using RalriVan.Utilities;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using Syncfusion.Blazor.Buttons;
using Syncfusion.Blazor.Popups;
using Syncfusion.Blazor.Spinner;

namespace RalriVan.Components.Pages.Orders;

/// <summary>
/// Gestor de Pedidos em kanban: uma coluna por status do fluxo, mutações em tempo real via SignalR.
/// O arraste é só um atalho sobre o mesmo fluxo de troca de status do card.
/// </summary>
[Route("/order-manager")]
public partial class OrderManager : ComponentBase, IDisposable
{
    /// <summary>
    /// Injected services; null! only silences the nullability warning, since Blazor sets them
    /// before OnInitializedAsync runs.
    /// </summary>
    [Inject] private ICourierService CourierService { get; set; } = null!;
    [Inject] private IPartnerDeliveryService PartnerDeliveryService { get; set; } = null!;
    [Inject] private ICompanyService CompanyService { get; set; } = null!;
    [Inject] private IConnectivityService Connectivity { get; set; } = null!;
    [Inject] private IOfflineOrderService OfflineOrders { get; set; } = null!;
    [Inject] private IJSRuntime JS { get; set; } = null!;
    [Inject] private NavigationManager Navigation { get; set; } = null!;
    [Inject] private IToastService Toast { get; set; } = null!;
    [Inject] private INotificationHubService NotificationHub { get; set; } = null!;
    [Inject] private IOrderService OrderService { get; set; } = null!;
    [Inject] private IAuthService AuthService { get; set; } = null!;

    /// <summary>
    /// Starts true so the spinner shows until ShowBoard delivers the first list, from the server or
    /// from the offline cache.
    /// </summary>
    private bool isLoading = true;

    private bool autoAccept;
    /// <summary>
    /// autoAcceptLoaded gates both header switches: until LoadAutoAcceptAsync has read the company,
    /// the switches stay disabled and no value that was never loaded can be flipped.
    /// </summary>
    private bool autoAcceptLoaded;
    private bool savingAutoAccept;
    private bool closedToday;
    private bool savingClosed;

    /// <summary>
    /// Shared by courier cancel, partner cancel and the address-change answer. The two cancels
    /// return on entry when it is set, and the address buttons are disabled by it.
    /// </summary>
    private bool deliveryBusy;
    /// <summary>
    /// Child references are filled by the reference captures at the end of BuildRenderTree, so they
    /// exist only after the first render and are used from events that come later.
    /// </summary>
    private CourierDialog courierDialog = null!;
    private ReasonDialog reasonDialog = null!;
    private StatusChangeFlow statusChangeFlow = null!;
    private PickupCodeDialog pickupCodeDialog = null!;
    /// <summary>
    /// Delivery partners read in LoadAutoAcceptAsync, passed to CourierDialog and to
    /// CanCallCourier; empty until that load succeeds.
    /// </summary>
    private IReadOnlyList<RalriVan.Shared.Enums.DeliveryPartner> partners = [];

    /// <summary>
    /// Cleared when the partner dialog opens, then filled by LoadPartnerDeliveryAsync or by the
    /// panel's DeliveryChanged callback.
    /// </summary>
    private PartnerDeliveryResponse? partnerDelivery;

    private bool trackingBusy;

    /// <summary>
    /// True while MoveOrderAsync runs. It blocks a second move, disables the status buttons and
    /// counts as Busy, so realtime reloads wait for it.
    /// </summary>
    private bool isMoving;
    /// <summary>
    /// The handle the board script uses to call the JSInvokable methods; created on the first
    /// OnAfterRenderAsync and released in Dispose.
    /// </summary>
    private DotNetObjectReference<OrderManager>? _ref;
    private OrderModal orderModal = null!;
    private PaymentModal paymentModal = null!;

    // Diálogo da entrega do parceiro do pedido selecionado.
    private bool showActions;
    /// <summary>
    /// The order shown in the partner dialog. LoadPartnerDeliveryAsync compares against it to drop
    /// a late answer for an order no longer shown, and MoveOrderAsync clears it after a change.
    /// </summary>
    private OrderResponse? actionOrder;

    /// <summary>
    /// Set by OpenDetails on a double tap; showDetails counts as Busy, like showActions.
    /// </summary>
    private bool showDetails;
    private OrderResponse? detailsOrder;
    private PrinterPicker printerPicker = null!;

    // Toques da página lidos num instante em que o board tava ocupado (um arraste, um modal, a impressão):
    // refazer o board na hora mexeria na ordem do card no meio do gesto.
    private bool reloadPending;
    /// <summary>
    /// ORed in ReloadWhenFreeAsync, so if any deferred reload came from a new-order or reconnect
    /// event, the later reload still highlights new orders even when plain reloads were queued too.
    /// </summary>
    private bool detectNewPending;

    /// <summary>
    /// The page is a hand-written render tree. Sequence numbers are fixed literals so the diff
    /// matches the same element between renders, and loops reuse the same numbers for every item.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "om-page");

        // Cabeçalho: resumo do dia, interruptores da loja e novo pedido.
        builder.OpenElement(3, "header");
        builder.AddAttribute(4, "class", "om-head");

        builder.OpenElement(6, "div");
        builder.AddAttribute(7, "class", "om-title");
        builder.AddMarkupContent(9, "<h1>Gestor de Pedidos</h1>");
        builder.OpenElement(10, "span");
        builder.AddAttribute(11, "class", "om-sub");
        builder.AddMarkupContent(13, "Hoje · ");
        // TodayCount and TodayRevenue cover orders created since local midnight and skip cancelled
        // ones. For example, orders of 10, 20 and a cancelled 5 show 2 pedidos · R$ 30,00 under a
        // pt-BR culture.
        builder.AddContent(14, TodayCount);
        builder.AddMarkupContent(15, " pedidos · R$ ");
        builder.AddContent(16, TodayRevenue.ToString("N2"));
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(18, "div");
        builder.AddAttribute(19, "class", "om-head-actions");

        builder.OpenElement(21, "div");
        // When not closed the null branch adds nothing, leaving the class om-auto followed by a
        // space.
        builder.AddAttribute(22, "class", "om-auto " + (closedToday ? "om-closed" : null));
        // ValueChange runs the save, while Checked and CheckedChanged keep closedToday bound to
        // what the switch shows. OnClosedChanged relies on that binding when it flips the value
        // back after a failure.
        builder.OpenComponent<SfSwitch<bool>>(24);
        builder.AddComponentParameter(25, "ValueChange", EventCallback.Factory.Create<ChangeEventArgs<bool>>(this, OnClosedChanged));
        // Disabled until preferences are loaded, while a save runs, and whenever the device is
        // offline, because the change is saved on the server.
        builder.AddComponentParameter(26, "Disabled", !autoAcceptLoaded || savingClosed || !Connectivity.IsOnline);
        builder.AddComponentParameter(27, "Checked", closedToday);
        builder.AddComponentParameter(28, "CheckedChanged", EventCallback.Factory.Create<bool>(this, value => closedToday = value));
        builder.AddComponentParameter(29, "CheckedExpression", (Expression<Func<bool>>)(() => closedToday));
        builder.CloseComponent();
        builder.AddMarkupContent(31, "<span>Fechado hoje</span>");
        builder.CloseElement();

        builder.OpenElement(33, "div");
        builder.AddAttribute(34, "class", "om-auto");
        builder.OpenComponent<SfSwitch<bool>>(36);
        builder.AddComponentParameter(37, "ValueChange", EventCallback.Factory.Create<ChangeEventArgs<bool>>(this, OnAutoAcceptChanged));
        builder.AddComponentParameter(38, "Disabled", !autoAcceptLoaded || savingAutoAccept || !Connectivity.IsOnline);
        builder.AddComponentParameter(39, "Checked", autoAccept);
        builder.AddComponentParameter(40, "CheckedChanged", EventCallback.Factory.Create<bool>(this, value => autoAccept = value));
        builder.AddComponentParameter(41, "CheckedExpression", (Expression<Func<bool>>)(() => autoAccept));
        builder.CloseComponent();
        builder.AddMarkupContent(43, "<span>Aceitar automaticamente</span>");
        builder.CloseElement();

        builder.OpenComponent<SfButton>(45);
        builder.AddComponentParameter(46, "CssClass", "e-primary om-new pn-hide-mobile");
        builder.AddComponentParameter(47, "IconCss", "e-icons e-plus");
        // The header button and the floating menu item both open the new-order modal with null,
        // that is, no preset.
        builder.AddComponentParameter(48, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => orderModal.OpenNewAsync(null)));
        builder.AddAttribute(49, "ChildContent", (RenderFragment)(content => content.AddContent(50, "Novo pedido")));
        builder.CloseComponent();

        builder.OpenComponent<FabMenu>(52);
        builder.AddAttribute(53, "ChildContent", (RenderFragment)(menu =>
        {
            menu.OpenComponent<FabMenuItem>(54);
            menu.AddComponentParameter(55, "Label", "Novo pedido");
            menu.AddComponentParameter(56, "OnClick", EventCallback.Factory.Create(this, () => orderModal.OpenNewAsync(null)));
            menu.CloseComponent();
        }));
        builder.CloseComponent();

        builder.CloseElement();
        builder.CloseElement();

        // Chips de origem e o botão dos encerrados.
        builder.OpenElement(58, "div");
        builder.AddAttribute(59, "class", "om-filters");
        // The captured reference is passed to degustDragScroll.attach on the first render so the
        // chip row can be dragged sideways.
        builder.AddElementReferenceCapture(61, value => filtersBar = value);
        foreach (var f in VisibleFilters)
        {
            builder.OpenElement(62, "button");
            builder.AddAttribute(63, "type", "button");
            builder.AddAttribute(64, "class", "om-filter " + (originFilter == f.Kind ? "active" : ""));
            builder.AddAttribute(65, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => originFilter = f.Kind));
            builder.AddContent(67, f.Label);
            builder.AddContent(68, " ");
            builder.OpenElement(69, "span");
            builder.AddAttribute(70, "class", "om-filter-count");
            builder.AddContent(72, CountFor(f.Kind));
            builder.CloseElement();
            builder.CloseElement();
        }
        builder.OpenElement(73, "button");
        builder.AddAttribute(74, "type", "button");
        builder.AddAttribute(75, "class", "om-closed-toggle");
        builder.AddAttribute(76, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => showClosed = !showClosed));
        // ClosedCount follows the origin filter but not the tab, e.g. with Mesa chosen it counts
        // only cancelled and finished table orders.
        builder.AddContent(78, showClosed ? "Ocultar encerrados" : $"Encerrados hoje ({ClosedCount})");
        builder.CloseElement();
        builder.CloseElement();

        // Abas: Todos e uma por coluna visível.
        builder.OpenElement(80, "div");
        builder.AddAttribute(81, "class", "om-filters om-tabs");
        builder.AddElementReferenceCapture(83, value => tabsBar = value);
        builder.OpenElement(84, "button");
        builder.AddAttribute(85, "type", "button");
        builder.AddAttribute(86, "class", "om-filter " + (allSelected ? "active" : ""));
        // SelectAll clears every tab alert at once.
        builder.AddAttribute(87, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, SelectAll));
        builder.AddMarkupContent(89, "Todos ");
        builder.OpenElement(90, "span");
        builder.AddAttribute(91, "class", "om-filter-count");
        builder.AddContent(93, ListOrders.Count);
        builder.CloseElement();
        builder.CloseElement();
        foreach (var column in VisibleColumns)
        {
            builder.OpenElement(94, "button");
            builder.AddAttribute(95, "type", "button");
            // A tab gets om-tab-alert when ShowBoard flagged a new order in its status while
            // another tab was selected; SelectStatus removes it.
            builder.AddAttribute(96, "class", "om-filter " + (IsCurrent(column.Status) ? "active" : "") + " " + (_tabAlerts.Contains(column.Status) ? "om-tab-alert" : ""));
            builder.AddAttribute(97, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SelectStatus(column.Status)));
            builder.AddContent(99, column.Label);
            builder.AddContent(100, " ");
            builder.OpenElement(101, "span");
            builder.AddAttribute(102, "class", "om-filter-count");
            builder.AddContent(104, OrdersFor(column.Status).Count);
            builder.CloseElement();
            builder.CloseElement();
        }
        builder.CloseElement();

        // The spinner replaces the board until the first load finishes.
        if (isLoading)
        {
            builder.OpenElement(105, "div");
            builder.AddAttribute(106, "class", "om-loading");
            builder.OpenComponent<SfSpinner>(108);
            builder.AddComponentParameter(109, "Size", "48");
            builder.AddComponentParameter(110, "Visible", true);
            builder.CloseComponent();
            builder.CloseElement();
        }
        else
        {
            builder.OpenElement(111, "div");
            // kanban-board is the id passed to degustKanban.init after every render, so the script
            // finds the board again once it replaces the spinner.
            builder.AddAttribute(112, "class", "om-board " + (ListMode ? "om-board-list" : ""));
            builder.AddAttribute(113, "id", "kanban-board");
            if (ListMode)
            {
                var list = ListOrders;
                if (list.Count == 0)
                    builder.AddMarkupContent(115, "<p class=\"om-col-empty om-all-empty\">Nenhum pedido.</p>");

                foreach (var order in list)
                    builder.AddContent(116, OrderCard(order, true));
            }
            else
            {
                foreach (var column in VisibleColumns)
                {
                    var columnOrders = OrdersFor(column.Status);
                    builder.OpenElement(117, "section");
                    builder.AddAttribute(118, "class", "om-col " + (IsCurrent(column.Status) ? "om-col-current" : ""));
                    // The enum is written as its name; OnCardDropped parses it back with
                    // Enum.TryParse.
                    builder.AddAttribute(119, "data-status", column.Status);
                    builder.OpenElement(121, "header");
                    builder.AddAttribute(122, "class", "om-col-head");
                    builder.OpenElement(124, "span");
                    builder.AddAttribute(125, "class", "om-col-title");
                    builder.AddContent(127, column.Label);
                    builder.CloseElement();
                    builder.OpenElement(129, "span");
                    builder.AddAttribute(130, "class", "om-count");
                    builder.AddContent(132, columnOrders.Count);
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.OpenElement(134, "div");
                    builder.AddAttribute(135, "class", "om-col-body");
                    if (columnOrders.Count == 0)
                        builder.AddMarkupContent(137, "<p class=\"om-col-empty\">Nenhum pedido.</p>");

                    foreach (var order in columnOrders)
                        builder.AddContent(138, OrderCard(order, false));

                    builder.CloseElement();
                    builder.CloseElement();
                }
            }
            builder.CloseElement();
        }
        builder.CloseElement();

        // Entrega do parceiro: status, taxa, painel e a resposta à mudança de endereço.
        builder.OpenComponent<SfDialog>(140);
        builder.AddComponentParameter(141, "IsModal", true);
        builder.AddComponentParameter(142, "ShowCloseIcon", true);
        builder.AddComponentParameter(143, "Width", "360px");
        // With no order the header falls back to Entrega, so the dialog can render before any card
        // was opened.
        builder.AddComponentParameter(144, "Header", actionOrder is null
            ? "Entrega"
            : $"Entrega {PartnerDeliveryRules.Name(actionOrder.DeliveryPartner)} · Comanda #{Code(actionOrder)}");
        builder.AddComponentParameter(145, "Visible", showActions);
        builder.AddComponentParameter(146, "VisibleChanged", EventCallback.Factory.Create<bool>(this, value => showActions = value));
        builder.AddAttribute(147, "ChildContent", (RenderFragment)(dialog =>
        {
            dialog.OpenComponent<DialogAnimationSettings>(148);
            dialog.AddComponentParameter(149, "Effect", DialogEffect.None);
            dialog.CloseComponent();
            dialog.OpenComponent<DialogTemplates>(151);
            dialog.AddAttribute(152, "Content", (RenderFragment)(content =>
            {
                // Renders nothing without an order or without a partner, which covers the dialog
                // after MoveOrderAsync clears actionOrder.
                if (actionOrder?.DeliveryPartner is null) return;

                content.OpenElement(153, "p");
                content.AddAttribute(154, "class", "om-uber");
                content.AddContent(156, OrderDisplay.PartnerStatus(actionOrder.PartnerDeliveryStatus));
                content.AddContent(157, actionOrder.PartnerDeliveryFee is { } fee ? $" · R$ {fee:N2}" : "");
                // The cancel-sent note appears only once partnerDelivery has loaded and reports
                // the request; until then the text stays empty.
                content.AddContent(158, partnerDelivery?.CancelRequested ?? false ? " · cancelamento enviado" : "");
                content.CloseElement();

                content.OpenComponent<PartnerDeliveryPanel>(160);
                content.AddComponentParameter(161, "OrderId", actionOrder.Id);
                content.AddComponentParameter(162, "Delivery", partnerDelivery);
                content.AddComponentParameter(163, "DeliveryChanged", EventCallback.Factory.Create<PartnerDeliveryResponse>(this, d => partnerDelivery = d));
                content.CloseComponent();

                // The address-change block appears only when the loaded partner details include a
                // change request.
                if (partnerDelivery?.AddressChange is not { } change) return;

                content.OpenElement(164, "p");
                content.AddAttribute(165, "class", "om-uber");
                content.AddMarkupContent(167, "Cliente pediu outro endereço: ");
                content.AddContent(168, change.Address);
                content.AddMarkupContent(169, " · responda até ");
                // The deadline is shown in local time as hours and minutes, e.g. 18:45 UTC shows
                // 15:45 on a device at UTC−3.
                content.AddContent(170, change.AnswerUntil.ToLocalTime().ToString("HH:mm"));
                content.CloseElement();

                // The answer buttons show only while the deadline is in the future. The check runs
                // on each render, including the 30-second timer redraw, so they go away soon after
                // it passes.
                if (change.AnswerUntil > DateTimeOffset.Now)
                {
                    content.OpenElement(171, "div");
                    content.AddAttribute(172, "class", "om-actions");
                    content.OpenComponent<SfButton>(174);
                    content.AddComponentParameter(175, "CssClass", "e-outline e-success");
                    content.AddComponentParameter(176, "IconCss", "e-icons e-check");
                    content.AddComponentParameter(177, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ActionAnswerAddressChange(true)));
                    // Disabled by deliveryBusy, which ActionAnswerAddressChange sets for the
                    // length of its call.
                    content.AddComponentParameter(178, "Disabled", deliveryBusy);
                    content.AddAttribute(179, "ChildContent", (RenderFragment)(label => label.AddMarkupContent(180, "Aceitar endereço")));
                    content.CloseComponent();
                    content.OpenComponent<SfButton>(182);
                    content.AddComponentParameter(183, "CssClass", "e-outline e-danger");
                    content.AddComponentParameter(184, "IconCss", "e-icons e-close");
                    content.AddComponentParameter(185, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ActionAnswerAddressChange(false)));
                    content.AddComponentParameter(186, "Disabled", deliveryBusy);
                    content.AddAttribute(187, "ChildContent", (RenderFragment)(label => label.AddMarkupContent(188, "Recusar endereço")));
                    content.CloseComponent();
                    content.CloseElement();
                }
            }));
            dialog.CloseComponent();
        }));
        builder.CloseComponent();

        builder.OpenComponent<OrderDetailsDialog>(190);
        // The details dialog sends print requests to StartPrint and changes to OnChanged, and its
        // visibility is bound both ways through showDetails.
        builder.AddComponentParameter(191, "Order", detailsOrder);
        builder.AddComponentParameter(192, "OnPrint", EventCallback.Factory.Create<OrderResponse>(this, StartPrint));
        builder.AddComponentParameter(193, "OnChanged", EventCallback.Factory.Create(this, OnChanged));
        builder.AddComponentParameter(194, "Visible", showDetails);
        builder.AddComponentParameter(195, "VisibleChanged", EventCallback.Factory.Create<bool>(this, value => showDetails = value));
        builder.CloseComponent();

        builder.OpenComponent<PrinterPicker>(197);
        // The captured picker's IsOpen feeds Busy, so reloads wait while it is open.
        builder.AddComponentReferenceCapture(198, value => printerPicker = (PrinterPicker)value);
        builder.CloseComponent();

        builder.OpenComponent<OrderModal>(200);
        builder.AddComponentParameter(201, "OnSaved", EventCallback.Factory.Create(this, OnChanged));
        builder.AddComponentReferenceCapture(202, value => orderModal = (OrderModal)value);
        builder.CloseComponent();

        builder.OpenComponent<PaymentModal>(204);
        builder.AddComponentParameter(205, "OnChanged", EventCallback.Factory.Create(this, OnChanged));
        builder.AddComponentReferenceCapture(206, value => paymentModal = (PaymentModal)value);
        builder.CloseComponent();

        builder.OpenComponent<CourierDialog>(208);
        builder.AddComponentParameter(209, "Partners", partners);
        builder.AddComponentParameter(210, "OnChanged", EventCallback.Factory.Create(this, OnChanged));
        builder.AddComponentReferenceCapture(211, value => courierDialog = (CourierDialog)value);
        builder.CloseComponent();

        builder.OpenComponent<ReasonDialog>(213);
        // No parameters: CancelPartner drives this dialog through ChooseAsync and reads the chosen
        // code.
        builder.AddComponentReferenceCapture(214, value => reasonDialog = (ReasonDialog)value);
        builder.CloseComponent();

        builder.OpenComponent<StatusChangeFlow>(216);
        // MoveOrderAsync calls PrepareAsync on this component before every status change.
        builder.AddComponentReferenceCapture(217, value => statusChangeFlow = (StatusChangeFlow)value);
        builder.CloseComponent();

        builder.OpenComponent<PickupCodeDialog>(219);
        // A validated pickup code reloads the board through OnChanged.
        builder.AddComponentParameter(220, "OnValidated", EventCallback.Factory.Create(this, OnChanged));
        builder.AddComponentReferenceCapture(221, value => pickupCodeDialog = (PickupCodeDialog)value);
        builder.CloseComponent();
    }

    protected override async Task OnInitializedAsync()
    {
        // When the check fails the method returns before subscribing or loading, so the page keeps
        // its spinner and registers no handlers.
        if (!await RoleAccess.EnsureAsync(AuthService, Navigation, ["Waiter"])) return;

        // Handlers are attached before the first load so events that arrive during it are not
        // missed; each one only schedules a reload through InvokeAsync.
        NotificationHub.OnNewOrder += HandleNewOrder;
        NotificationHub.OnOrderChanged += HandleOrderChanged;
        NotificationHub.OnOrderStatusChanged += HandleRealtime;
        NotificationHub.OnCourierUpdated += HandleCourierUpdated;
        NotificationHub.OnKitchenItemsAdded += HandleKitchenItemsAdded;
        NotificationHub.OnWaiterItemsAdded += HandleWaiterItemsAdded;
        NotificationHub.OnPaymentStatusChanged += HandlePaymentStatusChanged;
        NotificationHub.OnConnected += HandleReconnected;
        NotificationHub.OnResumed += HandleReconnected;
        Connectivity.Changed += OnConnectivityChanged;

        // The board loads before the store preferences. Until those arrive, the iFood and 99Food
        // chips are hidden and partners is empty.
        await LoadBoard();
        await LoadAutoAcceptAsync();

        // Redesenha a página a cada 30 s.
        _clock = new System.Threading.Timer(_ => InvokeAsync(StateHasChanged), null, TimeSpan.FromSeconds(30), TimeSpan.FromSeconds(30));
        // The hub is started without waiting, after the handlers are in place. Because OnConnected
        // is wired to HandleReconnected, a successful connection triggers a reload that looks for
        // new orders.
        _ = NotificationHub.StartAsync();
    }

    // Avisado pelo script quando a tela passa a caber uma coluna só.
    [JSInvokable]
    public void OnSingleColumnChanged(bool matches)
    {
        // Together with allSelected this switches the board to list mode on the next render.
        singleColumn = matches;
        StateHasChanged();
    }

    // Toque duplo no card: abre os detalhes do pedido.
    [JSInvokable]
    public async Task OnCardDoubleTap(string orderId)
    {
        // An id that does not parse or is no longer in orders is ignored, e.g. a card tapped just
        // as a reload removed it.
        if (!Guid.TryParse(orderId, out var id)
            || orders.FirstOrDefault(x => x.Id == id) is not { } order) return;

        OpenDetails(order);
        // Called from the script rather than a Blazor event, so the page is not re-rendered unless
        // it is asked to here.
        await InvokeAsync(StateHasChanged);
    }

    // Card solto numa coluna do board. Soltar no mesmo status não muda nada.
    [JSInvokable]
    public async Task OnCardDropped(string orderId, string status)
    {
        // Both the id and the column status arrive as strings from the script; anything that does
        // not parse is dropped without a message.
        if (!Guid.TryParse(orderId, out var id) || !Enum.TryParse<OrderStatus>(status, out var target))
            return;

        var order = orders.FirstOrDefault(x => x.Id == id);
        if (order is null || order.Status == target) return;

        // A target not offered by GetSelectableStatuses gets a warning naming both statuses, and
        // no server call or reload follows.
        if (!OrderDisplay.GetSelectableStatuses(order).Contains(target))
        {
            Toast.Warning($"Não dá pra mover de \"{OrderDisplay.GetStatusText(order.Status, order)}\" para \"{OrderDisplay.GetStatusText(target, order)}\".");
            return;
        }

        await MoveOrderAsync(order, target);
    }

    // Atalho do drop: aplica a troca pedindo o que o motivo de cancelamento/entrega exigir e recarrega o board.
    private async Task MoveOrderAsync(OrderResponse o, OrderStatus target)
    {
        // Stops overlapping moves: a drop or a button tap during a move returns at once, without a
        // toast.
        if (isMoving) return;
        isMoving = true;

        var changed = false;
        try
        {
            // PrepareAsync asks for whatever the target needs, such as cancellation or delivery
            // reasons. A null result means the user backed out, so changed stays false and no
            // reload happens.
            var change = await statusChangeFlow.PrepareAsync(o, target);
            if (change is null) return;

            changed = true;
            // Re-renders now so the buttons show as disabled through isMoving while the server
            // call runs.
            StateHasChanged();

            var result = await OrderService.UpdateStatusAsync(
                o.Id, target, change.CancellationReasonCode, change.CancellationReasonDescription, change.DeliveryReasonCode);

            // A successful cancel of an iFood order can come back still waiting for iFood's
            // confirmation. That case gets an info toast instead of the success one, and the
            // finally block still reloads.
            if (result.Success && target == OrderStatus.Cancelled && OrderDisplay.AwaitsIFoodCancellation(result.Data))
            {
                Toast.Info("Cancelamento enviado ao iFood. O pedido será cancelado quando o iFood confirmar.");
                return;
            }

            if (result.Success)
            {
                Toast.Success($"Comanda #{Code(o)} → {OrderDisplay.GetStatusText(target, o)}.");
                StockAlerts.Warn(Toast, result.Data);
            }
            else
            {
                Toast.Error(result.ErrorMessage ?? "Não foi possível mudar o status.");
            }
        }
        finally
        {
            // Cleared first so that isMoving no longer counts as Busy and the buttons come back
            // enabled with the reloaded board.
            isMoving = false;

            if (changed)
            {
                // Recarrega o board no try/finally: um erro do server não pode deixar o arraste travado em isMoving.
                actionOrder = null;
                // The reload runs on success and on server failure alike, so the card ends up in
                // the status the server actually holds.
                await LoadBoard();
            }
        }
    }

    // Pendente não cancela por aqui; nos outros, só se o cancelamento for um destino válido.
    private static bool CanCancelOrder(OrderResponse o) =>
        o.Status != OrderStatus.Pending && PickerTargets(o).Contains(OrderStatus.Cancelled);

    private static string Code(OrderResponse o) => OrderDisplay.OrderCode(o);

    // Sem nome (vazio ou "-") o card não mostra cliente.
    private static string? CustomerName(OrderResponse o)
    {
        var name = OrderDisplay.GetCustomerName(o);
        return string.IsNullOrWhiteSpace(name) || name == "-" ? null : name;
    }

    public void Dispose()
    {
        // Each subscription made in OnInitializedAsync is removed one for one, so the hub and
        // connectivity services stop calling into this page.
        _clock?.Dispose();
        NotificationHub.OnNewOrder -= HandleNewOrder;
        NotificationHub.OnOrderChanged -= HandleOrderChanged;
        NotificationHub.OnOrderStatusChanged -= HandleRealtime;
        NotificationHub.OnCourierUpdated -= HandleCourierUpdated;
        NotificationHub.OnKitchenItemsAdded -= HandleKitchenItemsAdded;
        NotificationHub.OnWaiterItemsAdded -= HandleWaiterItemsAdded;
        NotificationHub.OnPaymentStatusChanged -= HandlePaymentStatusChanged;
        NotificationHub.OnConnected -= HandleReconnected;
        NotificationHub.OnResumed -= HandleReconnected;
        Connectivity.Changed -= OnConnectivityChanged;
        // Disposing the handle ends the script's calls into this instance.
        _ref?.Dispose();
    }
}
