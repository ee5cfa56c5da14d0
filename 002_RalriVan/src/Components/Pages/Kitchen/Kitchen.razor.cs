/*
 * Shows the kitchen board: a live list of orders that still have confirmed, kitchen-bound,
 * unprepared items, with a details dialog for editing those items. LoadBoard fetches orders from
 * the order service when online, falls back to the offline store otherwise, keeps only orders with
 * pending items, and maps each to a KitchenCard that the render methods draw. Realtime hub events,
 * connectivity changes and item edits all funnel into LoadBoard, and a version counter discards
 * loads overtaken by newer ones. The isMarking flag is shared by every mutating action and
 * disables their buttons while one runs.
 */
using RalriVan.Models;
using RalriVan.Services.Auth.Interfaces;
using RalriVan.Services.Notification.Interfaces;
using RalriVan.Services.Offline;
using RalriVan.Services.Order.Interfaces;
using RalriVan.Shared.Enums;
using RalriVan.Shared.Models.Item;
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

namespace RalriVan.Components.Pages.Kitchen;

[Route("/kitchen")]
public class Kitchen : ComponentBase, IDisposable
{
    [Inject] private IOfflineOrderService OfflineOrders { get; set; } = default!;
    [Inject] private IConnectivityService Connectivity { get; set; } = default!;
    [Inject] private IJSRuntime JS { get; set; } = default!;
    [Inject] private NavigationManager Navigation { get; set; } = default!;
    [Inject] private IToastService Toast { get; set; } = default!;
    [Inject] private INotificationHubService NotificationHub { get; set; } = default!;
    [Inject] private IOrderService OrderService { get; set; } = default!;
    [Inject] private IAuthService AuthService { get; set; } = default!;

    /// <summary>
    /// One pending item as drawn on a card: quantity text with a trailing multiplication sign,
    /// product name, highlighted option texts, the summed quantity of extra options, and the item's
    /// trimmed note or null.
    /// </summary>
    public sealed record KitchenLine(
        string Qty, string Name, IReadOnlyList<string> Highlights, int MoreOptions, string? Observation);

    /// <summary>
    /// Precomputed view of one order for the board, built by MapCard on each load and replaced
    /// wholesale by the next load.
    /// </summary>
    public class KitchenCard
    {
        public Guid OrderId { get; set; }
        public string ShortId { get; set; } = string.Empty;
        public string Where { get; set; } = string.Empty;
        public List<KitchenLine> Lines { get; set; } = [];
        /// <summary>
        /// Ids of the items that were pending when the card was built; MarkReadyAsync sends exactly
        /// these, so items added after the last load are not marked.
        /// </summary>
        public List<Guid> PendingItemIds { get; set; } = [];
        public string? Observation { get; set; }
        /// <summary>
        /// The order the card was built from, reused for the number, the elapsed time, the late
        /// flag and the details dialog.
        /// </summary>
        public OrderResponse Source { get; set; } = default!;
    }

    /// <summary>
    /// Statuses requested from the API, passed when caching server orders, and used to filter the
    /// offline store.
    /// </summary>
    private static readonly OrderStatus[] KitchenStatuses =
    [
        OrderStatus.InPreparation,
        OrderStatus.ReadyForDelivery,
        OrderStatus.Finished
    ];

    /// <summary>
    /// Valueless attribute added to every rendered element so selectors keyed on it match this
    /// page's markup.
    /// </summary>
    private const string Scope = "b-cl7y042lif";

    private bool isLoading = true;
    private List<KitchenCard> cards = [];
    /// <summary>
    /// Orders whose cards carry the kc-new class until tapped, opened or marked ready.
    /// </summary>
    private readonly HashSet<Guid> newItemOrders = [];
    private Timer? _clock;
    /// <summary>
    /// Incremented at the start of each LoadBoard; a load whose captured value no longer matches
    /// after an await drops its result.
    /// </summary>
    private int loadVersion;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Counts pending lines across all cards, not unit quantities: two cards with one and two
        // lines read "2 pedidos · 3 itens para preparar".
        var itemCount = cards.Sum(c => c.Lines.Count);

        builder.OpenElement(75, "div");
        builder.AddAttribute(76, "class", "kitchen-page");
        builder.AddAttribute(77, Scope);

