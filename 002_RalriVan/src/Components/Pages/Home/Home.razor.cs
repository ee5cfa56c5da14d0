/*
 * Renders the "/inicio" home dashboard for the current day: a sales summary, shortcut cards for
 * active orders, the cash register and low stock, a sales-by-hour chart and a top-products list.
 * LoadAsync fetches all of this in parallel and stores it in fields that BuildRenderTree reads.
 * Order, payment, hub-connection and connectivity events all go through ScheduleReload, which
 * debounces them into a single reload. The loading and reloadPending flags make sure a reload
 * requested during a load is run once that load finishes. Dispose removes every subscription made
 * in OnInitializedAsync.
 */
using System.Globalization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using RalriVan.Services.Auth.Interfaces;
using RalriVan.Services.CashRegister.Interfaces;
using RalriVan.Services.Config.Interfaces;
using RalriVan.Services.Notification.Interfaces;
using RalriVan.Services.Offline;
using RalriVan.Services.Order.Interfaces;
using RalriVan.Services.Report.Interfaces;
using RalriVan.Services.Stock.Interfaces;
using RalriVan.Components.Pages.Reports;
using RalriVan.Components.Shared;
using RalriVan.Shared.Enums;
using RalriVan.Shared.Models.CashRegister;
using RalriVan.Shared.Models.Order;
using RalriVan.Shared.Models.Report;
using RalriVan.Utilities;

namespace RalriVan.Components.Pages.Home;

[Route("/inicio")]
public class Home : ComponentBase, IDisposable
{
    [Inject] private NavigationManager Navigation { get; set; } = default!;
    [Inject] private IAuthService AuthService { get; set; } = default!;
    [Inject] private IConnectivityService Connectivity { get; set; } = default!;
    [Inject] private ICompanyService CompanyService { get; set; } = default!;
    [Inject] private IStockService StockService { get; set; } = default!;
    [Inject] private ICashRegisterService CashRegisterService { get; set; } = default!;
    [Inject] private IOrderService OrderService { get; set; } = default!;
    [Inject] private INotificationHubService NotificationHub { get; set; } = default!;
    [Inject] private IReportService ReportService { get; set; } = default!;

    /// <summary>
    /// Attribute name with no value, added to the page's own elements and inside the raw markup
    /// strings so that scoped styles match them; PanelSkeleton and ReportColumns are rendered
    /// without it.
    /// </summary>
    private const string Scope = "b-uhgndoyf88";

    /// <summary>
    /// Currency and date text use this fixed culture, whatever culture the machine runs with.
    /// </summary>
    private static readonly CultureInfo PtBr = new("pt-BR");

    /// <summary>
    /// Serves both as the filter for the orders query in LoadAsync and as the display order of
    /// ActiveBreakdown, so editing it changes both.
    /// </summary>
    private static readonly OrderStatus[] ActiveStatuses =
    [
        OrderStatus.Pending,
        OrderStatus.InPreparation,
        OrderStatus.ReadyForDelivery,
        OrderStatus.OutForDelivery,
    ];

    // notificações de pedido vêm em rajada (kds + garçom movem o mesmo pedido), refazer
    // quatro consultas a cada uma faria o relatório piscar
    private static readonly TimeSpan ReloadDelay = TimeSpan.FromSeconds(2);

    /// <summary>
    /// Starts true so the first render shows the skeleton before any data arrives.
    /// </summary>
    private bool loading = true;
    private bool closedToday;
    /// <summary>
    /// Stays null until a load returns a summary; BuildRenderTree uses null to choose between the
    /// skeleton and the error message.
    /// </summary>
    private SalesSummaryResponse? summary;
    private List<OrderResponse> activeOrders = [];
    private CashRegisterResponse? cashRegister;
    /// <summary>
    /// Null hides the low-stock card entirely; zero still shows the card, without the warning
    /// class.
    /// </summary>
    private int? lowStock;

    /// <summary>
    /// Belongs to the latest debounce delay only; each ScheduleReload call replaces it.
    /// </summary>
    private CancellationTokenSource? reloadCts;
    /// <summary>
    /// Set when a debounce delay expires while a load is still running, so LoadAsync runs one more
    /// reload when it finishes.
    /// </summary>
    private bool reloadPending;

