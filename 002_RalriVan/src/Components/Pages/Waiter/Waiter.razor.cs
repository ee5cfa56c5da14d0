/*
 * Renders the waiter's table map as a Blazor component built by hand in BuildRenderTree. It also
 * renders dialogs for table actions, order details, status change and review of items sold
 * directly. Data enters through LoadBoard, which fetches tables and active orders from the server
 * when online, or otherwise falls back to cached tables and locally stored orders, then swaps them
 * into the fields that rendering reads. Realtime hub events, connectivity changes, pull-to-refresh
 * from the page script and saves from the order and payment modals all lead back into LoadBoard.
 * The flags opening, isReviewing and isSaving block clicks while an async step runs, and Dispose
 * detaches the subscriptions made in OnInitializedAsync.
 */
using System.Linq.Expressions;
using RalriVan.Components.Shared;
using RalriVan.Models;
using RalriVan.Services.Auth.Interfaces;
using RalriVan.Services.Notification.Interfaces;
using RalriVan.Services.Offline;
using RalriVan.Services.Order.Interfaces;
using RalriVan.Services.Table.Interfaces;
using RalriVan.Shared.Enums;
using RalriVan.Shared.Models.Item;
using RalriVan.Shared.Models.Order;
using RalriVan.Shared.Models.OrderProduct;
using RalriVan.Shared.Models.Table;
using RalriVan.Shared.Rules;
using RalriVan.Utilities;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using Syncfusion.Blazor.Buttons;
using Syncfusion.Blazor.DropDowns;
using Syncfusion.Blazor.Popups;
using Syncfusion.Blazor.Spinner;

namespace RalriVan.Components.Pages.Waiter;

/// <summary>
/// Page served at /waiter; whether it proceeds past initialization depends on the role check at the
/// start of OnInitializedAsync.
/// </summary>
[Route("/waiter")]
public class Waiter : ComponentBase, IDisposable
{
    /// <summary>
    /// Tables sorted by Number after each applied load; iterated in this order for the tiles and
    /// also the base for the busy and free counts in the header.
    /// </summary>
    private List<TableResponse> tables = [];
    /// <summary>
    /// Orders kept on the board after filtering; OrderForTable matches them to tiles by table id,
    /// so a tile's state comes from here first and from the table's own status only when no order
    /// matches.
    /// </summary>
    private List<OrderResponse> activeOrders = [];
    /// <summary>
    /// The three modal references are filled by AddComponentReferenceCapture during render; the
    /// click handlers dereference them with ! because a click can only arrive after a render has
    /// set them.
    /// </summary>
    private OrderModal? orderModal;
    private PaymentModal? paymentModal;
    private PrinterPicker? printerPicker;
    /// <summary>
    /// Stays true until the first LoadBoard gets past both version checks; while set, the legend
    /// and grid are replaced by a spinner.
    /// </summary>
    private bool isLoading = true;

    /// <summary>
    /// Controls the occupied-table actions dialog; actionsTableNumber feeds the header of both that
    /// dialog and the item review dialog.
    /// </summary>
    private bool showTableActions;
    private int actionsTableNumber;

    /// <summary>
    /// Visibility of OrderDetailsDialog, which is bound to selectedOrder.
    /// </summary>
    private bool showDetails;

    private bool showStatusModal;
    /// <summary>
    /// The order the dialogs act on: set on tile click and replaced by the server's copy after an
    /// item edit. The actions and status dialogs render no content while it is null, and
    /// ApplyEditAsync and UpdateStatus return early on null.
    /// </summary>
    private OrderResponse? selectedOrder;
    /// <summary>
    /// Set while UpdateStatus waits on the server; it disables the confirm button and switches its
    /// text.
    /// </summary>
    private bool isSaving;
    /// <summary>
    /// Value bound to the status dropdown; OpenStatusModal seeds it with the order's current status
    /// each time.
    /// </summary>
    private OrderStatus newStatus = OrderStatus.Pending;
    /// <summary>
    /// Rebuilt by OpenStatusModal for each order opened in the status dialog.
    /// </summary>
    private List<StatusOption> statusOptions = [];

    /// <summary>Mesas chamando o garçom (alerta até o salão responder/abrir).</summary>
    private readonly HashSet<int> callingTables = [];

    /// <summary>Mesas prontas para entregar (bebidas prontas antecipadamente etc.).</summary>
    private readonly HashSet<int> readyTables = [];

    /// <summary>
    /// Periodic re-render timer created after the first load; disposed in Dispose.
    /// </summary>
    private System.Threading.Timer? _clock;
    /// <summary>
    /// Handle given to the page script so it can call OnPullRefresh; created on first render and
    /// disposed in Dispose.
    /// </summary>
    private DotNetObjectReference<Waiter>? _dotnetRef;
    /// <summary>
    /// Incremented at the start of each LoadBoard; a load applies its result only if no later load
    /// has started meanwhile.
    /// </summary>
    private int loadVersion;
    /// <summary>
    /// True while an order modal is opening through OpenOrderBusyAsync. It shows the overlay
    /// spinner, disables the edit buttons on tiles and makes tile clicks return early.
    /// </summary>
    private bool opening;

    /// <summary>
    /// OfflineOrders supplies locally stored orders for the offline board and receives a copy of
    /// each server order list.
    /// </summary>
    [Inject] private IOfflineOrderService OfflineOrders { get; set; } = null!;
    /// <summary>
    /// CatalogCache supplies the table list whenever the server gives none in a round.
    /// </summary>
    [Inject] private ICatalogCache CatalogCache { get; set; } = null!;
    [Inject] private IConnectivityService Connectivity { get; set; } = null!;
    [Inject] private IJSRuntime JS { get; set; } = null!;
    [Inject] private NavigationManager Navigation { get; set; } = null!;
    [Inject] private IToastService Toast { get; set; } = null!;
    [Inject] private INotificationHubService NotificationHub { get; set; } = null!;
    [Inject] private ITableService TableService { get; set; } = null!;
    [Inject] private IOrderService OrderService { get; set; } = null!;
    [Inject] private IAuthService AuthService { get; set; } = null!;