        builder.OpenElement(78, "div");
        builder.AddAttribute(79, "class", "kitchen-header");
        builder.AddAttribute(80, Scope);
        builder.AddMarkupContent(81, $"<h1 {Scope}>Cozinha</h1> ");
        builder.OpenElement(82, "span");
        builder.AddAttribute(83, "class", "kitchen-sub");
        builder.AddAttribute(84, Scope);
        builder.AddContent(85,
            $"{cards.Count} {(cards.Count == 1 ? "pedido" : "pedidos")} · {itemCount} {(itemCount == 1 ? "item" : "itens")} para preparar");
        builder.CloseElement();
        builder.CloseElement();

        // isLoading is cleared only by a completed LoadBoard, so the spinner stays when the role
        // check fails and no load runs.
        if (isLoading)
        {
            builder.OpenElement(93, "div");
            builder.AddAttribute(94, "class", "kitchen-loading");
            builder.AddAttribute(95, Scope);
            builder.OpenComponent<SfSpinner>(96);
            builder.AddComponentParameter(97, "Size", "48");
            builder.AddComponentParameter(98, "Visible", true);
            builder.CloseComponent();
            builder.CloseElement();
        }
        else if (cards.Count == 0)
        {
            builder.AddMarkupContent(99, $"<p class=\"kb-empty\" {Scope}>Nenhum item para preparar.</p>");
        }
        else
        {
            builder.OpenElement(100, "div");
            builder.AddAttribute(101, "class", "kitchen-board");
            builder.AddAttribute(102, Scope);
            foreach (var card in cards)
                builder.AddContent(103, RenderCard(card));
            builder.CloseElement();
        }

        builder.CloseElement();