    /// <summary>
    /// Counts active orders per status in ActiveStatuses order and leaves out zero counts; for
    /// example 3 Pending, 0 InPreparation and 1 ReadyForDelivery gives "&lt;Pending text&gt;: 3 ·
    /// &lt;ReadyForDelivery text&gt;: 1", and no active orders gives an empty string.
    /// </summary>
    private string ActiveBreakdown => string.Join(" · ",
        ActiveStatuses
            .Select(status => (status, count: activeOrders.Count(o => o.Status == status)))
            .Where(s => s.count > 0)
            .Select(s => $"{OrderDisplay.GetStatusText(s.status)}: {s.count}"));

    /// <summary>
    /// Sequence numbers are fixed literals tied to each call site so the renderer can match frames
    /// between renders; the product loop reuses 140–155 for every item.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageTitle>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(title => title.AddMarkupContent(2, "Início")));
        builder.CloseComponent();
        builder.AddMarkupContent(3, "\n\n");

        builder.OpenElement(4, "div");
        builder.AddAttribute(5, "class", "pn-page");
        builder.AddAttribute(6, Scope);

        builder.OpenElement(7, "header");
        builder.AddAttribute(8, "class", "pn-head hm-head");
        builder.AddAttribute(9, Scope);
        builder.OpenElement(10, "div");
        builder.AddAttribute(11, Scope);
        builder.AddMarkupContent(12, $"<h1 {Scope}>Hoje</h1>\n");
        builder.OpenElement(13, "span");
        builder.AddAttribute(14, "class", "pn-sub");
        builder.AddAttribute(15, Scope);
        // Today's date, such as a weekday followed by "d de month", formatted in pt-BR.
        builder.AddContent(16, DateTime.Today.ToString("dddd, d 'de' MMMM", PtBr));
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();

        // The skeleton shows only before the first summary arrives; later reloads keep showing the
        // old data while loading, so the panel doesn't flash.
        if (summary is null && loading)
        {
            builder.OpenComponent<PanelSkeleton>(17);
            builder.CloseComponent();
        }
        else if (summary is null)
        {
            builder.OpenElement(18, "div");
            builder.AddAttribute(19, "class", "pn-empty");
            builder.AddAttribute(20, Scope);
            builder.OpenElement(21, "p");
            builder.AddAttribute(22, Scope);
            builder.AddContent(23, Connectivity.IsOnline ? "Não foi possível carregar o resumo." : "Sem conexão com o servidor.");
            builder.CloseElement();
            builder.CloseElement();
        }
        else
        {
            // Closed-store banner, which sends the user to the order manager.
            if (closedToday)
            {
                builder.OpenElement(24, "button");
                builder.AddAttribute(25, "type", "button");
                builder.AddAttribute(26, "class", "hm-alert");
                builder.AddAttribute(27, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Navigation.NavigateTo("/order-manager")));
                builder.AddAttribute(28, Scope);
                builder.AddContent(29, "Loja fechada");
                builder.CloseElement();
            }

            // resumo do dia
            builder.OpenElement(30, "div");
            builder.AddAttribute(31, "class", "pn-stats");
            builder.AddAttribute(32, Scope);

