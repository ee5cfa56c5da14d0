using RalriVan.Services.Notification.Interfaces;
using RalriVan.Shared.Enums;
using RalriVan.Shared.Models.Order;
using RalriVan.Shared.Models.OrderProduct;
using RalriVan.Utilities;
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;
using OriginKind = RalriVan.Utilities.OrderDisplay.OriginKind;

namespace RalriVan.Components.Pages.Orders;

/// <summary>
/// Estado e queries do board kanban: carga (API + fallback offline), filtro por origem
/// e o contexto da aba Todos vs. coluna selecionada.
/// </summary>
public partial class OrderManager
{
    private ElementReference filtersBar;
    private ElementReference tabsBar;

    // Carga atual do board e o que ela já mostrou.
    private bool _boardFromServer;
    private int loadVersion;
    private bool firstLoad = true;
    private List<OrderResponse> orders = [];
    private HashSet<Guid> _seenIds = [];
    private readonly HashSet<OrderStatus> _tabAlerts = [];

    // Seleção de aba, origem e encerrados.
    private bool allSelected = true;
    private OrderStatus? selectedStatus;
    private bool singleColumn;
    private OriginKind? originFilter;
    private bool showClosed;

    // Busy é true no arraste, com modal aberto ou com a impressão rodando: nessas horas o board muda por
    // outro caminho (o JS remove o card da coluna, o modal já tem o pedido na mão, a impressão só consulta)
    // e a carga por cima seria retrabalho que pisca e pode mexer na posição.
    private bool Busy => isMoving || showActions || showDetails || (printerPicker?.IsOpen ?? false);

    // Liga os scripts do board e aplica a recarga adiada quando o board fica livre.
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        _ref ??= DotNetObjectReference.Create(this);
        // Called on every render, since the board element is rebuilt and the script must bind to
        // the new cards.
        await JS.InvokeVoidAsync("degustKanban.init", "kanban-board", _ref);

        if (firstRender)
        {
            await JS.InvokeVoidAsync("degustDragScroll.attach", filtersBar);
            await JS.InvokeVoidAsync("degustDragScroll.attach", tabsBar);

            // The script reports whether the screen starts at single-column width; later changes
            // arrive through OnSingleColumnChanged.
            if (await JS.InvokeAsync<bool>("degustSingleColumn.attach", _ref!))
                OnSingleColumnChanged(true);
        }