        builder.OpenComponent<SfDialog>(105);
        builder.AddComponentParameter(106, "IsModal", true);
        builder.AddComponentParameter(107, "ShowCloseIcon", true);
        builder.AddComponentParameter(108, "Width", "520px");
        builder.AddComponentParameter(109, "Header", DetailsHeader());
        // Visible and VisibleChanged together keep showDetails in step when the dialog closes
        // through its own close icon.
        builder.AddComponentParameter(110, "Visible", showDetails);
        builder.AddComponentParameter(111, "VisibleChanged",
            EventCallback.Factory.Create<bool>(this, (bool value) => showDetails = value));
        builder.AddComponentParameter(112, "ChildContent", (RenderFragment)(dialog =>
        {
            dialog.OpenComponent<DialogAnimationSettings>(113);
            dialog.AddComponentParameter(114, "Effect", DialogEffect.None);
            dialog.CloseComponent();

            dialog.OpenComponent<DialogTemplates>(116);
            dialog.AddComponentParameter(117, "Content", (RenderFragment)RenderDetails);
            dialog.AddComponentParameter(202, "FooterTemplate", (RenderFragment)(footer =>
            {
                footer.OpenComponent<SfButton>(203);
                footer.AddComponentParameter(204, "CssClass", "e-primary");
                footer.AddComponentParameter(205, "OnClick",
                    EventCallback.Factory.Create<MouseEventArgs>(this, () => showDetails = false));
                footer.AddComponentParameter(206, "ChildContent",
                    (RenderFragment)(text => text.AddContent(207, "Fechar")));
                footer.CloseComponent();
            }));
            dialog.CloseComponent();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Prefers the order number when it is positive; an order numbered 0 shows its short id
    /// instead.
    /// </summary>
    private string DetailsHeader()
        => detailsOrder is null
            ? "Detalhes do pedido"
            : "Comanda #" + (detailsOrder.OrderNumber > 0
                ? detailsOrder.OrderNumber.ToString()
                : OrderDisplay.ShortId(detailsOrder.Id));

    private RenderFragment RenderCard(KitchenCard c) => b =>
    {
        b.OpenElement(0, "article");
        // The class string always has a trailing space when the order is not new, which does not
        // affect matching.
        b.AddAttribute(1, "class", "kc-card " + (newItemOrders.Contains(c.OrderId) ? "kc-new" : ""));
        // Card clicks go to OnCardTap, which detects a double tap to open details.
        b.AddAttribute(2, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnCardTap(c)));
        b.AddAttribute(3, Scope);

        b.OpenElement(4, "div");
        b.AddAttribute(5, "class", "kc-top");
        b.AddAttribute(6, Scope);
        b.OpenElement(7, "span");
        b.AddAttribute(8, "class", "kc-id");
        b.AddAttribute(9, Scope);
        // Same choice as the dialog header: the positive order number, otherwise the short id.
        b.AddContent(10, "#" + (c.Source.OrderNumber > 0 ? c.Source.OrderNumber.ToString() : c.ShortId));
        b.CloseElement();
        b.AddMarkupContent(12, " ");
        b.OpenElement(13, "span");
        b.AddAttribute(14, "class", "kc-where");
        b.AddAttribute(15, Scope);
        b.AddContent(16, c.Where);
        b.CloseElement();
        b.AddMarkupContent(17, " ");
        b.OpenElement(18, "span");
        // Elapsed time and lateness are computed at render time, so they change only when the
        // component re-renders, such as on the 30 second clock tick.
        b.AddAttribute(19, "class", "kc-time " + (OrderDisplay.IsLate(c.Source) ? "late" : ""));
        b.AddAttribute(20, Scope);
        b.AddContent(21, OrderDisplay.Ago(c.Source));
        b.CloseElement();
        b.CloseElement();

        b.OpenElement(23, "ul");
        b.AddAttribute(24, "class", "kc-items");
        b.AddAttribute(25, Scope);
        foreach (var line in c.Lines)
        {
            b.OpenElement(26, "li");
            b.AddAttribute(27, Scope);

            b.OpenElement(28, "div");
            b.AddAttribute(29, "class", "kc-line");
            b.AddAttribute(30, Scope);
            b.OpenElement(31, "span");
            b.AddAttribute(32, "class", "kc-qty");
            b.AddAttribute(33, Scope);
            b.AddContent(34, line.Qty);
            b.CloseElement();
            b.OpenElement(35, "span");
            b.AddAttribute(36, "class", "kc-name");
            b.AddAttribute(37, Scope);
            b.AddContent(38, line.Name);
            b.CloseElement();
            b.CloseElement();

            foreach (var highlight in line.Highlights)
            {
                b.OpenElement(39, "div");
                b.AddAttribute(40, "class", "kc-highlight");
                b.AddAttribute(41, Scope);
                b.AddContent(42, highlight);
                b.CloseElement();
            }

            if (line.MoreOptions > 0)
            {
                b.OpenElement(43, "div");
                b.AddAttribute(44, "class", "kc-detail");
                b.AddAttribute(45, Scope);
                // Pluralizes on the summed quantity: 1 gives "+ 1 complemento", 3 gives "+ 3
                // complementos".
                b.AddContent(46, $"+ {line.MoreOptions} {(line.MoreOptions == 1 ? "complemento" : "complementos")}");
                b.CloseElement();
            }

            if (line.Observation is { } note)
            {
                b.OpenElement(50, "div");
                b.AddAttribute(51, "class", "kc-note");
                b.AddAttribute(52, Scope);
                b.AddContent(53, note);
                b.CloseElement();
            }

            b.CloseElement();
        }
        b.CloseElement();

        if (!string.IsNullOrWhiteSpace(c.Observation))
        {
            b.OpenElement(54, "div");
            b.AddAttribute(55, "class", "kc-obs");
            b.AddAttribute(56, Scope);
            b.AddContent(57, c.Observation);
            b.CloseElement();
        }

        b.OpenElement(58, "div");
        b.AddAttribute(59, "class", "kc-foot");
        // Stops clicks on the footer buttons from bubbling to the card, so pressing them does not
        // count as a card tap.
        b.AddEventStopPropagationAttribute(60, "onclick", true);
        b.AddAttribute(61, Scope);
        b.OpenComponent<SfButton>(62);
        b.AddComponentParameter(63, "CssClass", "e-outline kc-view");
        b.AddComponentParameter(64, "IconCss", "e-icons e-eye");
        b.AddComponentParameter(65, "Title", "Ver detalhes");
        b.AddComponentParameter(66, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OpenDetails(c)));
        b.CloseComponent();
        b.AddMarkupContent(67, " ");
        b.OpenComponent<SfButton>(68);
        b.AddComponentParameter(69, "CssClass", "kc-ready");
        b.AddComponentParameter(70, "IconCss", "e-icons e-check");
        b.AddComponentParameter(71, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => MarkReadyAsync(c)));
        // Every card's ready button is disabled while any mutating action runs, not only this
        // card's.
        b.AddComponentParameter(72, "Disabled", isMarking);
        b.AddComponentParameter(73, "ChildContent", (RenderFragment)(text => text.AddContent(74, "Pronto")));
        b.CloseComponent();
        b.CloseElement();

        b.CloseElement();
    };