    /// <summary>
    /// Builds the whole markup by hand. Each call site has a fixed sequence number, so the same
    /// number repeats for every tile produced in the loop, which is what lets the renderer match
    /// elements between renders. The dialogs and modals are always emitted and only their Visible
    /// parameters change, so their state survives while hidden.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "waiter-page");
        // This id must match the string passed to degustPull.register in OnAfterRenderAsync.
        builder.AddAttribute(2, "id", "waiter-scroll");
        // Overlay spinner while an order is opening; the grid stays in the tree beneath it rather
        // than being removed.
        if (opening)
        {
            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "class", "waiter-busy");
            builder.OpenComponent<SfSpinner>(7);
            builder.AddComponentParameter(8, "Size", "52");
            builder.AddComponentParameter(9, "Visible", true);
            builder.CloseComponent();
            builder.CloseElement();
        }

        builder.OpenElement(10, "div");
        builder.AddAttribute(11, "class", "waiter-header");
        builder.AddMarkupContent(13, "<h1>Gestão de Mesas</h1>");
        builder.OpenElement(14, "span");
        builder.AddAttribute(15, "class", "waiter-sub");
        // Busy count first, then every other table as free. For 10 tables where 3 have orders and
        // 1 more is marked Occupied, BusyCount is 4 and the header reads 4 occupied and 6 free;
        // Reserved tables without orders fall into the free figure.
        builder.AddContent(17, BusyCount);
        builder.AddMarkupContent(18, " ocupadas · ");
        builder.AddContent(19, tables.Count - BusyCount);
        builder.AddContent(20, " livres");
        builder.CloseElement();
        builder.CloseElement();

        // The loading spinner replaces the legend and grid until the first load is applied.
        if (isLoading)
        {
            builder.OpenElement(21, "div");
            builder.AddAttribute(22, "class", "waiter-loading");
            builder.OpenComponent<SfSpinner>(24);
            builder.AddComponentParameter(25, "Size", "48");
            builder.AddComponentParameter(26, "Visible", true);
            builder.CloseComponent();
            builder.CloseElement();
        }
        else
        {
            builder.AddMarkupContent(27,
                "<div class=\"tables-legend\"><span class=\"lg lg-free\">Disponível</span> " +
                "<span class=\"lg lg-busy\">Ocupada</span> " +
                "<span class=\"lg lg-reserved\">Reservada</span></div>");
            if (tables.Count == 0)
            {
                builder.AddMarkupContent(28, "<p class=\"wf-empty\">Nenhuma mesa cadastrada.</p>");
            }
            else
            {
                builder.OpenElement(29, "div");
                builder.AddAttribute(30, "class", "tables-grid");
                foreach (var t in tables)
                {
                    // Per tile: with an order it shows age, status, total and payment state;
                    // without one it shows the table's own status name.
                    var order = OrderForTable(t.Id);
                    // Alerts are keyed by table number, as the hub notifications carry numbers
                    // rather than ids; both flags can be set together, but only the calling banner
                    // is shown then.
                    bool calling = callingTables.Contains(t.Number);
                    bool ready = readyTables.Contains(t.Number);

                    builder.OpenElement(32, "div");
                    builder.AddAttribute(33, "role", "button");
                    builder.AddAttribute(34, "tabindex", "0");
                    // Combines the occupancy class from TileClass with the optional alert classes;
                    // an unset alert just leaves extra spaces in the class list.
                    builder.AddAttribute(35, "class", "table-tile " + TileClass(t, order) + " "
                                                      + (calling ? "tt-calling" : "") + " "
                                                      + (ready ? "tt-ready" : ""));
                    // Captures t from the foreach, which in C# is a fresh variable on each
                    // iteration, so every tile's handler receives its own table.
                    builder.AddAttribute(36, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnTableClick(t)));

                    builder.OpenElement(38, "span");
                    builder.AddAttribute(39, "class", "tt-top");
                    builder.OpenElement(41, "span");
                    builder.AddAttribute(42, "class", "tt-number");
                    builder.AddContent(44, "Mesa ");
                    builder.AddContent(45, t.Number);
                    builder.CloseElement();
                    if (order is not null)
                    {
                        builder.OpenElement(46, "span");
                        // The late flag and the age text are computed at render time, which is why
                        // the 30-second timer re-renders without reloading data.
                        builder.AddAttribute(47, "class", "tt-ago " + (OrderDisplay.IsLate(order) ? "late" : ""));
                        builder.AddContent(49, OrderDisplay.Ago(order));
                        builder.CloseElement();
                    }
                    builder.CloseElement();

                    if (calling)
                        builder.AddMarkupContent(50, "<span class=\"tt-alert\">Chamando o garçom</span>");
                    else if (ready)
                        builder.AddMarkupContent(51, "<span class=\"tt-alert tt-alert-ready\">Pedido pronto</span>");

                    if (order is not null)
                    {
                        builder.OpenElement(52, "span");
                        builder.AddAttribute(53, "class", "tt-status");
                        builder.AddContent(55, OrderDisplay.GetStatusText(order.Status));
                        builder.CloseElement();

                        builder.OpenElement(57, "span");
                        builder.AddAttribute(58, "class", "tt-foot");
                        builder.OpenElement(60, "span");
                        builder.AddAttribute(61, "class", "tt-total");
                        builder.AddContent(63, "R$ ");
                        // N2 formats the total with two decimals using the current culture's
                        // separators.
                        builder.AddContent(64, order.TotalAmount.ToString("N2"));
                        builder.CloseElement();
                        builder.OpenElement(66, "span");
                        builder.AddAttribute(67, "class", "tt-paid " + (OrderDisplay.IsFullyPaid(order) ? "paid" : "unpaid"));
                        builder.AddContent(69, OrderDisplay.IsFullyPaid(order) ? "Pago" : "A pagar");
                        builder.CloseElement();
                        builder.CloseElement();

                        // The quick-action block exists only when at least one of its buttons will
                        // appear.
                        if (OrderDisplay.CanEdit(order) || OrderDisplay.CanCollect(order))
                        {
                            builder.OpenElement(70, "div");
                            builder.AddAttribute(71, "class", "tt-quick");
                            // Stops the click from bubbling to the tile, so pressing Edit or a
                            // payment button does not also run OnTableClick and open the actions
                            // dialog.
                            builder.AddEventStopPropagationAttribute(72, "onclick", true);

                            if (OrderDisplay.CanEdit(order))
                            {
                                builder.OpenComponent<SfButton>(74);
                                builder.AddComponentParameter(75, "CssClass", "e-outline");
                                builder.AddComponentParameter(76, "IconCss", "e-icons e-edit");
                                builder.AddComponentParameter(77, "OnClick",
                                    EventCallback.Factory.Create<MouseEventArgs>(this, () => EditOrder(order)));
                                // Disabled while another order is opening, matching the guard in
                                // OpenOrderBusyAsync.
                                builder.AddComponentParameter(78, "Disabled", opening);
                                builder.AddAttribute(79, "ChildContent",
                                    new RenderFragment(text => text.AddContent(80, "Editar pedido")));
                                builder.CloseComponent();
                            }

                            if (OrderDisplay.CanCollect(order))
                            {
                                builder.OpenElement(81, "div");
                                builder.AddAttribute(82, "class", "pay-row");
                                builder.OpenComponent<SfButton>(84);
                                builder.AddComponentParameter(85, "CssClass", "e-outline e-success");
                                builder.AddComponentParameter(86, "IconCss", "e-icons e-circle-check");
                                // Collects directly through the payment modal; its OnChanged
                                // callback then reloads the board via OnOrderSaved.
                                builder.AddComponentParameter(87, "OnClick",
                                    EventCallback.Factory.Create<MouseEventArgs>(this, () => paymentModal!.CollectAsync(order)));
                                builder.AddAttribute(88, "ChildContent",
                                    new RenderFragment(text => text.AddContent(89, OrderDisplay.CollectLabel(order))));
                                builder.CloseComponent();

                                // A second button, to pay another way, appears only when
                                // OrderDisplay.ConfirmablePayment returns a value; it opens the
                                // full payment modal instead of collecting directly.
                                if (OrderDisplay.ConfirmablePayment(order) is not null)
                                {
                                    builder.OpenComponent<SfButton>(90);
                                    builder.AddComponentParameter(91, "CssClass", "e-outline pay-swap");
                                    builder.AddComponentParameter(92, "Title", "Pagar com outra forma");
                                    builder.AddComponentParameter(93, "OnClick",
                                        EventCallback.Factory.Create<MouseEventArgs>(this, () => { paymentModal!.Open(order); }));
                                    builder.AddAttribute(94, "ChildContent",
                                        new RenderFragment(text => text.AddContent(95, "Trocar")));
                                    builder.CloseComponent();
                                }
                                builder.CloseElement();
                            }
                            builder.CloseElement();
                        }
                    }
                    else
                    {
                        builder.OpenElement(96, "span");
                        builder.AddAttribute(97, "class", "tt-status");
                        // Without an order, the tile text comes from the table status through
                        // TableStatusNames.
                        builder.AddContent(99, TableStatusNames.Of(t.Status));
                        builder.CloseElement();
                    }
                    builder.CloseElement();
                }
                builder.CloseElement();
            }
        }
        builder.CloseElement();

        // Ações da mesa ocupada
        builder.OpenComponent<SfDialog>(101);
        builder.AddComponentParameter(102, "IsModal", true);
        builder.AddComponentParameter(103, "ShowCloseIcon", true);
        builder.AddComponentParameter(104, "Header", $"Mesa {actionsTableNumber}");
        builder.AddComponentParameter(105, "Width", "360px");
        builder.AddComponentParameter(106, "Visible", showTableActions);
        // Writes the dialog's own close (icon or modal dismissal) back into showTableActions, so
        // the field stays in step with what is on screen.
        builder.AddComponentParameter(107, "VisibleChanged", EventCallback.Factory.Create<bool>(this, v => showTableActions = v));
        builder.AddAttribute(108, "ChildContent", new RenderFragment(dialog =>
        {
            dialog.OpenComponent<DialogAnimationSettings>(109);
            // Animation is turned off for each dialog on this page, so they appear and close
            // immediately.
            dialog.AddComponentParameter(110, "Effect", DialogEffect.None);
            dialog.CloseComponent();
            dialog.OpenComponent<DialogTemplates>(112);
            dialog.AddAttribute(113, "Content", new RenderFragment(content =>
            {
                // The dialog is always in the tree, so this content runs on renders where no order
                // is selected yet and then emits nothing.
                if (selectedOrder is null) return;

                content.OpenElement(114, "div");
                content.AddAttribute(115, "class", "wf-actions-info");
                content.OpenElement(117, "span");
                content.AddContent(119, "Comanda #");
                // Shows the order number when it is positive, otherwise the short form of the
                // order id from OrderDisplay.ShortId.
                content.AddContent(120, selectedOrder.OrderNumber > 0 ? selectedOrder.OrderNumber.ToString() : OrderDisplay.ShortId(selectedOrder.Id));
                content.AddMarkupContent(121, " · ");
                content.AddContent(122, OrderDisplay.GetStatusText(selectedOrder.Status));
                content.CloseElement();
                content.CloseElement();

                content.OpenElement(124, "div");
                content.AddAttribute(125, "class", "wf-actions-menu");
                content.OpenComponent<SfButton>(127);
                content.AddComponentParameter(128, "CssClass", "e-outline");
                content.AddComponentParameter(129, "IconCss", "e-icons e-eye");
                content.AddComponentParameter(130, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, ActionDetails));
                content.AddAttribute(131, "ChildContent", new RenderFragment(text => text.AddContent(132, "Ver detalhes")));
                content.CloseComponent();

                // The review button shows only when some line's product has SendToKitchen false; a
                // null product list counts as none. ActionReviewItems applies the same filter to
                // build its list.
                if (selectedOrder.OrderProducts?.Any(op => !op.Product.SendToKitchen) ?? false)
                {
                    content.OpenComponent<SfButton>(133);
                    content.AddComponentParameter(134, "CssClass", "e-outline e-warning");
                    content.AddComponentParameter(135, "IconCss", "e-icons e-eye");
                    content.AddComponentParameter(136, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, ActionReviewItems));
                    content.AddAttribute(137, "ChildContent", new RenderFragment(text => text.AddContent(138, "Verificar produtos")));
                    content.CloseComponent();
                }

                content.OpenComponent<SfButton>(139);
                content.AddComponentParameter(140, "CssClass", "e-outline e-primary");
                content.AddComponentParameter(141, "IconCss", "e-icons e-refresh");
                content.AddComponentParameter(142, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, ActionStatus));
                content.AddAttribute(143, "ChildContent", new RenderFragment(text => text.AddContent(144, "Alterar status")));
                content.CloseComponent();
                content.CloseElement();
            }));
            dialog.CloseComponent();
        }));
        builder.CloseComponent();

        // Details dialog bound to selectedOrder; its print action reaches the printer picker
        // through PrintOrder.
        builder.OpenComponent<OrderDetailsDialog>(146);
        builder.AddComponentParameter(147, "Order", selectedOrder);
        builder.AddComponentParameter(148, "Visible", showDetails);
        builder.AddComponentParameter(149, "VisibleChanged", EventCallback.Factory.Create<bool>(this, v => showDetails = v));
        builder.AddComponentParameter(150, "OnPrint", EventCallback.Factory.Create<OrderResponse>(this, PrintOrder));
        builder.CloseComponent();

        builder.OpenComponent<PrinterPicker>(152);
        builder.AddComponentReferenceCapture(153, component => printerPicker = (PrinterPicker)component);
        builder.CloseComponent();

        // Alteração de status
        builder.OpenComponent<SfDialog>(155);
        builder.AddComponentParameter(156, "IsModal", true);
        builder.AddComponentParameter(157, "ShowCloseIcon", true);
        builder.AddComponentParameter(158, "Header", "Atualizar Status do Pedido");
        builder.AddComponentParameter(159, "Width", "420px");
        builder.AddComponentParameter(160, "Visible", showStatusModal);
        builder.AddComponentParameter(161, "VisibleChanged", EventCallback.Factory.Create<bool>(this, v => showStatusModal = v));
        builder.AddAttribute(162, "ChildContent", new RenderFragment(dialog =>
        {
            dialog.OpenComponent<DialogAnimationSettings>(163);
            dialog.AddComponentParameter(164, "Effect", DialogEffect.None);
            dialog.CloseComponent();
            dialog.OpenComponent<DialogTemplates>(166);
            dialog.AddAttribute(167, "Content", new RenderFragment(content =>
            {
                if (selectedOrder is null) return;

                content.OpenElement(168, "div");
                content.AddAttribute(169, "class", "wf-field");
                content.OpenElement(171, "label");
                content.AddContent(173, "Comanda #");
                content.AddContent(174, selectedOrder.OrderNumber > 0 ? selectedOrder.OrderNumber.ToString() : OrderDisplay.ShortId(selectedOrder.Id));
                content.AddMarkupContent(175, " — ");
                content.AddContent(176, WhereLabel(selectedOrder));
                content.CloseElement();
                content.CloseElement();

                content.OpenElement(178, "div");
                content.AddAttribute(179, "class", "wf-field");
                content.AddMarkupContent(181, "<label>Novo status</label>");
                // ValueExpression is passed alongside Value and ValueChanged, the three parameters
                // a bound input component receives in place of @bind-Value in markup.
                Expression<Func<OrderStatus>> valueExpression = () => newStatus;
                content.OpenComponent<SfDropDownList<OrderStatus, StatusOption>>(182);
                content.AddComponentParameter(183, "DataSource", statusOptions);
                content.AddComponentParameter(184, "Value", newStatus);
                content.AddComponentParameter(185, "ValueChanged", EventCallback.Factory.Create<OrderStatus>(this, v => newStatus = v));
                content.AddComponentParameter(186, "ValueExpression", valueExpression);
                content.AddAttribute(187, "ChildContent", new RenderFragment(fields =>
                {
                    fields.OpenComponent<DropDownListFieldSettings>(188);
                    // Maps the dropdown's text and value fields to the StatusOption properties of
                    // the same names.
                    fields.AddComponentParameter(189, "Text", "Text");
                    fields.AddComponentParameter(190, "Value", "Value");
                    fields.CloseComponent();
                }));
                content.CloseComponent();
                content.CloseElement();
            }));
            dialog.AddAttribute(191, "FooterTemplate", new RenderFragment(footer =>
            {
                footer.OpenComponent<SfButton>(192);
                footer.AddComponentParameter(193, "CssClass", "e-flat");
                // Cancel only hides the dialog; newStatus keeps its value until OpenStatusModal
                // resets it for the next order.
                footer.AddComponentParameter(194, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { showStatusModal = false; }));
                footer.AddAttribute(195, "ChildContent", new RenderFragment(text => text.AddContent(196, "Cancelar")));
                footer.CloseComponent();

                footer.OpenComponent<SfButton>(198);
                footer.AddComponentParameter(199, "CssClass", "e-primary");
                footer.AddComponentParameter(200, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, UpdateStatus));
                footer.AddComponentParameter(201, "Disabled", isSaving);
                footer.AddAttribute(202, "ChildContent", new RenderFragment(text => text.AddContent(203, isSaving ? "Atualizando..." : "Atualizar")));
                footer.CloseComponent();
            }));
            dialog.CloseComponent();
        }));
        builder.CloseComponent();

        // Verificar produtos vendidos direto
        builder.OpenComponent<SfDialog>(205);
        builder.AddComponentParameter(206, "IsModal", true);
        builder.AddComponentParameter(207, "ShowCloseIcon", true);
        builder.AddComponentParameter(208, "Header", $"Verificar produtos — Mesa {actionsTableNumber}");
        builder.AddComponentParameter(209, "Width", "480px");
        builder.AddComponentParameter(210, "Visible", showReviewItems);
        builder.AddComponentParameter(211, "VisibleChanged", EventCallback.Factory.Create<bool>(this, v => showReviewItems = v));
        builder.AddAttribute(212, "ChildContent", new RenderFragment(dialog =>
        {
            dialog.OpenComponent<DialogAnimationSettings>(213);
            dialog.AddComponentParameter(214, "Effect", DialogEffect.None);
            dialog.CloseComponent();
            dialog.OpenComponent<DialogTemplates>(216);
            dialog.AddAttribute(217, "Content", new RenderFragment(content =>
            {
                // ApplyEditAsync closes this dialog when an edit empties the list, so this text
                // only shows if the dialog is open with no direct-sale lines.
                if (reviewItems.Count == 0)
                {
                    content.AddMarkupContent(218, "<p class=\"wf-review-empty\">Nenhum item na comanda.</p>");
                    return;
                }

                content.OpenElement(219, "div");
                content.AddAttribute(220, "class", "wf-review-list");
                foreach (var it in reviewItems)
                {
                    content.OpenElement(222, "div");
                    content.AddAttribute(223, "class", "wf-review-item");

                    content.OpenElement(225, "div");
                    content.AddAttribute(226, "class", "wf-review-info");
                    content.OpenElement(228, "span");
                    content.AddAttribute(229, "class", "wf-review-name");
                    content.AddContent(231, OrderDisplay.Qty(it.Quantity));
                    content.AddMarkupContent(232, "× ");
                    content.AddContent(233, it.Product.Name);
                    content.CloseElement();

                    // OptionDisplay.Ordered may return null; the pattern below skips the side list
                    // both for null and for an empty list.
                    List<ItemResponse>? sides = OptionDisplay.Ordered(it.Items);
                    if (sides is { Count: > 0 })
                    {
                        content.OpenElement(234, "div");
                        content.AddAttribute(235, "class", "wf-review-sides");
                        foreach (var side in sides)
                        {
                            content.OpenElement(237, "span");
                            content.AddAttribute(238, "class", "wf-review-side " + (side.Highlight ? "strong" : ""));
                            content.AddContent(240, OptionDisplay.WithPrice(side));
                            // Highlighted sides get no remove button; only the others can be
                            // removed, one at a time, through RemoveSide.
                            if (!side.Highlight)
                            {
                                content.OpenElement(241, "button");
                                content.AddAttribute(242, "class", "wf-side-remove");
                                content.AddAttribute(243, "title", "Remover complemento");
                                // Captures it and side from their foreach loops, so each button
                                // removes its own side from its own line.
                                content.AddAttribute(244, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => RemoveSide(it, side.Id)));
                                content.AddAttribute(245, "disabled", isReviewing);
                                content.AddMarkupContent(247, "×");
                                content.CloseElement();
                            }
                            content.CloseElement();
                        }
                        content.CloseElement();
                    }

                    if (!string.IsNullOrWhiteSpace(it.Observation))
                    {
                        content.OpenElement(248, "span");
                        content.AddAttribute(249, "class", "wf-review-extra");
                        content.AddContent(251, it.Observation);
                        content.CloseElement();
                    }
                    content.CloseElement();

                    content.OpenElement(253, "div");
                    content.AddAttribute(254, "class", "wf-review-actions");
                    content.OpenComponent<SfButton>(256);
                    content.AddComponentParameter(257, "CssClass", "e-small e-outline wf-qty-btn");
                    content.AddComponentParameter(258, "Title", "Diminuir a quantidade");
                    content.AddComponentParameter(259, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => DecreaseQuantity(it)));
                    // Disabled at quantity 1 or below, so decreasing never reaches zero; removing
                    // the line is left to the trash button, which asks for confirmation first.
                    content.AddComponentParameter(260, "Disabled", isReviewing || it.Quantity <= 1);
                    content.AddAttribute(261, "ChildContent", new RenderFragment(text => text.AddMarkupContent(262, "−")));
                    content.CloseComponent();

                    content.OpenComponent<SfButton>(264);
                    content.AddComponentParameter(265, "CssClass", "e-danger e-small e-outline");
                    content.AddComponentParameter(266, "IconCss", "e-icons e-trash");
                    content.AddComponentParameter(267, "Title", "Remover o item");
                    content.AddComponentParameter(268, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => RemoveItem(it)));
                    content.AddComponentParameter(269, "Disabled", isReviewing);
                    content.CloseComponent();
                    content.CloseElement();

                    content.CloseElement();
                }
                content.CloseElement();
            }));
            dialog.AddAttribute(270, "FooterTemplate", new RenderFragment(footer =>
            {
                footer.OpenComponent<SfButton>(271);
                footer.AddComponentParameter(272, "CssClass", "e-flat");
                footer.AddComponentParameter(273, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { showReviewItems = false; }));
                footer.AddAttribute(274, "ChildContent", new RenderFragment(text => text.AddContent(275, "Fechar")));
                footer.CloseComponent();
            }));
            dialog.CloseComponent();
        }));
        builder.CloseComponent();

        builder.OpenComponent<OrderModal>(277);
        builder.AddComponentParameter(278, "OnSaved", EventCallback.Factory.Create(this, OnOrderSaved));
        builder.AddComponentReferenceCapture(279, component => orderModal = (OrderModal)component);
        builder.CloseComponent();

        builder.OpenComponent<PaymentModal>(281);
        builder.AddComponentParameter(282, "OnChanged", EventCallback.Factory.Create(this, OnOrderSaved));
        builder.AddComponentReferenceCapture(283, component => paymentModal = (PaymentModal)component);
        builder.CloseComponent();
    }

    /// <summary>
    /// Runs the role check first and stops when it returns false, so no handlers, timer or hub
    /// start are set up then. Otherwise it attaches the hub and connectivity handlers before the
    /// first load, so events arriving during that load already trigger reloads, then starts the
    /// timer and the hub connection.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        if (!await RoleAccess.EnsureAsync(AuthService, Navigation, "Waiter")) return;

        NotificationHub.OnNewOrder        += HandleRealtime;
        NotificationHub.OnOrderChanged    += HandleRealtime;
        NotificationHub.OnOrderStatusChanged += HandleRealtime;
        NotificationHub.OnWaiterCalled    += HandleWaiterCalled;
        NotificationHub.OnWaiterItemsAdded += HandleWaiterItemsAdded;
        NotificationHub.OnOrderReady      += HandleOrderReady;
        NotificationHub.OnPaymentStatusChanged += HandlePaymentStatusChanged;
        Connectivity.Changed += OnConnectivityChanged;

        await LoadBoard();
        // Re-renders every 30 seconds, starting 30 seconds from now, so time-based tile text stays
        // current; the callback runs on a thread-pool thread, hence InvokeAsync.
        _clock = new System.Threading.Timer(_ => InvokeAsync(StateHasChanged),
            null, TimeSpan.FromSeconds(30), TimeSpan.FromSeconds(30));
        NotificationHub.StartAsync();
    }

    // Puxar para atualizar: o script da página chama OnPullRefresh.
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // Registers once, after the first render, when JS interop is available and the
        // waiter-scroll element exists in the page.
        if (firstRender)
        {
            _dotnetRef = DotNetObjectReference.Create(this);
            await JS.InvokeVoidAsync("degustPull.register", "waiter-scroll", _dotnetRef);
        }
    }

    /// <summary>
    /// Called by the page script on pull; InvokeAsync runs the load on the component's dispatcher.
    /// </summary>
    [JSInvokable]
    public Task OnPullRefresh() => InvokeAsync(LoadBoard);

    // ---- Tempo real: o mapa reflete pedidos de qualquer tablet, na hora ---

    private void HandleRealtime(Services.Notification.Interfaces.NewOrderNotification _)      => InvokeAsync(LoadBoard);
    /// <summary>
    /// Order, status and payment events each trigger a full reload rather than patching the lists;
    /// loadVersion stops overlapping reloads from applying out of order.
    /// </summary>
    private void HandleRealtime(Services.Notification.Interfaces.OrderChangedNotification _) => InvokeAsync(LoadBoard);
    private void HandleRealtime(Services.Notification.Interfaces.OrderStatusChangedNotification _) => InvokeAsync(LoadBoard);
    private void HandlePaymentStatusChanged(Services.Notification.Interfaces.PaymentStatusChangedNotification _) => InvokeAsync(LoadBoard);

    /// <summary>
    /// Going offline keeps the current board; coming back online reloads it from the server.
    /// </summary>
    private void OnConnectivityChanged(bool online)
    {
        if (online)
            InvokeAsync(LoadBoard);
    }

    /// <summary>
    /// Marks the table as calling and re-renders without reloading; the flag stays until that tile
    /// is tapped.
    /// </summary>
    private void HandleWaiterCalled(Services.Notification.Interfaces.WaiterCalledNotification n)
        => InvokeAsync(() => { callingTables.Add(n.TableNumber); StateHasChanged(); });

    /// <summary>
    /// Also flags the table as calling, but reloads first because added items change the order's
    /// data.
    /// </summary>
    private void HandleWaiterItemsAdded(Services.Notification.Interfaces.WaiterItemsAddedNotification n)
        => InvokeAsync(async () => { callingTables.Add(n.TableNumber); await LoadBoard(); StateHasChanged(); });

    /// <summary>
    /// A notification without a table number sets no tile alert but still triggers a render.
    /// </summary>
    private void HandleOrderReady(Services.Notification.Interfaces.OrderReadyNotification n)
        => InvokeAsync(() =>
        {
            if (n.TableNumber is { } t) readyTables.Add(t);
            StateHasChanged();
        });

    /// <summary>
    /// Loads tables and orders, applies them only while this call is still the latest, then clears
    /// isLoading and re-renders. Every data refresh on the page goes through here.
    /// </summary>
    private async Task LoadBoard()
    {
        // Cada carga ganha uma versão; uma resposta atrasada nunca pisa na
        // mais nova (ex.: o resultado da fallback offline depois de um pedido
        // do servidor já ter chegado).
        int version = ++loadVersion;
        (List<TableResponse>? freshTables, List<OrderResponse>? freshOrders) =
            Connectivity.IsOnline ? await LoadFromApiAsync() : (null, null);

        // Example: load 1 starts online and awaits the API; a hub event starts load 2, so
        // loadVersion becomes 2. When load 1 resumes, its version 1 no longer matches and it
        // returns without touching the lists, so only load 2 is applied.
        if (version != loadVersion) return;

        // Offline, ou sem dado fresco do servidor nesta rodada, usa o ÚLTIMO
        // estado conhecido — mesa aberta por outro dispositivo continua
        // aparecendo ocupada em vez de sumir do mapa.
        var tableList = freshTables ?? await CatalogCache.GetTablesAsync();

        // Fallback offline: pedidos guardados localmente, sem os cancelados
        // e os fechados.
        var orders = freshOrders ?? (await OfflineOrders.GetOfflineOrdersAsync())
            .Where(o => o.Status is not (OrderStatus.Cancelled or OrderStatus.Finished)).ToList();

        // Checked again because the cache and local-store reads also await, and a newer load may
        // have started during them.
        if (version != loadVersion) return;

        // Sorted by number so tiles appear in table order whatever order the source returned.
        tables = tableList.OrderBy(t => t.Number).ToList();
        // Pedido entregue (Delivered) só fica se tiver mesa: a mesa permanece
        // ocupada até a comanda ser fechada.
        activeOrders = orders.Where(o => o.Status != OrderStatus.Delivered || o.Table is not null).ToList();
        isLoading = false;
        StateHasChanged();
    }

    /// <summary>
    /// Busca o quadro vivo no servidor, gravando o pedido em buffer — a mesa
    /// aberta em outro tablet aparece ocupada aqui.
    /// </summary>
    private async Task<(List<TableResponse>? Tables, List<OrderResponse>? Orders)> LoadFromApiAsync()
    {
        // Both requests start before either is awaited, so they run concurrently. If either
        // throws, Task.WhenAll rethrows into the catch and both results become null, sending
        // LoadBoard to the fallbacks for tables and orders alike; cancellation is not caught and
        // propagates.
        try
        {
            var tablesTask = TableService.ListAllAsync();
            var ordersTask = OrderService.GetByStatusAsync(LiveOrders.FinishedSince, ActiveStatuses);
            await Task.WhenAll(tablesTask, ordersTask);

            // A non-null server list is also handed to the offline store with the same status set;
            // the task is discarded, so the board does not wait for that write.
            if (ordersTask.Result is { } serverOrders)
                _ = OfflineOrders.CacheServerOrdersAsync(serverOrders, ActiveStatuses);

            // Either part can still be null if its service returned null, and LoadBoard then falls
            // back for that part alone.
            return (tablesTask.Result, ordersTask.Result);
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            return (null, null);
        }
    }

    /// <summary>
    /// Returns the first kept order whose table id matches; orders without a table never match.
    /// </summary>
    private OrderResponse? OrderForTable(Guid tableId)
        => activeOrders.FirstOrDefault(o => o.Table is not null && o.Table.Id == tableId);

    /// <summary>
    /// Roda uma abertura de pedido com o mapa bloqueado: o modal troca a tela
    /// inteira e o garçom não pode tocar em outra mesa (ou abrir duas) enquanto
    /// o pedido está sendo montado/atualizado.
    /// </summary>
    private async Task OpenOrderBusyAsync(Func<Task> open)
    {
        // Returns at once if an open is already running, for example on a quick second tap on
        // another tile.
        if (opening) return;
        opening = true;
        StateHasChanged();
        try
        {
            // The finally clears the flag even if the open throws, so the map cannot stay locked.
            await open();
        }
        finally
        {
            opening = false;
            StateHasChanged();
        }
    }

    /// <summary>
    /// Clearing both alert sets first means a tap acknowledges the call or the ready notice
    /// whichever branch follows. A table with an order opens the actions dialog for that order; a
    /// table without one opens a new order for it under the busy lock.
    /// </summary>
    private async Task OnTableClick(TableResponse table)
    {
        if (opening) return; // um pedido ainda está sendo aberto/atualizado

        // Tocar na mesa reconhece o chamado e já leva ao pedido aberto
        callingTables.Remove(table.Number);
        readyTables.Remove(table.Number);

        var order = OrderForTable(table.Id);
        if (order is not null)
        {
            selectedOrder = order;
            actionsTableNumber = table.Number;
            showTableActions = true;
            StateHasChanged();
        }
        else
            await OpenOrderBusyAsync(() => orderModal!.OpenNewForTableAsync(table.Id, table.Number));
    }

    /// <summary>
    /// Closes the actions dialog and opens details only when an order is selected.
    /// </summary>
    private void ActionDetails()
    {
        showTableActions = false;
        if (selectedOrder is not null) showDetails = true;
    }

    private void PrintOrder(OrderResponse order) => printerPicker!.Open(order);
    /// <summary>
    /// Opens the order modal in edit mode under the same lock used for new orders.
    /// </summary>
    private Task EditOrder(OrderResponse order) => OpenOrderBusyAsync(() => orderModal!.OpenEditAsync(order, true));

    private void ActionStatus()
    {
        showTableActions = false;
        if (selectedOrder is not null) OpenStatusModal(selectedOrder);
    }

    /// <summary>
    /// Shared by OrderModal.OnSaved and PaymentModal.OnChanged, so any save or payment change
    /// reloads the whole board.
    /// </summary>
    private async Task OnOrderSaved()
    {
        await LoadBoard();
    }

    // Verificar produtos vendidos direto (bebida gelada, cafezinho): listados
    // aqui para cancelar/ajustar a qualquer hora, sem chamar o salão.
    private bool showReviewItems;
    /// <summary>
    /// Set while an item edit or its confirmation is pending; disables the review buttons and makes
    /// RemoveItem return early.
    /// </summary>
    private bool isReviewing;
    /// <summary>
    /// Direct-sale lines of the selected order; refreshed from the server's reply after each edit.
    /// </summary>
    private List<OrderProductResponse> reviewItems = [];

    /// <summary>
    /// Builds the review list from lines whose product has SendToKitchen false; a null product list
    /// yields an empty list.
    /// </summary>
    private void ActionReviewItems()
    {
        showTableActions = false;
        if (selectedOrder is null) return;
        reviewItems = selectedOrder.OrderProducts?.Where(op => !op.Product.SendToKitchen).ToList() ?? [];
        showReviewItems = true;
        StateHasChanged();
    }

    // Operações de item na comanda: diminuir quantidade,
    // remover o item por inteiro ou um complemento específico.
    private Task DecreaseQuantity(OrderProductResponse it)
        => ApplyEditAsync(new OrderItemEdit(it.Id, it.Quantity - 1), "Quantidade atualizada.");

    /// <summary>
    /// Holds isReviewing only while the confirmation is open and clears it before ApplyEditAsync,
    /// which sets it again for the save itself.
    /// </summary>
    private async Task RemoveItem(OrderProductResponse it)
    {
        if (isReviewing) return;
        isReviewing = true; // bloqueia ±/lixeira enquanto o diálogo está aberto
        bool confirmed;
        try { confirmed = await Toast.ConfirmAsync($"Remover \"{it.Product.Name}\" da comanda?", "Remover item", "Remover", "Cancelar"); }
        finally { isReviewing = false; }
        // Zeragem pela mesma API dos diálogos de operação — todo fluxo
        // administrativo continua sendo a mesma rotina de pedidos
        if (confirmed)
            await ApplyEditAsync(new OrderItemEdit(it.Id, 0), "Item removido da comanda.");
    }

    /// <summary>
    /// Keeps the current quantity and passes the single side id to drop from that line.
    /// </summary>
    private Task RemoveSide(OrderProductResponse it, Guid sideItemId)
        => ApplyEditAsync(new OrderItemEdit(it.Id, it.Quantity, [sideItemId]), "Complemento removido.");

    /// <summary>
    /// Sends one edit for selectedOrder. For a line of quantity 3, decreasing sends (line id, 2),
    /// and on success the review list redraws from the returned order with 2. On success it also
    /// closes the dialog if no direct-sale line is left and reloads the board.
    /// </summary>
    private async Task ApplyEditAsync(OrderItemEdit edit, string successMessage)
    {
        if (selectedOrder is null) return;
        isReviewing = true;
        StateHasChanged();
        try
        {
            var result = await OrderService.EditItemsAsync(selectedOrder.Id, [edit]);
            // A success without data counts as a failure, since the dialog needs the returned
            // order to redraw; the current lists are kept.
            if (!result.Success || result.Data is null)
            {
                Toast.Error(result.ErrorMessage ?? "Não foi possível alterar o item.");
                return;
            }
            selectedOrder = result.Data;
            reviewItems = result.Data.OrderProducts?.Where(op => !op.Product.SendToKitchen).ToList() ?? [];
            Toast.Success(successMessage);
            if (reviewItems.Count == 0) showReviewItems = false;
            await LoadBoard();
        }
        finally
        {
            isReviewing = false;
            StateHasChanged();
        }
    }

    // ----- Status (anotações manuais: pago / trocável / cancelar) --------

    private void OpenStatusModal(OrderResponse order)
    {
        // The dropdown starts on the order's current status.
        selectedOrder = order;
        newStatus = order.Status;
        // Cancelar precisa de confirmação e pode mover estoque (devolução),
        // então vive só no terminal administrativo — não aqui, com um toque
        // sem salvaguarda no meio do salão.
        statusOptions = OrderDisplay.GetSelectableStatuses(order)
            .Where(s => s != OrderStatus.Cancelled)
            .Select(s => new StatusOption(s, OrderDisplay.GetStatusText(s)))
            .ToList();
        showStatusModal = true;
    }

    // Grava o novo status; cancelar pede confirmação antes.
    private async Task UpdateStatus()
    {
        if (selectedOrder is null) return;

        // Choosing Cancelled asks for confirmation, naming the order by number or short id;
        // declining returns before anything is saved.
        if (newStatus == OrderStatus.Cancelled &&
            !await Toast.ConfirmAsync(OrderDisplay.CancelConfirmText(selectedOrder,
                    selectedOrder.OrderNumber > 0 ? selectedOrder.OrderNumber.ToString() : OrderDisplay.ShortId(selectedOrder.Id)),
                "Cancelar pedido", "Cancelar pedido", "Voltar"))
            return;

        isSaving = true;
        StateHasChanged();
        try
        {
            var result = await OrderService.UpdateStatusAsync(selectedOrder.Id, newStatus);
            // On failure the dialog stays open with the chosen status, so the user can retry or
            // cancel.
            if (!result.Success)
            {
                Toast.Error(result.ErrorMessage ?? "Não foi possível atualizar o status.");
                return;
            }
            showStatusModal = false;
            Toast.Success("Status atualizado.");
            // Passes the returned data to StockAlerts.Warn with the toast service before the board
            // reloads.
            StockAlerts.Warn(Toast, result.Data);
            await LoadBoard();
        }
        finally { isSaving = false; StateHasChanged(); }
    }

    private static string WhereLabel(OrderResponse o) => OrderDisplay.GetFulfillmentLabel(o);

    /// <summary>
    /// A table counts as busy if it has a kept order or its status is Occupied. Each read calls
    /// OrderForTable for every table, and the header reads it twice per render.
    /// </summary>
    private int BusyCount => tables.Count(t => OrderForTable(t.Id) is not null || t.Status == TableStatus.Occupied);

    /// <summary>
    /// Statuses requested from the server and passed along when caching its orders; Cancelled and
    /// Finished are outside this set.
    /// </summary>
    private static readonly OrderStatus[] ActiveStatuses =
    [
        OrderStatus.Pending, OrderStatus.InPreparation, OrderStatus.ReadyForDelivery, OrderStatus.Delivered
    ];

    // Mesa com pedido aparece sempre ocupada; sem pedido, pelo status da mesa
    private static string TileClass(TableResponse table, OrderResponse? order)
        => order is null ? StatusClass(table.Status) : "busy";

    /// <summary>
    /// Any status outside the three listed maps to an empty string, leaving the tile without a
    /// status class.
    /// </summary>
    private static string StatusClass(TableStatus status) => status switch
    {
        TableStatus.Available => "free",
        TableStatus.Occupied => "busy",
        TableStatus.Reserved => "reserved",
        _ => string.Empty
    };

    /// <summary>
    /// Disposes the timer and the JS handle and detaches each handler attached in
    /// OnInitializedAsync. The null-conditional calls cover a page that stopped at the role check
    /// or never finished its first render.
    /// </summary>
    public void Dispose()
    {
        _clock?.Dispose();
        NotificationHub.OnNewOrder         -= HandleRealtime;
        NotificationHub.OnOrderChanged     -= HandleRealtime;
        NotificationHub.OnOrderStatusChanged -= HandleRealtime;
        NotificationHub.OnWaiterCalled     -= HandleWaiterCalled;
        NotificationHub.OnWaiterItemsAdded -= HandleWaiterItemsAdded;
        NotificationHub.OnOrderReady       -= HandleOrderReady;
        NotificationHub.OnPaymentStatusChanged -= HandlePaymentStatusChanged;
        Connectivity.Changed -= OnConnectivityChanged;
        _dotnetRef?.Dispose();
    }

    /// <summary>
    /// Items for the status dropdown; the property names match the field settings Text and Value.
    /// </summary>
    private sealed record StatusOption(OrderStatus Value, string Text);
}