        if (reloadPending && !Busy)
        {
            // The flags are read and cleared before the await, so a notification during the load
            // queues a new pending reload instead of being lost.
            var detectNew = detectNewPending;
            reloadPending = false;
            detectNewPending = false;
            await LoadBoard(detectNew);
        }
    }

    // Com o board ocupado a recarga fica pendente para o próximo render.
    private async Task ReloadWhenFreeAsync(bool detectNew = false)
    {
        if (Busy)
        {
            reloadPending = true;
            // OR keeps a pending new-order check even if a plain reload is queued after it.
            detectNewPending |= detectNew;
            return;
        }

        await LoadBoard(detectNew);
    }

    // Pedido alterado: só recarga, sem destaque nem alerta de aba.
    private void HandleOrderChanged(OrderChangedNotification n)
    {
        _ = InvokeAsync(() => ReloadWhenFreeAsync());
    }

    // Status trocado em outra tela: recarrega pra tirar o card do lugar antigo.
    private void HandleRealtime(OrderStatusChangedNotification b)
    {
        _ = InvokeAsync(() => ReloadWhenFreeAsync());
    }

    // Entregador atualizado: recarrega o board.
    private void HandleCourierUpdated(CourierUpdatedNotification b)
    {
        _ = InvokeAsync(() => ReloadWhenFreeAsync());
    }

    // Pagamento do pedido mudou: recarrega o board.
    private void HandlePaymentStatusChanged(PaymentStatusChangedNotification b)
    {
        _ = InvokeAsync(() => ReloadWhenFreeAsync());
    }

    // Classes do card: destaque de pedido novo, cancelado e as do iFood.
    private string CardCss(OrderResponse o) =>
        "om-card"
        + (_flash.Contains(o.Id) ? " om-card-new" : "")
        + (o.Status == OrderStatus.Cancelled ? " om-card-cancelled" : "")
        + OrderDisplay.IFoodCardCss(o);

    // Pedido novo: entra no highlight, avisa a aba quando cai em coluna fora da que tá selecionada e recarrega o board
    private void HandleNewOrder(NewOrderNotification n)
    {
        _ = InvokeAsync(() => ReloadWhenFreeAsync(detectNew: true));
    }

    // Itens novos mandados pra cozinha: o pedido entra em destaque e o board recarrega.
    private void HandleKitchenItemsAdded(KitchenItemsAddedNotification n)
    {
        _ = InvokeAsync(async () =>
        {
            // The flash is added before the reload, so it holds even when the reload is delayed
            // while busy.
            _flash.Add(n.OrderId);
            await ReloadWhenFreeAsync();
        });
    }

    // Itens novos mandados pro garçom: recarrega o board.
    private void HandleWaiterItemsAdded(WaiterItemsAddedNotification n)
    {
        _ = InvokeAsync(() => ReloadWhenFreeAsync());
    }

    // Conexão de volta: carrega as preferências da loja se ainda faltam e recarrega procurando pedidos novos.
    private void HandleReconnected()
    {
        _ = InvokeAsync(async () =>
        {
            if (!autoAcceptLoaded) await LoadAutoAcceptAsync();
            await ReloadWhenFreeAsync(detectNew: true);
        });
    }

    private void OnConnectivityChanged(bool online)
    {
        if (online) HandleReconnected();
    }

    // Prepara o board agrupado por status; detectNew é a recarga por notificação (pedido novo ou de status)
    private async Task LoadBoard(bool detectNew = false)
    {
        // Each load takes a version; a load that ends after a newer one started drops its result.
        var version = ++loadVersion;
        // The first load never flashes, so the orders already there at open are not marked new.
        var flashNew = detectNew && !firstLoad;
        firstLoad = false;

        if (Connectivity.IsOnline && await LoadBoardFromApiAsync(version, flashNew))
            return;

        // Quem carregou depois (outro callback do SignalR no meio do fallback) já mostrou o board, não pode voltar
        if (version != loadVersion) return;

        // Offline keeps every open order and only today's closed ones, as in yesterday's pending
        // order stays but yesterday's delivered one drops.
        var startOfToday = new DateTimeOffset(DateTime.Today);
        var fallback = (await OfflineOrders.GetOfflineOrdersAsync())
            .Where(o => o.Status is not (OrderStatus.Delivered or OrderStatus.Finished or OrderStatus.Cancelled)
                                || o.CreatedAt >= startOfToday)
            .ToList();

        if (version != loadVersion) return;

        ShowBoard(fallback, false, false);
    }

    // Carga do servidor; false quando não deu e o board cai no cache offline.
    private async Task<bool> LoadBoardFromApiAsync(int version, bool flashNew)
    {
        try
        {
            var fresh = await OrderService.GetByStatusAsync(new DateTimeOffset(DateTime.Today), BoardStatuses);
            if (fresh is null) return false;

            // A stale load still returns true, so it does not fall back to the offline cache over
            // a newer board.
            if (version != loadVersion) return true;

            // Cache write is fire-and-forget and never delays the board.
            _ = OfflineOrders.CacheServerOrdersAsync(fresh, BoardStatuses);

            // Pedidos locais ainda não enviados entram antes dos do servidor
            var locals = await OfflineOrders.GetPendingLocalOrdersAsync();
            if (version != loadVersion) return true;

            ShowBoard(locals.Count > 0 ? locals.Concat(fresh).ToList() : fresh, flashNew, true);
            return true;
        }
        catch (Exception exception) when (exception is not OperationCanceledException)
        {
            return false;
        }
    }

    // Troca a lista do board; com flashNew, o que não estava na carga anterior do servidor ganha destaque e alerta de aba.
    private void ShowBoard(List<OrderResponse> list, bool flashNew, bool fromServer)
    {
        var seen = list.Select(o => o.Id).ToHashSet();

        // Only a server load compared with a previous server load flashes, so coming back online
        // from the offline list doesn't mark every order new.
        if (flashNew && _boardFromServer)
            foreach (var o in list.Where(o => !_seenIds.Contains(o.Id)))
            {
                _flash.Add(o.Id);
                if (!allSelected && o.Status != CurrentStatus) _tabAlerts.Add(o.Status);
            }

        _seenIds = seen;
        _boardFromServer = fromServer;
        orders = list;
        isLoading = false;
        StateHasChanged();
    }

    // Chips de origem: iFood e 99Food só com a integração ligada.
    private IEnumerable<OriginFilter> VisibleFilters => filters.Where(f => f.Kind switch
    {
        OriginKind.IFood => iFoodEnabled,
        OriginKind.Food99 => food99Enabled,
        _ => true
    });

    // Coluna selecionada; quando ela some do board, vale Em preparação.
    private OrderStatus CurrentStatus => selectedStatus is { } s && VisibleColumns.Any(c => c.Status == s)
        ? s
        : OrderStatus.InPreparation;

    // Tela de uma coluna só com "Todos" selecionado: o board vira uma lista.
    private bool ListMode => singleColumn && allSelected;

    // Aba/coluna destacada: só fora de Todos.
    private bool IsCurrent(OrderStatus status) => !allSelected && status == CurrentStatus;

    // Rótulo da coluna de um status.
    private static string StageLabel(OrderStatus status) => columns.First(c => c.Status == status).Label;

    // Lista da coluna única: mais recente primeiro.
    private List<OrderResponse> ListOrders =>
        orders
            .Where(o => (showClosed || !IsClosed(o.Status)) && MatchesFilter(o))
            .OrderByDescending(o => o.CreatedAt)
            .ToList();

    // Selecionar uma aba apaga o alerta dela.
    private void SelectStatus(OrderStatus status)
    {
        allSelected = false;
        selectedStatus = status;
        _tabAlerts.Remove(status);
    }

    private void SelectAll()
    {
        allSelected = true;
        _tabAlerts.Clear();
    }

    // Encerrados: cancelado e finalizado.
    private static bool IsClosed(OrderStatus status) =>
        status is OrderStatus.Cancelled or OrderStatus.Finished;

    // Colunas do board: as encerradas só aparecem com os encerrados ligados.
    private IEnumerable<Column> VisibleColumns => columns.Where(c => showClosed || !IsClosed(c.Status));

    // Pedidos criados hoje (hora local), para o resumo do cabeçalho.
    private IEnumerable<OrderResponse> TodayOrders
    {
        get
        {
            var today = DateTime.Today;
            return orders.Where(o => o.CreatedAt.LocalDateTime >= today);
        }
    }

    private int TodayCount => TodayOrders.Count(o => o.Status != OrderStatus.Cancelled);

    private decimal TodayRevenue => TodayOrders.Where(o => o.Status != OrderStatus.Cancelled).Sum(o => o.TotalAmount);

    private int ClosedCount => orders.Count(o => IsClosed(o.Status) && MatchesFilter(o));

    // Contador dos botões de origem: encerrados fora, batendo com o que o kanban mostra sem o toggle
    private int CountFor(OriginKind? kind) =>
        orders.Count(o => !IsClosed(o.Status) && (kind is null || OrderDisplay.KindOf(o) == kind));

    private bool MatchesFilter(OrderResponse o) =>
        originFilter is null || OrderDisplay.KindOf(o) == originFilter;

    // Itens do card: quantidade e nome.
    private static List<ItemLine> ItemLines(OrderResponse o) =>
        (o.OrderProducts ?? [])
            .Select(op => new ItemLine(
                $"{OrderDisplay.Qty(op.Quantity)}×",
                op.Product.Name ?? ""))
            .ToList();

    private List<OrderResponse> OrdersFor(OrderStatus status) =>
        orders.Where(o => o.Status == status && MatchesFilter(o)).OrderByDescending(o => o.CreatedAt).ToList();
}
