/*
 * Prints incoming orders on this device's configured printers without anyone pressing a button. It
 * remembers what has already been printed by keeping string keys per order or item and per
 * printer. EnsureStartedAsync opens a session, seeds the orders that are already live and
 * subscribes to hub events. Every event runs one PrintAsync cycle under _gate: it fetches live
 * orders, seeds printer configs it has not seen yet, then prints new-order, status, address-change
 * and kitchen tickets, and finally cancellations. A failure schedules another cycle after
 * RetryDelay. PrintOfflineAsync prints a single order on demand and marks the same keys, so the
 * cycle does not print it again.
 */
using System.Text.Json;

using RalriVan.Models;
using RalriVan.Services.Notification;
using RalriVan.Services.Notification.Interfaces;
using RalriVan.Services.Order.Interfaces;
using RalriVan.Shared.Enums;
using RalriVan.Shared.Models.Order;
using RalriVan.Shared.Models.OrderProduct;
using RalriVan.Shared.Rules;
using RalriVan.Utilities;

using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.Maui.Storage;

namespace RalriVan.Services.Printing;

/// <summary>
/// Keys are built from a prefix, the order or item id and the printer id, so each printer tracks
/// its own progress on the same order.
/// </summary>
public class AutoPrintService : IAutoPrintService
{
    // Depois disso a lembrança de que o pedido foi impresso é descartada.
    private static readonly TimeSpan PrintedOrdersRetention = TimeSpan.FromDays(2);

    // Rede caída / impressora offline: as tentativas precisam continuar até imprimir.
    private static readonly TimeSpan RetryDelay = TimeSpan.FromSeconds(20);

    // Pedidos que entraram enquanto o app estava fechado (até uma hora atrás).
    private static readonly TimeSpan PendingCatchUp = TimeSpan.FromHours(1);

    /// <summary>
    /// When a key reaches this count, IsPrinted treats it as printed, and RegisterFailure shows its
    /// toast when the counter equals exactly this value.
    /// </summary>
    private const int MaxFailures = 3;
    /// <summary>
    /// Preferences entry holding a JSON dictionary from OrderKey to the UTC time it was marked.
    /// </summary>
    private const string PrintedOrdersKey = "autoprint_printed_orders";

    /// <summary>
    /// Statuses the main cycle fetches; cancelled orders come from a separate query in
    /// GetRecentCancelledAsync.
    /// </summary>
    private static readonly OrderStatus[] LiveStatuses =
    [
        OrderStatus.Pending,
        OrderStatus.InPreparation,
        OrderStatus.ReadyForDelivery,
        OrderStatus.OutForDelivery,
        OrderStatus.Delivered,
        OrderStatus.Finished
    ];

    private readonly IPlatformAlerts _platform;
    private readonly INotificationHubService _hub;
    private readonly IServiceScopeFactory _scopeFactory;
    private readonly IPrintService _print;
    private readonly IPrinterStore _store;
    private readonly IToastService _toast;
    private readonly ILogger<AutoPrintService> _logger;

    /// <summary>
    /// _sync guards the collections below; _gate separately serializes whole print cycles, session
    /// start and offline printing.
    /// </summary>
    private readonly object _sync = new();
    /// <summary>
    /// Holds new:, st:, addr: and cancel: keys.
    /// </summary>
    private readonly HashSet<string> _printedFull = new();
    /// <summary>
    /// Holds KitchenKey values, one per order item and printer.
    /// </summary>
    private readonly HashSet<string> _printedKitchen = new();
    /// <summary>
    /// OrderKey of orders that got a ticket, or were seeded as likely printed, on a printer;
    /// cancellation tickets require it, and marking it persists to Preferences.
    /// </summary>
    private readonly HashSet<string> _printedOrders = new();
    /// <summary>
    /// Filled from Preferences in the constructor and never cleared by BeginSessionAsync, so it
    /// spans sessions and app restarts.
    /// </summary>
    private readonly Dictionary<string, DateTimeOffset> _persistedOrders;
    /// <summary>
    /// Last seen address string per AddrKey, the baseline that address-change printing compares
    /// against.
    /// </summary>
    private readonly Dictionary<string, string> _lastAddress = new();
    /// <summary>
    /// Consecutive failures per key; MarkPrinted removes a key's entry on success, and
    /// BeginSessionAsync clears them all.
    /// </summary>
    private readonly Dictionary<string, int> _failures = new();
    private readonly SemaphoreSlim _gate = new(1, 1);
    /// <summary>
    /// Cutoff for the first seed scan and for telling earlier-run records apart from this
    /// session's.
    /// </summary>
    private DateTimeOffset _startedAt;
    private bool _seeded;
    /// <summary>
    /// ConfigKey strings already seeded this session.
    /// </summary>
    private readonly HashSet<string> _seededConfigs = new();