    /// <summary>
    /// Draws the dialog body from detailsOrder, which is a snapshot until ApplyEditAsync replaces
    /// it with the server's returned order.
    /// </summary>
    private void RenderDetails(RenderTreeBuilder b)
    {
        var order = detailsOrder;
        if (order is null) return;

        b.OpenElement(118, "div");
        b.AddAttribute(119, "class", "kd-details");
        b.AddAttribute(120, Scope);

        // Rows start at 121, 129 and 137 because each RenderDetailRow call uses seven sequence
        // numbers, seq to seq + 6.
        RenderDetailRow(b, 121, "Local", OrderDisplay.OriginLabel(order));
        RenderDetailRow(b, 129, "Horário", OrderDisplay.FormatOrderDate(order.CreatedAt));
        RenderDetailRow(b, 137, "Cliente", OrderDisplay.GetCustomerName(order));

        b.AddMarkupContent(145, $"<h4 {Scope}>Itens</h4>");
        b.OpenElement(146, "ul");
        b.AddAttribute(147, "class", "kd-items");
        b.AddAttribute(148, Scope);
        // Only pending items are listed, matching what the card shows; prepared or unconfirmed
        // items are hidden.
        foreach (var op in (order.OrderProducts ?? []).Where(IsPending))
        {
            b.OpenElement(149, "li");
            b.AddAttribute(150, Scope);

            b.OpenElement(151, "div");
            b.AddAttribute(152, "class", "kd-item-line");
            b.AddAttribute(153, Scope);
            b.OpenElement(154, "strong");
            b.AddAttribute(155, Scope);
            b.AddContent(156, $"{OrderDisplay.Qty(op.Quantity)} x {op.Product.Name}");
            b.CloseElement();

            if (OrderDisplay.CanEditItems(order))
            {
                b.OpenElement(159, "div");
                b.AddAttribute(160, "class", "kd-item-edit");
                b.AddAttribute(161, Scope);
                b.OpenComponent<SfButton>(162);
                b.AddComponentParameter(163, "CssClass", "e-small e-outline kd-qty-btn");
                b.AddComponentParameter(164, "Title", "Diminuir a quantidade");
                b.AddComponentParameter(165, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => DecreaseQuantity(op)));
                // A quantity of 1 or less disables decreasing, so removal to zero goes only
                // through the trash button and its confirmation.
                b.AddComponentParameter(166, "Disabled", isMarking || op.Quantity <= 1m);
                b.AddComponentParameter(167, "ChildContent", (RenderFragment)(text => text.AddMarkupContent(168, "−")));
                b.CloseComponent();
                b.AddMarkupContent(169, " ");
                b.OpenComponent<SfButton>(170);
                b.AddComponentParameter(171, "CssClass", "e-danger e-small e-outline");
                b.AddComponentParameter(172, "IconCss", "e-icons e-trash");
                b.AddComponentParameter(173, "Title", "Remover o item");
                b.AddComponentParameter(174, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => RemoveItem(op)));
                b.AddComponentParameter(175, "Disabled", isMarking);
                b.CloseComponent();
                b.CloseElement();
            }
            b.CloseElement();