            builder.OpenElement(33, "section");
            builder.AddAttribute(34, "class", "pn-card pn-stat hm-hero");
            builder.AddAttribute(35, Scope);
            builder.AddMarkupContent(36, $"<span class=\"pn-stat-label\" {Scope}>Faturamento</span>\n");
            builder.OpenElement(37, "span");
            builder.AddAttribute(38, "class", "pn-stat-value");
            builder.AddAttribute(39, Scope);
            builder.AddContent(40, "R$ ");
            builder.AddContent(41, summary.Total.ToString("N2", PtBr));
            builder.CloseElement();
            // Item1 is the text of the change and Item2 is added to the class; when the helper
            // yields null, no comparison with yesterday is shown.
            if (SalesDisplay.Change(summary.Total, summary.PreviousTotal) is { } change)
            {
                builder.OpenElement(42, "span");
                builder.AddAttribute(43, "class", "hm-change " + change.Item2);
                builder.AddAttribute(44, Scope);
                builder.AddContent(45, change.Item1);
                builder.AddContent(46, " vs ontem");
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.AddMarkupContent(47, "\n");

            builder.OpenElement(48, "section");
            builder.AddAttribute(49, "class", "pn-card pn-stat");
            builder.AddAttribute(50, Scope);
            builder.AddMarkupContent(51, $"<span class=\"pn-stat-label\" {Scope}>Pedidos</span>\n");
            builder.OpenElement(52, "span");
            builder.AddAttribute(53, "class", "pn-stat-value");
            builder.AddAttribute(54, Scope);
            builder.AddContent(55, summary.OrdersCount);
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(56, "\n");

            builder.OpenElement(57, "section");
            builder.AddAttribute(58, "class", "pn-card pn-stat");
            builder.AddAttribute(59, Scope);
            builder.AddMarkupContent(60, $"<span class=\"pn-stat-label\" {Scope}>Ticket médio</span>\n");
            builder.OpenElement(61, "span");
            builder.AddAttribute(62, "class", "pn-stat-value");
            builder.AddAttribute(63, Scope);
            builder.AddContent(64, "R$ ");
            builder.AddContent(65, summary.AverageTicket.ToString("N2", PtBr));
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(66, "\n");

            builder.OpenElement(67, "section");
            builder.AddAttribute(68, "class", "pn-card pn-stat");
            builder.AddAttribute(69, Scope);
            builder.AddMarkupContent(70, $"<span class=\"pn-stat-label\" {Scope}>Cancelados</span>\n");
            builder.OpenElement(71, "span");
            // Only a count above zero gets the warning class.
            builder.AddAttribute(72, "class", "pn-stat-value " + (summary.CancelledCount > 0 ? "pn-bad" : null));
            builder.AddAttribute(73, Scope);
            builder.AddContent(74, summary.CancelledCount);
            builder.CloseElement();
            builder.CloseElement();

            builder.CloseElement();

            // atalhos da operação
            builder.OpenElement(75, "div");
            builder.AddAttribute(76, "class", "pn-stats");
            builder.AddAttribute(77, Scope);

            builder.OpenElement(78, "button");
            builder.AddAttribute(79, "type", "button");
            builder.AddAttribute(80, "class", "pn-card pn-stat hm-link");
            builder.AddAttribute(81, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Navigation.NavigateTo("/order-manager")));
            builder.AddAttribute(82, Scope);
            builder.AddMarkupContent(83, $"<span class=\"pn-stat-label\" {Scope}>Em andamento</span>\n");
            builder.OpenElement(84, "span");
            builder.AddAttribute(85, "class", "pn-stat-value");
            builder.AddAttribute(86, Scope);
            builder.AddContent(87, SalesDisplay.Orders(activeOrders.Count));
            builder.CloseElement();
            builder.AddMarkupContent(88, "\n");
            builder.OpenElement(89, "span");
            builder.AddAttribute(90, "class", "pn-sub");
            builder.AddAttribute(91, Scope);
            builder.AddContent(92, ActiveBreakdown);
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(93, "\n");