    /// <summary>
    /// Stop never resets this flag, so the hub handlers are subscribed only once per instance.
    /// </summary>
    private bool _started;
    /// <summary>
    /// Volatile because PrintAsync and EnsureStartedAsync read it before taking _gate.
    /// </summary>
    private volatile bool _signedIn;
    /// <summary>
    /// 0 or 1, switched with Interlocked so at most one delayed retry is pending.
    /// </summary>
    private int _retryScheduled;

    public AutoPrintService(
        INotificationHubService hub,
        IServiceScopeFactory scopeFactory,
        IPrintService print,
        IPrinterStore store,
        IToastService toast,
        IPlatformAlerts platform,
        ILogger<AutoPrintService> logger)
    {
        _platform = platform;
        _hub = hub;
        _scopeFactory = scopeFactory;
        _print = print;
        _store = store;
        _toast = toast;
        _logger = logger;
        // Loaded here so memory from an earlier run is available before the first session seeds.
        _persistedOrders = LoadPersistedOrders();
    }

    /// <summary>
    /// A new scope is created per call so IOrderService is resolved fresh from the scope factory; a
    /// null result is passed on and callers skip the cycle.
    /// </summary>
    private async Task<List<OrderResponse>?> GetLiveOrdersAsync()
    {
        using var scope = _scopeFactory.CreateScope();
        var orderService = scope.ServiceProvider.GetRequiredService<IOrderService>();
        return await orderService.GetByStatusAsync(LiveOrders.FinishedSince, LiveStatuses);
    }

    /// <summary>
    /// Cancelled orders from the last 24 hours, looked up only when some printer prints
    /// cancellations.
    /// </summary>
    private async Task<List<OrderResponse>?> GetRecentCancelledAsync()
    {
        using var scope = _scopeFactory.CreateScope();
        var orderService = scope.ServiceProvider.GetRequiredService<IOrderService>();

        return await orderService.GetByStatusAsync(
            DateTimeOffset.UtcNow.AddDays(-1),
            OrderStatus.Cancelled);
    }

    public async Task EnsureStartedAsync()
    {
        // Fast path without the gate; both flags are checked again inside it.
        if (_signedIn && _started)
            return;

        await _gate.WaitAsync();
        try
        {
            if (!_signedIn)
            {
                // Runs under _gate, so it never interleaves with a cycle; after a Stop the
                // handlers are still attached, but they return early until _signedIn is set here.
                await BeginSessionAsync();
                _signedIn = true;
            }

            if (!_started)
            {
                _hub.OnOrderStatusChanged += OnAny;
                _hub.OnNewOrder += OnAny;
                _hub.OnOrderChanged += OnAny;
                _hub.OnKitchenItemsAdded += OnKitchen;
                _hub.OnConnected += OnConnected;
                _store.Changed += RefreshKeepAlive;

                // _started is set only after the hub start completes.
                await _hub.StartAsync();
                _started = true;
            }
        }
        finally
        {
            _gate.Release();
        }

        // Called after releasing the gate; also wired to store changes so adding or removing
        // printers switches background keep-alive.
        RefreshKeepAlive();
    }