            List<ItemResponse>? options = OptionDisplay.Ordered(op.Items);
            if (options is { Count: > 0 })
            {
                b.OpenElement(176, "ul");
                b.AddAttribute(177, "class", "kd-sides");
                b.AddAttribute(178, Scope);
                foreach (var it in options)
                {
                    b.OpenElement(179, "li");
                    b.AddAttribute(180, "class", it.Highlight ? "strong" : "");
                    b.AddAttribute(181, Scope);
                    b.OpenElement(182, "span");
                    b.AddAttribute(183, Scope);
                    b.AddContent(184, OptionDisplay.Text(it));
                    b.CloseElement();

                    // Highlighted options have no remove button; others get one only when the
                    // order allows option removal.
                    if (!it.Highlight && OrderDisplay.CanRemoveOptions(order))
                    {
                        b.OpenElement(185, "button");
                        b.AddAttribute(186, "class", "kd-side-remove");
                        b.AddAttribute(187, "title", "Remover complemento");
                        b.AddAttribute(188, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => RemoveSide(op, it.Id)));
                        b.AddAttribute(189, "disabled", isMarking);
                        b.AddAttribute(190, Scope);
                        b.AddMarkupContent(191, "×");
                        b.CloseElement();
                    }
                    b.CloseElement();
                }
                b.CloseElement();
            }

            if (!string.IsNullOrWhiteSpace(op.Observation))
            {
                b.OpenElement(192, "div");
                b.AddAttribute(193, "class", "kd-item-obs");
                b.AddAttribute(194, Scope);
                b.AddContent(195, "Obs: " + op.Observation);
                b.CloseElement();
            }

            b.CloseElement();
        }
        b.CloseElement();

        if (!string.IsNullOrWhiteSpace(order.Observation))
        {
            b.OpenElement(197, "div");
            b.AddAttribute(198, "class", "kd-obs");
            b.AddAttribute(199, Scope);
            b.AddContent(200, "Obs: " + order.Observation);
            b.CloseElement();
        }

        b.CloseElement();
    }

    private static void RenderDetailRow(RenderTreeBuilder b, int seq, string label, string? value)
    {
        b.OpenElement(seq, "div");
        b.AddAttribute(seq + 1, "class", "kd-row");
        b.AddAttribute(seq + 2, Scope);
        b.AddMarkupContent(seq + 3, $"<span {Scope}>{label}</span>");
        b.OpenElement(seq + 4, "strong");
        b.AddAttribute(seq + 5, Scope);
        b.AddContent(seq + 6, value);
        b.CloseElement();
        b.CloseElement();
    }

    protected override async Task OnInitializedAsync()
    {
        // Returns before subscribing to any event or loading when the user lacks the chef role.
        if (!await RoleAccess.EnsureAsync(AuthService, Navigation, RoleAccess.Chef))
            return;

        NotificationHub.OnNewOrder += HandleRealtime;
        NotificationHub.OnOrderChanged += HandleRealtime;
        NotificationHub.OnOrderStatusChanged += HandleRealtime;
        NotificationHub.OnKitchenItemsAdded += HandleKitchenItemsAdded;
        Connectivity.Changed += OnConnectivityChanged;

        // The first load runs before the clock starts and before the hub connects, so the board is
        // filled before realtime events arrive.
        await LoadBoard();

        // Re-renders every 30 seconds, first tick after 30 seconds, so elapsed-time labels and the
        // late class refresh without new data.
        _clock = new Timer(_ => InvokeAsync(StateHasChanged), null,
            TimeSpan.FromSeconds(30), TimeSpan.FromSeconds(30));

        _ = NotificationHub.StartAsync();
    }

    private bool showDetails;
    private OrderResponse? detailsOrder;
    private Guid lastTapOrder;
    private DateTime lastTapAt;
    private bool isMarking;

    /// <summary>
    /// An item is pending when it is confirmed, its product is sent to the kitchen, and it is not
    /// yet prepared; all three must hold.
    /// </summary>
    private static bool IsPending(OrderProductResponse op) => op.Confirmed && op.Product.SendToKitchen && !op.Prepared;

    /// <summary>
    /// Two taps on the same card under 400 ms apart open details: a tap at 0 ms then 300 ms opens,
    /// one at 0 ms then 500 ms just records a new first tap.
    /// </summary>
    private void OnCardTap(KitchenCard card)
    {
        var now = DateTime.UtcNow;
        if (card.OrderId == lastTapOrder && now - lastTapAt < TimeSpan.FromMilliseconds(400))
        {
            // Clearing the remembered order makes a third quick tap start a new pair instead of
            // reopening.
            lastTapOrder = Guid.Empty;
            OpenDetails(card);
            return;
        }

        lastTapOrder = card.OrderId;
        lastTapAt = now;
        // A single tap only acknowledges the card by dropping its new-item highlight.
        newItemOrders.Remove(card.OrderId);
    }

    private void OpenDetails(KitchenCard card)
    {
        detailsOrder = card.Source;
        newItemOrders.Remove(card.OrderId);
        showDetails = true;
    }

    /// <summary>
    /// Sends the current quantity minus one, so 3 becomes 2; the button is disabled at 1 so this is
    /// not reached at zero from the dialog.
    /// </summary>
    private Task DecreaseQuantity(OrderProductResponse op)
        => ApplyEditAsync(new OrderItemEdit(op.Id, op.Quantity - 1), "Quantidade atualizada.");

    /// <summary>
    /// Holds isMarking during the confirmation prompt so other actions stay disabled, then releases
    /// it before ApplyEditAsync sets it again for the server call.
    /// </summary>
    private async Task RemoveItem(OrderProductResponse op)
    {
        if (isMarking) return;

        isMarking = true;
        bool confirmed;
        try
        {
            confirmed = await Toast.ConfirmAsync(
                $"Remover \"{op.Product.Name}\" do pedido?", "Remover item", "Remover", "Cancelar");
        }
        finally
        {
            isMarking = false;
        }

        if (confirmed)
            await ApplyEditAsync(new OrderItemEdit(op.Id, 0), "Item removido do pedido.");
    }

    /// <summary>
    /// Keeps the item's quantity unchanged and lists only the one option id to remove.
    /// </summary>
    private Task RemoveSide(OrderProductResponse op, Guid sideItemId)
        => ApplyEditAsync(new OrderItemEdit(op.Id, op.Quantity, new List<Guid> { sideItemId }),
            "Complemento removido.");

    /// <summary>
    /// Sends a single edit for the order in the dialog, and on success replaces the dialog's order
    /// with the server's copy and reloads the board.
    /// </summary>
    private async Task ApplyEditAsync(OrderItemEdit edit, string successMessage)
    {
        // Without an order in the dialog there is nothing to edit, and isMarking is left
        // untouched.
        if (detailsOrder is null) return;
        isMarking = true;
        StateHasChanged();

        try
        {
            var result = await OrderService.EditItemsAsync(detailsOrder.Id, new[] { edit });
            if (!result.Success || result.Data is null)
            {
                Toast.Error(result.ErrorMessage ?? "Não foi possível alterar o item.");
                return;
            }

            // Takes the refunded total from the order as it was before the edit, so it must run
            // before detailsOrder is overwritten.
            OrderDisplay.WarnReturned(Toast, OrderDisplay.RefundedTotal(detailsOrder), result.Data);
            detailsOrder = result.Data;
            Toast.Success(successMessage);

            // Closes the dialog once the returned order has no pending items, since the board will
            // no longer show it.
            if (detailsOrder.OrderProducts?.Any(IsPending) != true)
                showDetails = false;

            await LoadBoard();
        }
        finally
        {
            isMarking = false;
            StateHasChanged();
        }
    }

    /// <summary>
    /// Hub callbacks are marshalled through InvokeAsync so LoadBoard runs on the renderer's
    /// context; these loads also announce orders that newly appear.
    /// </summary>
    private void HandleRealtime(NewOrderNotification _) => InvokeAsync(() => LoadBoard(detectNew: true));
    private void HandleRealtime(OrderChangedNotification _) => InvokeAsync(() => LoadBoard(detectNew: true));
    private void HandleRealtime(OrderStatusChangedNotification _) => InvokeAsync(() => LoadBoard(detectNew: true));

    /// <summary>
    /// Reloads only on regaining connectivity; going offline keeps the current cards until the next
    /// load.
    /// </summary>
    private void OnConnectivityChanged(bool online) { if (online) InvokeAsync(() => LoadBoard(detectNew: true)); }

    /// <summary>
    /// Compares the current cards with the order ids captured before the load; only orders absent
    /// before are highlighted and trigger the sound.
    /// </summary>
    private async Task AnnounceNewAsync(HashSet<Guid> before)
    {
        var added = cards.Where(c => !before.Contains(c.OrderId)).Select(c => c.OrderId).ToList();
        if (added.Count == 0) return;

        foreach (var id in added) newItemOrders.Add(id);
        StateHasChanged();

        // The sound call's failure is ignored so it cannot affect the board.
        try { await JS.InvokeVoidAsync("degustSound.waiterCall"); } catch { }
    }

    /// <summary>
    /// Highlights the order even when it is already on the board, which AnnounceNewAsync would not
    /// do, then reloads to show the added items.
    /// </summary>
    private void HandleKitchenItemsAdded(KitchenItemsAddedNotification n)
        => InvokeAsync(async () =>
        {
            newItemOrders.Add(n.OrderId);
            await LoadBoard();
            StateHasChanged();
        });

    /// <summary>
    /// Plain reloads after the cook's own actions do not highlight or announce anything.
    /// </summary>
    private Task LoadBoard() => LoadBoard(detectNew: false);

    async Task LoadBoard(bool detectNew)
    {
        var version = ++loadVersion;
        var before = cards.Select(c => c.OrderId).ToHashSet();

        // Offline, the API is skipped; online, a null result from the API also leads to the
        // offline store below.
        var source = Connectivity.IsOnline ? await LoadFromApiAsync() : null;

        // The check after each await drops this load when a newer one started meanwhile: load 1
        // waiting on the API, then load 2 starting, makes load 1 return here.
        if (version != loadVersion) return;

        source ??= await LoadOfflineAsync();

        if (version != loadVersion) return;

        // Orders without pending items are dropped and the rest are listed oldest first by
        // creation time.
        cards = source
            .Where(o => o.OrderProducts?.Any(IsPending) == true)
            .OrderBy(o => o.CreatedAt)
            .Select(MapCard)
            .ToList();

        isLoading = false;
        StateHasChanged();

        // The before set was captured at the start of this load, so new orders are found relative
        // to the board as it stood then.
        if (detectNew)
            await AnnounceNewAsync(before);
    }

    private async Task<List<OrderResponse>> LoadOfflineAsync()
    {
        var pending = await OfflineOrders.GetPendingLocalOrdersAsync();
        var localIds = pending.Select(o => o.Id).ToHashSet();

        // Keeps kitchen-status orders plus any order still pending locally, whatever its status.
        return (await OfflineOrders.GetOfflineOrdersAsync())
            .Where(o => KitchenStatuses.Contains(o.Status) || localIds.Contains(o.Id))
            .ToList();
    }

    private async Task<List<OrderResponse>?> LoadFromApiAsync()
    {
        try
        {
            // Successful results are handed to the offline store for later offline loads.
            var orders = await OrderService.GetByStatusAsync(LiveOrders.FinishedSince, KitchenStatuses);
            if (orders is not null)
                OfflineOrders.CacheServerOrdersAsync(orders, KitchenStatuses);
            return orders;
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            return null;
        }
    }

    private static KitchenCard MapCard(OrderResponse o)
    {
        // Uses the same pending rule as the board filter, so every card built here has at least
        // one line.
        var pending = (o.OrderProducts ?? []).Where(IsPending).ToList();

        var lines = pending.Select(op => new KitchenLine(
            Qty: $"{OrderDisplay.Qty(op.Quantity)}×",
            Name: op.Product.Name ?? "",
            Highlights: OptionDisplay.HighlightTexts(op.Items, withPrices: false),
            MoreOptions: OptionDisplay.Extras(op.Items).Sum(i => i.Quantity),
            Observation: string.IsNullOrWhiteSpace(op.Observation) ? null : op.Observation.Trim()
        )).ToList();

        return new KitchenCard
        {
            OrderId = o.Id,
            ShortId = OrderDisplay.ShortId(o.Id),
            Where = OrderDisplay.OriginLabel(o),
            Lines = lines,
            PendingItemIds = pending.Select(op => op.Id).ToList(),
            Observation = o.Observation,
            Source = o
        };
    }

    /// <summary>
    /// Does nothing while another action runs or when the card has no pending ids.
    /// </summary>
    private async Task MarkReadyAsync(KitchenCard card)
    {
        if (isMarking || card.PendingItemIds.Count == 0) return;

        // Dropping the highlight first means it does not return even if the request fails.
        newItemOrders.Remove(card.OrderId);
        var code = card.Source.OrderNumber > 0 ? card.Source.OrderNumber.ToString() : card.ShortId;
        isMarking = true;
        StateHasChanged();
        try
        {
            var result = await OrderService.MarkPreparedAsync(card.OrderId, card.PendingItemIds);
            if (result.Success)
                Toast.Success($"Comanda #{code}: itens prontos.");
            else
                Toast.Error(result.ErrorMessage ?? "Não foi possível marcar como pronto.");

            // Reloads whether or not the request succeeded, so the board reflects the server
            // either way.
            await LoadBoard();
        }
        finally
        {
            isMarking = false;
            StateHasChanged();
        }
    }

    /// <summary>
    /// Stops the clock and detaches every handler attached in OnInitializedAsync so the hub and
    /// connectivity service no longer call into this component.
    /// </summary>
    public void Dispose()
    {
        _clock?.Dispose();
        NotificationHub.OnNewOrder -= HandleRealtime;
        NotificationHub.OnOrderChanged -= HandleRealtime;
        NotificationHub.OnOrderStatusChanged -= HandleRealtime;
        NotificationHub.OnKitchenItemsAdded -= HandleKitchenItemsAdded;
        Connectivity.Changed -= OnConnectivityChanged;
    }
}