            builder.OpenElement(94, "button");
            builder.AddAttribute(95, "type", "button");
            builder.AddAttribute(96, "class", "pn-card pn-stat hm-link");
            builder.AddAttribute(97, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Navigation.NavigateTo("/cashregister")));
            builder.AddAttribute(98, Scope);
            builder.AddMarkupContent(99, $"<span class=\"pn-stat-label\" {Scope}>Caixa</span>");
            // Non-null only when the register came back with Open status (see LoadAsync).
            if (cashRegister is { } register)
            {
                builder.AddMarkupContent(100, $"<span class=\"pn-stat-value pn-ok\" {Scope}>Aberto</span>\n");
                builder.OpenElement(101, "span");
                builder.AddAttribute(102, "class", "pn-sub");
                builder.AddAttribute(103, Scope);
                builder.AddContent(104, "Desde ");
                // OpenedAt is converted to local time and shown as a 24-hour time.
                builder.AddContent(105, register.OpenedAt.ToLocalTime().ToString("HH:mm"));
                // When there is no opener name, the separator is left out as well.
                builder.AddContent(106, string.IsNullOrEmpty(register.OpenedByName) ? "" : " · " + register.OpenedByName);
                builder.CloseElement();
            }
            else
            {
                builder.AddMarkupContent(107, $"<span class=\"pn-stat-value\" {Scope}>Fechado</span>");
            }
            builder.CloseElement();

            // The card appears only when LoadAsync set a count, meaning stock settings exist and
            // are not Disabled.
            if (lowStock is int low)
            {
                builder.OpenElement(108, "button");
                builder.AddAttribute(109, "type", "button");
                builder.AddAttribute(110, "class", "pn-card pn-stat hm-link");
                builder.AddAttribute(111, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Navigation.NavigateTo("/stock")));
                builder.AddAttribute(112, Scope);
                builder.AddMarkupContent(113, $"<span class=\"pn-stat-label\" {Scope}>Estoque baixo</span>\n");
                builder.OpenElement(114, "span");
                builder.AddAttribute(115, "class", "pn-stat-value " + (low > 0 ? "pn-warn" : null));
                builder.AddAttribute(116, Scope);
                // Singular for exactly one item, e.g. 1 → "1 insumo" and 4 → "4 insumos".
                builder.AddContent(117, low == 1 ? "1 insumo" : $"{low} insumos");
                builder.CloseElement();
                builder.CloseElement();
            }

            builder.CloseElement();

            // painéis
            builder.OpenElement(118, "div");
            builder.AddAttribute(119, "class", "hm-grid");
            builder.AddAttribute(120, Scope);

            builder.OpenElement(121, "section");
            builder.AddAttribute(122, "class", "pn-card hm-panel");
            builder.AddAttribute(123, Scope);
            builder.OpenElement(124, "h2");
            builder.AddAttribute(125, Scope);
            builder.AddContent(126, "Vendas por hora");
            // The peak suffix is added only when PeakHour returns an hour.
            builder.AddContent(127, SalesDisplay.PeakHour(summary.ByHour) is int peak ? $" · pico às {peak}h" : "");
            builder.CloseElement();
            // With zero orders the chart is replaced by a text line rather than drawn empty.
            if (summary.OrdersCount == 0)
            {
                builder.AddMarkupContent(128, $"<p class=\"pn-sub\" {Scope}>Nenhuma venda hoje.</p>");
            }
            else
            {
                builder.OpenComponent<ReportColumns>(129);
                builder.AddComponentParameter(130, "Points", SalesDisplay.HourPoints(summary.ByHour));
                builder.CloseComponent();
            }
            builder.CloseElement();
            builder.AddMarkupContent(131, "\n");

            builder.OpenElement(132, "section");
            builder.AddAttribute(133, "class", "pn-card hm-panel");
            builder.AddAttribute(134, Scope);
            builder.AddMarkupContent(135, $"<h2 {Scope}>Mais vendidos</h2>");
            if (summary.TopProducts.Count == 0)
            {
                builder.AddMarkupContent(136, $"<p class=\"pn-sub\" {Scope}>Nenhuma venda hoje.</p>");
            }
            else
            {
                builder.OpenElement(137, "ol");
                builder.AddAttribute(138, "class", "hm-top");
                builder.AddAttribute(139, Scope);
                // Shows at most the first five entries, in the order the summary lists them.
                foreach (var product in summary.TopProducts.Take(5))
                {
                    builder.OpenElement(140, "li");
                    builder.AddAttribute(141, Scope);
                    builder.OpenElement(142, "span");
                    builder.AddAttribute(143, "class", "hm-top-name");
                    builder.AddAttribute(144, Scope);
                    builder.AddContent(145, product.Product);
                    builder.CloseElement();
                    builder.AddMarkupContent(146, "\n");
                    builder.OpenElement(147, "span");
                    builder.AddAttribute(148, "class", "pn-sub");
                    builder.AddAttribute(149, Scope);
                    builder.AddContent(150, OrderDisplay.Qty(product.Quantity));
                    builder.CloseElement();
                    builder.AddMarkupContent(151, "\n");
                    builder.OpenElement(152, "strong");
                    builder.AddAttribute(153, Scope);
                    builder.AddContent(154, "R$ ");
                    builder.AddContent(155, product.Revenue.ToString("N2", PtBr));
                    builder.CloseElement();
                    builder.CloseElement();
                }
                builder.CloseElement();
            }
            builder.CloseElement();

            builder.CloseElement();
        }

        builder.CloseElement();
    }

    protected override async Task OnInitializedAsync()
    {
        // When the role check fails, nothing is subscribed or loaded, so Dispose's removals have
        // nothing to undo.
        if (!await RoleAccess.EnsureAsync(AuthService, Navigation))
            return;

        // o painel é um relatório, a aba Pedidos não é a única forma de refletir a mudança
        NotificationHub.OnNewOrder += OnOrderEvent<NewOrderNotification>;
        // These handlers resolve to the same OnOrderEvent method through type inference; Dispose
        // must remove the same delegates for the removals to take effect.
        NotificationHub.OnOrderChanged += OnOrderEvent;
        NotificationHub.OnOrderStatusChanged += OnOrderEvent;
        NotificationHub.OnPaymentStatusChanged += OnOrderEvent;
        NotificationHub.OnConnected += ScheduleReload;
        NotificationHub.OnResumed += ScheduleReload;
        Connectivity.Changed += OnConnectivityChanged;
        // The hub start is not awaited, so the first load runs alongside it; if the hub then
        // raises OnConnected, that schedules another reload.
        NotificationHub.StartAsync();

        await LoadAsync();
    }

    /// <summary>
    /// A single generic handler takes any notification payload, ignores it and just asks for a
    /// reload.
    /// </summary>
    private void OnOrderEvent<T>(T _) => ScheduleReload();

    /// <summary>
    /// Only going back online triggers a reload; going offline leaves the last data on screen.
    /// </summary>
    private void OnConnectivityChanged(bool online)
    {
        if (online)
            ScheduleReload();
    }

    /// <summary>
    /// Debounces reload requests: each call cancels the previous delay, so events at 0 s, 0.5 s and
    /// 1.2 s produce one load at about 3.2 s.
    /// </summary>
    private void ScheduleReload()
    {
        // Runs on the component's dispatcher, so field updates and StateHasChanged happen there
        // and not on the thread that raised the hub or connectivity event.
        InvokeAsync(async () =>
        {
            reloadCts?.Cancel();
            reloadCts = new CancellationTokenSource();

            try
            {
                // A newer call cancels this token, and this run then ends in the catch without
                // loading.
                await Task.Delay(ReloadDelay, reloadCts.Token);
            }
            catch (TaskCanceledException)
            {
                return;
            }

            // Rather than starting a second overlapping load, a load already in flight is left to
            // finish and pick up the request through reloadPending.
            if (loading)
            {
                reloadPending = true;
                return;
            }

            await LoadAsync();
            // Needed because this reload is not triggered by a UI event or lifecycle method, so
            // the renderer would not re-render on its own.
            StateHasChanged();
        });
    }

    private async Task LoadAsync()
    {
        // Cleared here because the load now starting covers any request marked pending before it.
        loading = true;
        reloadPending = false;

        try
        {
            // Local midnight with the local offset; dayEnd is one tick before the next midnight,
            // so the range covers the whole of today, 00:00:00 to 23:59:59.9999999.
            var dayStart = new DateTimeOffset(DateTime.Today);
            var dayEnd = dayStart.AddDays(1).AddTicks(-1);

            // All five requests are started before any is awaited, so they run concurrently and
            // the wait is as long as the slowest one.
            var summaryTask = ReportService.GetSalesSummaryAsync(dayStart, dayEnd);
            var ordersTask = OrderService.GetByStatusAsync(statuses: ActiveStatuses);
            var cashTask = CashRegisterService.GetCurrentAsync();
            var stockTask = StockService.GetSettingsAsync();
            var companyTask = CompanyService.GetCompanyAsync();

            await Task.WhenAll(summaryTask, ordersTask, cashTask, stockTask, companyTask);

            // After WhenAll has completed, Result returns without blocking; if any request fails,
            // WhenAll throws and every field keeps its previous value.
            summary = summaryTask.Result;
            // A null list is stored as empty so the count and the breakdown still work.
            activeOrders = ordersTask.Result ?? [];
            // A register that exists but is not Open counts as closed.
            cashRegister = cashTask.Result.Current is { Status: CashRegisterStatus.Open } current ? current : null;
            // Null when settings are missing or stock tracking is Disabled, which hides the card.
            lowStock = stockTask.Result is { Mode: not StockMode.Disabled } stock ? stock.LowCount : null;
            closedToday = companyTask.Result?.Closed ?? false;
        }
        finally
        {
            // Cleared even on failure, so later debounced reloads are not held off forever.
            loading = false;
        }

        // Only reached when the load succeeded; it runs the reload that was deferred because this
        // load was in progress.
        if (reloadPending)
            ScheduleReload();
    }

    /// <summary>
    /// Removes the same handlers that OnInitializedAsync added, so hub and connectivity events no
    /// longer reach this page.
    /// </summary>
    public void Dispose()
    {
        NotificationHub.OnNewOrder -= OnOrderEvent<NewOrderNotification>;
        NotificationHub.OnOrderChanged -= OnOrderEvent;
        NotificationHub.OnOrderStatusChanged -= OnOrderEvent;
        NotificationHub.OnPaymentStatusChanged -= OnOrderEvent;
        NotificationHub.OnConnected -= ScheduleReload;
        NotificationHub.OnResumed -= ScheduleReload;
        Connectivity.Changed -= OnConnectivityChanged;

        // Cancels any pending delay so no load runs after disposal.
        reloadCts?.Cancel();
        reloadCts?.Dispose();
    }
}