    // A cada login a sessão recomeça do zero: memória limpa, semente nova.
    private async Task BeginSessionAsync()
    {
        lock (_sync)
        {
            _printedFull.Clear();
            _printedKitchen.Clear();
            _printedOrders.Clear();
            _lastAddress.Clear();
            _failures.Clear();
            _seededConfigs.Clear();
            _seeded = false;
            _startedAt = DateTimeOffset.UtcNow;
        }

        try
        {
            if (ActivePrinters().Count > 0)
            {
                var orders = await GetLiveOrdersAsync();
                if (orders is not null)
                    SeedNewPrinters(orders, ActivePrinters());
            }
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "[AutoPrint] Falha ao semear fila inicial");
        }
    }

    /// <summary>
    /// Only flips the flag: a running cycle finishes, later events return early, and in-memory
    /// marks stay until the next BeginSessionAsync.
    /// </summary>
    public void Stop()
    {
        _signedIn = false;
        RefreshKeepAlive();
    }

    private void RefreshKeepAlive()
    {
        try
        {
            if (_signedIn && ActivePrinters().Count > 0)
                _platform.StartKeepAlive();
            else
                _platform.StopKeepAlive();
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "[AutoPrint] Falha ao ligar/desligar a impressão em segundo plano");
        }
    }

    /// <summary>
    /// Fire-and-forget; PrintAsync catches its own exceptions inside the gate and retries later.
    /// </summary>
    private void OnAny(OrderStatusChangedNotification n) => _ = PrintAsync();
    private void OnAny(NewOrderNotification n) => _ = PrintAsync();
    private void OnAny(OrderChangedNotification n) => _ = PrintAsync();
    private void OnKitchen(KitchenItemsAddedNotification n) => _ = PrintAsync();
    private void OnConnected() => _ = PrintAsync();

    /// <summary>
    /// Returns null on success, otherwise an error text; with several printers the texts are
    /// joined.
    /// </summary>
    public async Task<string?> PrintOfflineAsync(OrderResponse order)
    {
        // Unlike ActivePrinters, auto-print options are not required here, only unattended
        // printing.
        var active = _store.GetAll().Where(p => p.CanPrintUnattended).ToList();

        if (active.Count == 0)
            return "Nenhuma impressora configurada neste aparelho.";

        var printers = active.Where(p => p.HasAnyAutoPrint).ToList();
        if (printers.Count == 0)
        {
            // Cadastrada mas sem nada marcado: o pedido offline sempre imprime, não depende
            // do gatilho automático.
            var (ok, error) = await _print.PrintOrderAsync(order, unattended: true);
            // This default print marks no keys, so a later cycle has nothing to skip for this
            // order.
            return ok ? null : error;
        }

        var errors = new List<string>();
        var attempted = false;

        // O recibo completo já traz os itens de cozinha, então marca aqui os itens que o
        // recibo já trouxe: o ciclo não manda um segundo ticket logo depois.
        await _gate.WaitAsync();
        try
        {
            // Computed once, so every printer's marks cover the same items.
            var pendingKitchen = PendingKitchen(order);

            foreach (var printer in printers)
            {
                var printedFull = false;

                // Mesmas chaves do ciclo automático.
                var keys = new List<string>();
                if (printer.PrintNewOrder) keys.Add(NewKey(order.Id, printer.Id));
                // Example: a printer with PrintNewOrder and status InPreparation in its list, and
                // the order InPreparation, gets both keys marked by one receipt.
                if (printer.AutoPrintStatuses.Contains(order.Status)) keys.Add(StatusKey(order.Id, order.Status, printer.Id));

                if (keys.Count > 0)
                {
                    var (ok, error) = await _print.PrintOrderToAsync(order, printer);
                    attempted = true;

                    if (ok)
                    {
                        MarkPrinted(_printedFull, keys);
                        // Kitchen items count as printed too, because the full receipt contains
                        // them.
                        MarkPrinted(_printedKitchen, pendingKitchen.Select(op => KitchenKey(op.Id, printer.Id)));
                        MarkPrinted(_printedOrders, [OrderKey(order.Id, printer.Id)]);
                        printedFull = true;
                    }
                    else
                    {
                        errors.Add($"{printer.Name}: {error}");
                    }
                }

                // Sem recibo completo, manda a cozinha separada.
                if (!printedFull && printer.PrintKitchenItems && pendingKitchen.Count > 0)
                {
                    var (ok, error) = await _print.PrintKitchenItemsToAsync(order, pendingKitchen, printer);
                    attempted = true;

                    if (ok)
                    {
                        MarkPrinted(_printedKitchen, pendingKitchen.Select(op => KitchenKey(op.Id, printer.Id)));
                        MarkPrinted(_printedOrders, [OrderKey(order.Id, printer.Id)]);
                    }
                    else
                    {
                        errors.Add($"{printer.Name}: {error}");
                    }
                }
            }
        }
        finally
        {
            _gate.Release();
        }

        // Example: printers that only print on address change or cancellation, or that print
        // kitchen items while none are pending, try nothing, so the order goes through the default
        // print path.
        if (!attempted)
        {
            var (ok, error) = await _print.PrintOrderAsync(order, unattended: true);
            return ok ? null : error;
        }

        // Failures here are not counted in _failures and schedule no retry.
        return errors.Count == 0 ? null : string.Join(" | ", errors);
    }

    // Impressoras recém-cadastradas (ou com opções novas) não imprimem os pedidos que já
    // estão vivos: eles são tratados como semente, e a impressora só passa a contar a
    // partir do instante em que ela aparece no sistema.
    private void SeedNewPrinters(IReadOnlyCollection<OrderResponse> orders, IEnumerable<PrinterConfig> printers)
    {
        // A primeira varredura corta no início da sessão. Depois dela, tudo que já está na
        // fila é semente.
        var before = _seeded ? DateTimeOffset.UtcNow : _startedAt;

        // HashSet.Add returns false for known configs, so each config is seeded once per session.
        foreach (var printer in printers.Where(p => _seededConfigs.Add(ConfigKey(p))))
        {
            foreach (var order in orders.Where(o => o.CreatedAt < before))
                Seed(order, printer);
        }

        // Set after the loop, so the first call of a session always uses _startedAt.
        _seeded = true;
    }

    // Mudar as opções de impressão automática de uma impressora faz ela ser semeada de novo.
    private static string ConfigKey(PrinterConfig p) =>
        $"{p.Id}|{p.PrintNewOrder}|{p.PrintKitchenItems}|{p.AutoPrintOnAddressChange}|{string.Join(",", p.AutoPrintStatuses.Order())}";

    /// <summary>
    /// Marks the order as handled on this printer without printing anything.
    /// </summary>
    private void Seed(OrderResponse o, PrinterConfig p)
    {
        lock (_sync)
        {
            // Pedido esperando aceite que chegou pouco antes do início da sessão não vira
            // semente: sai na impressora, a não ser que já tenha saído numa execução anterior.
            var recentPending = o.Status == OrderStatus.Pending &&
                (o.IFoodScheduledFor ?? o.CreatedAt) >= _startedAt - PendingCatchUp;

            if (recentPending && !_persistedOrders.ContainsKey(OrderKey(o.Id, p.Id)))
                return;

            // The new-order key is added even if PrintNewOrder is off, so turning it on later (a
            // new config) does not reprint.
            _printedFull.Add(NewKey(o.Id, p.Id));

            // Só conta como impresso se algum gatilho desta impressora o teria impresso.
            if (LikelyPrinted(o, p))
                _printedOrders.Add(OrderKey(o.Id, p.Id));

            if (p.AutoPrintStatuses.Contains(o.Status))
                _printedFull.Add(StatusKey(o.Id, o.Status, p.Id));

            // Only items still pending are marked; items confirmed later get new ids and print.
            foreach (var op in PendingKitchen(o))
                _printedKitchen.Add(KitchenKey(op.Id, p.Id));

            // Stores the current address as baseline, so only later changes print.
            _lastAddress[AddrKey(o.Id, p.Id)] = AddressOf(o);
        }
    }

    // Pedido já impresso numa execução anterior do app, mas que esta sessão ainda não marcou.
    private bool PrintedInEarlierRun(OrderResponse order, PrinterConfig printer, string newKey)
    {
        lock (_sync)
        {
            // An absent new-order key means this session has not seeded or printed the order on
            // this printer.
            return !_printedFull.Contains(newKey)
                && _persistedOrders.TryGetValue(OrderKey(order.Id, printer.Id), out var recorded)
                && recorded < _startedAt;
        }
    }

    private bool IsPrinted(HashSet<string> set, string key)
    {
        lock (_sync)
        {
            // Depois de MaxFailures a chave conta como impressa: uma impressora parada não
            // fica tentando o mesmo pedido para sempre.
            return set.Contains(key) || _failures.GetValueOrDefault(key) >= MaxFailures;
        }
    }

    /// <summary>
    /// The keys are materialized once because they are used twice: for marking and for persisting.
    /// </summary>
    private void MarkPrinted(HashSet<string> set, IEnumerable<string> keys)
    {
        lock (_sync)
        {
            var list = keys.ToList();

            foreach (var key in list)
            {
                set.Add(key);
                _failures.Remove(key);
            }

            // Reference comparison: only the order set is written to Preferences.
            if (set == _printedOrders)
                PersistOrders(list);
        }
    }

    // Leva para a próxima vez que o app abrir a lembrança das impressões. Chave é
    // OrderId+PrinterId.
    private void PersistOrders(IEnumerable<string> keys)
    {
        var now = DateTimeOffset.UtcNow;

        foreach (var key in keys)
            _persistedOrders[key] = now;

        // Each save refreshes the given keys to now and removes entries older than
        // PrintedOrdersRetention.
        foreach (var stale in _persistedOrders.Where(e => now - e.Value > PrintedOrdersRetention).Select(e => e.Key).ToList())
            _persistedOrders.Remove(stale);

        try
        {
            Preferences.Set(PrintedOrdersKey, JsonSerializer.Serialize(_persistedOrders));
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "[AutoPrint] Falha ao salvar pedidos impressos");
        }
    }

    private static Dictionary<string, DateTimeOffset> LoadPersistedOrders()
    {
        try
        {
            // A missing entry reads as "{}" and gives an empty dictionary, as does unreadable
            // JSON.
            return JsonSerializer.Deserialize<Dictionary<string, DateTimeOffset>>(Preferences.Get(PrintedOrdersKey, "{}")) ?? new();
        }
        catch
        {
            return new();
        }
    }

    // Um ciclo por vez. Duas varreduras de pedidos abertos em paralelo mandavam o recibo
    // duas vezes (os dois liam a fila antes de qualquer um marcar nada).
    private async Task PrintAsync()
    {
        // Checked before waiting on the gate, so events after Stop cost nothing.
        if (!_signedIn)
            return;

        var failed = false;
        await _gate.WaitAsync();
        try
        {
            var printers = ActivePrinters();
            if (printers.Count == 0)
                return;

            var orders = await GetLiveOrdersAsync();
            if (orders is null)
                return;

            // Seeding comes before printing, so a new config's existing orders are marked before
            // the loop sees them.
            SeedNewPrinters(orders, printers);

            foreach (var order in orders)
            {
                var pendingKitchen = PendingKitchen(order);

                foreach (var printer in printers)
                {
                    var printedFull = false;

                    var newKey = NewKey(order.Id, printer.Id);

                    // Já impresso numa execução anterior: vira semente em vez de sair de novo.
                    if (PrintedInEarlierRun(order, printer, newKey))
                        Seed(order, printer);

                    if (printer.PrintNewOrder && !IsPrinted(_printedFull, newKey))
                    {
                        var printed = await PrintFullAsync(order, printer, newKey, "pedido novo");
                        printedFull |= printed;
                        failed |= !printed;
                    }

                    var statusKey = StatusKey(order.Id, order.Status, printer.Id);

                    // The key contains the status, so each status prints once per printer, and a
                    // later status prints again.
                    if (printer.AutoPrintStatuses.Contains(order.Status) && !IsPrinted(_printedFull, statusKey))
                    {
                        var printed = await PrintFullAsync(order, printer, statusKey, order.Status.ToString());
                        printedFull |= printed;
                        failed |= !printed;
                    }

                    // The address only matters when the privacy rule allows customer data on the
                    // receipt.
                    if (printer.AutoPrintOnAddressChange && ReceiptPrivacyRules.PrintsCustomerData(order.IFoodDeliveredBy, order.DeliveryPartner, order.PartnerDeliveryStatus))
                    {
                        var addr = AddressOf(order);
                        string? previous;

                        lock (_sync)
                            _lastAddress.TryGetValue(AddrKey(order.Id, printer.Id), out previous);

                        // With no previous value, the first sighting only stores the baseline.
                        // Example: "Rua A, 10|...|Centro" changing to "Rua A, 12|...|Centro"
                        // prints under a key ending in the new address.
                        if (previous is not null && previous != addr)
                        {
                            // Muda a chave junto com o endereço, senão só o primeiro ajuste seria impresso.
                            var printed = await PrintFullAsync(order, printer, $"addr:{order.Id}:{printer.Id}:{addr}", "endereco atualizado");
                            printedFull |= printed;
                            failed |= !printed;

                            // After MaxFailures the new key counts as printed, so the baseline
                            // moves and that address stops retrying.
                            if (printed || IsPrinted(_printedFull, $"addr:{order.Id}:{printer.Id}:{addr}"))
                                lock (_sync) _lastAddress[AddrKey(order.Id, printer.Id)] = addr;
                        }
                        else
                        {
                            lock (_sync) _lastAddress[AddrKey(order.Id, printer.Id)] = addr;
                        }
                    }

                    // O completo já traz os itens de cozinha daquele status: esses itens
                    // não saem duas vezes.
                    if (printedFull)
                        MarkPrinted(_printedKitchen, pendingKitchen.Select(op => KitchenKey(op.Id, printer.Id)));

                    if (printer.PrintKitchenItems && pendingKitchen.Count > 0)
                    {
                        // Prints only the items not yet marked, so newly confirmed items produce a
                        // ticket with just those items.
                        var toPrint = pendingKitchen.Where(op => !IsPrinted(_printedKitchen, KitchenKey(op.Id, printer.Id))).ToList();

                        if (toPrint.Count > 0)
                        {
                            var (ok, error) = await _print.PrintKitchenItemsToAsync(order, toPrint, printer);

                            var newKitchenKeys = toPrint.Select(op => KitchenKey(op.Id, printer.Id)).ToList();

                            if (ok)
                            {
                                MarkPrinted(_printedKitchen, newKitchenKeys);
                                MarkPrinted(_printedOrders, [OrderKey(order.Id, printer.Id)]);
                                _logger.LogInformation("[AutoPrint] Cozinha: {Count} item(ns) do pedido {OrderId} em {Printer}", toPrint.Count, order.Id, printer.Name);
                            }
                            else
                            {
                                failed = true;
                                // All keys of this ticket fail together and count toward
                                // MaxFailures together.
                                RegisterFailure(newKitchenKeys, order, printer, error);
                            }
                        }
                    }
                }
            }

            // The non-short-circuit | keeps the cancellation pass running even after earlier
            // failures.
            failed = failed | !await PrintCancelledAsync(printers.Where(p => p.PrintCancelled).ToList());

        }
        catch (Exception ex)
        {
            failed = true;
            _logger.LogWarning(ex, "[AutoPrint] Falha ao imprimir");
        }
        finally
        {
            _gate.Release();
        }

        // Scheduled after releasing the gate, so the delayed cycle can take it.
        if (failed)
            ScheduleRetry();
    }

    /// <summary>
    /// Returns true when there is nothing to check or the fetch returned null; only a failed
    /// cancellation ticket gives false.
    /// </summary>
    private async Task<bool> PrintCancelledAsync(IReadOnlyList<PrinterConfig> printers)
    {
        if (printers.Count == 0)
            return true;

        var cancelled = await GetRecentCancelledAsync();
        if (cancelled is null)
            return true;

        var allOk = true;

        foreach (var order in cancelled)
        {
            foreach (var printer in printers)
            {
                var key = CancelKey(order.Id, printer.Id);

                bool alreadyPrinted;

                lock (_sync)
                    alreadyPrinted = _printedOrders.Contains(OrderKey(order.Id, printer.Id));

                // A cancellation prints only on printers where the order had a ticket, once per
                // printer.
                if (alreadyPrinted && !IsPrinted(_printedFull, key))
                {
                    var (ok, error) = await _print.PrintCancelledToAsync(order, printer);

                    if (ok)
                    {
                        MarkPrinted(_printedFull, [key]);
                        _logger.LogInformation("[AutoPrint] Cancelamento do pedido {OrderId} em {Printer}", order.Id, printer.Name);
                    }
                    else
                    {
                        allOk = false;
                        RegisterFailure([key], order, printer, error);
                    }
                }
            }
        }

        return allOk;
    }

    private void ScheduleRetry()
    {
        // Returns when a retry is already pending, so a burst of failures queues one retry.
        if (Interlocked.Exchange(ref _retryScheduled, 1) == 1)
            return;

        _ = Task.Run(async () =>
        {
            await Task.Delay(RetryDelay);
            // Cleared before PrintAsync, so failures in that cycle can schedule the next retry.
            Interlocked.Exchange(ref _retryScheduled, 0);
            await PrintAsync();
        });
    }

    private async Task<bool> PrintFullAsync(OrderResponse order, PrinterConfig printer, string key, string reason)
    {
        // Returns the printer's result so callers can fold it into printedFull and failed.
        var (ok, error) = await _print.PrintOrderToAsync(order, printer);

        if (ok)
        {
            MarkPrinted(_printedFull, [key]);

            // Marca o pedido como impresso nesta impressora: o cancelamento só sai para
            // pedidos já impressos.
            MarkPrinted(_printedOrders, [OrderKey(order.Id, printer.Id)]);
            _logger.LogInformation("[AutoPrint] Completo ({Reason}) do pedido {OrderId} em {Printer}", reason, order.Id, printer.Name);
        }
        else
        {
            RegisterFailure([key], order, printer, error);
        }

        return ok;
    }

    private void RegisterFailure(IReadOnlyList<string> keys, OrderResponse order, PrinterConfig printer, string error)
    {
        var reachedLimit = false;

        lock (_sync)
        {
            foreach (var key in keys)
            {
                // Example: with MaxFailures 3 the third failure sets reachedLimit; a fourth gives
                // 4 and stays silent, so each key toasts once.
                var next = _failures.GetValueOrDefault(key) + 1;
                _failures[key] = next;
                reachedLimit |= next == MaxFailures;
            }
        }

        if (reachedLimit)
        {
            // Orders with no positive number are shown as offline.
            var number = order.OrderNumber > 0 ? $"#{order.OrderNumber}" : "offline";
            _toast.Error($"O pedido {number} não saiu na impressora {printer.Name}. {error}", "Impressão");
        }
    }

    // Só config com impressão automática marcada: uma impressora que só imprime cupom manualmente
    // não acorda o app em segundo plano para imprimir sozinha.
    private List<PrinterConfig> ActivePrinters() =>
        _store.GetAll().Where(p => p.HasAnyAutoPrint && p.CanPrintUnattended).ToList();

    /// <summary>
    /// Confirmed, kitchen-bound, unprepared items; a null item list counts as empty, and prepared
    /// items drop out.
    /// </summary>
    private static List<OrderProductResponse> PendingKitchen(OrderResponse o) =>
        (o.OrderProducts ?? []).Where(op =>
            op.Confirmed && op.Product.SendToKitchen && !op.Prepared).ToList();

    // Se algum gatilho ativo desta impressora teria imprimido o pedido.
    private static bool LikelyPrinted(OrderResponse o, PrinterConfig p) =>
        p.PrintNewOrder || p.AutoPrintStatuses.Contains(o.Status) || (p.PrintKitchenItems &&
            (o.OrderProducts ?? []).Any(op => op.Confirmed && op.Product.SendToKitchen));

    private static string NewKey(Guid orderId, Guid printerId) => $"new:{orderId}:{printerId}";
    private static string StatusKey(Guid orderId, OrderStatus status, Guid printerId) => $"st:{(int)status}:{orderId}:{printerId}";
    /// <summary>
    /// Kitchen and address keys share one format but are stored in different collections.
    /// </summary>
    private static string KitchenKey(Guid itemId, Guid printerId) => $"{itemId}:{printerId}";
    private static string AddrKey(Guid orderId, Guid printerId) => $"{orderId}:{printerId}";
    private static string OrderKey(Guid orderId, Guid printerId) => $"order:{orderId}:{printerId}";
    private static string CancelKey(Guid orderId, Guid printerId) => $"cancel:{orderId}:{printerId}";

    // Endereço conta número, complemento, referência e bairro.
    private static string AddressOf(OrderResponse o) => string.Join("|",
    [
        DeliveryAddressRules.Line(o.DeliveryAddress, o.DeliveryNumber),
        o.DeliveryAddressComplement,
        o.DeliveryReference,
        OrderDisplay.DeliveryDistrict(o)
    ]);
}
