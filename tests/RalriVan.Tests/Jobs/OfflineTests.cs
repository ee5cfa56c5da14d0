/*
 * Runs the app against the server through ServerLink, a local TCP forwarder whose URL is saved as
 * the app's server endpoint. Closing the link makes the server refuse connections while its data
 * stays intact. InitializeAsync opens the link, points the app at it and signs in within a scope
 * of its own. DisposeAsync reopens the link and waits to be online before signing out, then
 * restores the real API URL, closes the link and removes the test printer. The facts take orders
 * and edits offline and check what the outbox does with them once the link reopens, including
 * conflicts with changes made elsewhere.
 */
using System.Net;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Net.Sockets;
using System.Text;
using Bunit;
using DegustApi.Store;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.DependencyInjection;
using RalriVan.Components.Layout;
using RalriVan.Models;
using RalriVan.Components.Shared;
using RalriVan.Services.Auth.Interfaces;
using RalriVan.Services.CashRegister.Interfaces;
using RalriVan.Services.Connection;
using RalriVan.Services.Notification.Interfaces;
using RalriVan.Services.Offline;
using RalriVan.Services.Order.Interfaces;
using RalriVan.Services.Payment.Interfaces;
using RalriVan.Services.Printing;
using RalriVan.Shared.Enums;
using RalriVan.Shared.Models.Auth;
using RalriVan.Shared.Models.CashRegister;
using RalriVan.Shared.Models.Order;
using RalriVan.Shared.Models.OrderProduct;
using RalriVan.Shared.Models.Payment;
using RalriVan.Utilities;

namespace RalriVan.Tests.Jobs;

/// <summary>
/// Offline mode: the app reaches DegustApi through a link the test cuts and restores, so the
/// server is unreachable (connection refused, as when it is stopped) and comes back with its data.
/// </summary>
[Collection(AppCollection.Name)]
public class OfflineTests(AppFixture app) : IAsyncLifetime
{
    /// <summary>
    /// Sixty seconds, wider than JobTest's ten. It bounds every offline and online wait in this
    /// class.
    /// </summary>
    private static readonly TimeSpan Wait = TimeSpan.FromSeconds(60);

    /// <summary>
    /// The forwarder's upstream is the real API address. The app only ever sees _link.Url.
    /// </summary>
    private readonly ServerLink _link = new(new Uri(app.ApiUrl));
    /// <summary>
    /// Listens for print jobs on a local port that ReceiptPrinter points at.
    /// </summary>
    private readonly PrintingTests.PrinterListener _printer = new();
    /// <summary>
    /// Created in InitializeAsync and disposed in DisposeAsync. Services resolves from it, so the
    /// sign-in and logout happen in the same scope.
    /// </summary>
    private IServiceScope _scope = null!;

    private IServiceProvider Services => _scope.ServiceProvider;
    private IConnectivityService Connectivity => app.Services.GetRequiredService<IConnectivityService>();

    public async Task InitializeAsync()
    {
        _link.Open();
        app.Services.GetRequiredService<IServerEndpoint>().Save(_link.Url);
        _scope = app.Services.CreateScope();
        Assert.True((await Services.GetRequiredService<IAuthService>().LoginAsync(new LoginRequest("admin", AppFixture.AdminPassword))).Success);
    }

    public async Task DisposeAsync()
    {
        // Reopened first so that the logout can reach the server even if a fact failed while
        // offline.
        _link.Open();
        await WaitOnlineAsync();
        await Services.GetRequiredService<ISessionService>().LogoutAsync();
        _scope.Dispose();
        // The real API URL is restored before the link is disposed, so the app is not left
        // pointing at a closed port.
        app.Services.GetRequiredService<IServerEndpoint>().Save(app.ApiUrl);
        _link.Dispose();
        // The printer that the first fact saves is removed by id.
        app.Services.GetRequiredService<IPrinterStore>().Remove(ReceiptPrinter.Id);
        _printer.Dispose();
    }

    /// <summary>A receipt printer set to print cancellations only: no trigger of its own matches a new order.</summary>
    private PrinterConfig ReceiptPrinter => field ??= new PrinterConfig
    { Name = "Caixa off", ConnectionType = PrinterConnectionType.Network, Host = "127.0.0.1", Port = _printer.Port, PrintCancelled = true };

    /// <summary>
    /// Polls every 200 ms. If the state never matches within Wait, the cancelled delay throws and
    /// fails the test.
    /// </summary>
    private async Task WaitOnlineAsync(bool online = true)
    {
        using var timeout = new CancellationTokenSource(Wait);
        while (Connectivity.IsOnline != online)
            await Task.Delay(200, timeout.Token);
    }

    [Fact]
    public async Task OrderAndCashPaymentTakenOfflineSyncWhenTheServerIsBack()
    {
        var cash = Services.GetRequiredService<ICashRegisterService>();
        // Opens a register with 50 only when none is open, since facts on the shared app may
        // already have left one open.
        if ((await cash.GetCurrentAsync()).Current is null)
            Assert.True((await cash.OpenAsync(new OpenCashRegisterRequest(50m, "troco"))).Success);
        // The random suffix keeps product names distinct across runs on the shared store.
        var burger = await Sale.ProductAsync(Services, "Burguer off " + Random.Shared.Next(10000), 18.9m);
        // The catalog cache is refreshed while still online, so the offline order screen can price
        // the new product.
        await Services.GetRequiredService<ICatalogCache>().RefreshAsync();
        using var context = app.Render();
        context.Services.GetRequiredService<NavigationManager>().NavigateTo("/order-manager");
        // MainLayout hosts the offline bar. The body is plain text because only the bar and the
        // layout's sync matter here.
        var layout = context.Render<MainLayout>(p => p.Add(l => l.Body, b => b.AddContent(0, "tela")));

        // Closing the link makes every new connection fail. The bar's text shows that the app
        // noticed.
        _link.Close();
        layout.WaitForAssertion(() => Assert.Contains("Sem conexão com o servidor", layout.Find(".app-offline-bar").TextContent), Wait);

        // The order screen prices from the cached menu; the order and its cash payment wait on the device.
        app.Services.GetRequiredService<IPrinterStore>().Save(ReceiptPrinter);
        var taken = await Services.GetRequiredService<IOrderService>().CreateAsync(new CreateOrderRequest(
            "Paulo Offline", null, null, null, null, null, null, OrderSource.Counter, [new CreateOrderProductRequest(burger.Id, 2, [])]));
        Assert.True(taken.Success, taken.ErrorMessage);
        // An order taken offline is always printed.
        Assert.Contains(burger.Name, Encoding.ASCII.GetString(await _printer.JobWithAsync("Cliente: Paulo Offline")));
        var local = taken.Data!;
        // An order taken offline has number 0 until the server assigns one. The total is 2 × 18.9
        // = 37.8.
        Assert.Equal((0, 37.8m), (local.OrderNumber, local.TotalAmount));
        // The cash payment covers the full 37.8 and is also kept on the device.
        var paid = await Services.GetRequiredService<IPaymentService>().CreateAsync(new CreatePaymentRequest(local.Id, PaymentMethod.Cash, 37.8m));
        Assert.True(paid!.Success, paid.ErrorMessage);
        // The server store must not hold the order yet, which shows that the create really stayed
        // local.
        Assert.DoesNotContain(app.Store.Read(s => s.Orders.Select(o => o.Id).ToList()), id => id == local.Id);

        // Back online, the layout pushes the outbox: /order/sync, then the payment.
        _link.Open();
        layout.WaitForAssertion(() => Assert.Empty(layout.FindAll(".app-offline-bar")), Wait);
        // The payment turning Approved on the server shows that the order and then the payment
        // were both pushed.
        layout.WaitForAssertion(() => Assert.Equal(PaymentStatus.Approved,
            app.Store.Read(s => s.Payments.SingleOrDefault(p => p.OrderId == local.Id)?.Status)), Wait);
        var order = app.Store.Read(s => s.Order(local.Id).ToResponse(s));
        // The server assigns a positive order number in place of the local 0.
        Assert.True(order.OrderNumber > 0);
        Assert.Equal(("Paulo Offline", 37.8m, 37.8m), (order.CustomerName, order.TotalAmount, order.Payments.Single().Amount));
        // The server keeps the creation time from the device rather than the time of the sync.
        Assert.Equal(local.CreatedAt, order.CreatedAt);
        var board = await Services.GetRequiredService<IOrderService>().GetByStatusAsync(null, OrderStatus.Pending);
        // The pending board shows the order under the number the server assigned.
        Assert.Equal(order.OrderNumber, board.Single(o => o.Id == local.Id).OrderNumber);
    }

    /// <summary>
    /// An order of three burgers at 10, cached by the board; the waiter changes it on his device
    /// (<paramref name="elsewhere"/>) while this one, offline, takes one burger out.
    /// </summary>
    private async Task<OrderResponse> EditOfflineAfterAsync(UpdateOrderRequest elsewhere)
    {
        // Three burgers at 10 give a total of 30. The pending orders are cached so that the edit
        // can find the order while offline.
        var orders = Services.GetRequiredService<IOrderService>();
        var burger = await Sale.ProductAsync(Services, "Burguer edit " + Random.Shared.Next(10000), 10m);
        var order = await Sale.OrderAsync(Services, burger, 3);
        await Services.GetRequiredService<IOfflineOrderService>().CacheServerOrdersAsync(await orders.GetByStatusAsync(null, OrderStatus.Pending));

        // A second user signs in over plain HTTP to the real API address, so this client does not
        // go through the link.
        using var waiter = new HttpClient { BaseAddress = new Uri(app.ApiUrl) };
        var login = await (await waiter.PostAsJsonAsync("/api/v1/auth/login", new LoginRequest("garcom", "garcom123"))).Content.ReadFromJsonAsync<TokenResult>();
        waiter.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", login!.Token);
        // The change made elsewhere lands on the server before this device goes offline.
        Assert.True((await waiter.PatchAsJsonAsync($"/api/v1/order/{order.Id}", elsewhere, JsonConfiguration.DefaultOptions)).IsSuccessStatusCode);

        _link.Close();
        await WaitOnlineAsync(false);
        // Cutting the quantity from 3 to 2 gives a local total of 20. The returned order is the
        // one before the edit.
        var edited = await orders.EditItemsAsync(order.Id, [new OrderItemEdit(order.OrderProducts!.Single().Id, 2)]);
        Assert.True(edited.Success, edited.ErrorMessage);
        Assert.Equal(20m, edited.Data!.TotalAmount);
        // Reopening the link lets the outbox try the edit against the server's changed order.
        _link.Open();
        await WaitOnlineAsync();
        return order;
    }

    [Fact]
    public async Task OfflineEditOfAnOrderChangedElsewhereShowsInSyncIssuesWithRetryAndDiscard()
    {
        var outbox = app.Services.GetRequiredService<IOutboxSyncService>();
        var order = await EditOfflineAfterAsync(new UpdateOrderRequest(Observation: "sem gelo"));

        using var context = app.Render();
        // The dialog host answers "Descartar" to the confirmation.
        var confirms = new List<string>();
        // A local handler records each confirmation message and answers yes, so the discard
        // message can be checked at the end.
        void Confirm(ConfirmRequest c) { confirms.Add(c.Message); c.Completion.TrySetResult(true); }
        var toast = app.Services.GetRequiredService<IToastService>();
        toast.OnConfirm += Confirm;
        var bar = context.Render<SyncIssues>();
        async Task FailAsync()
        {
            // Each round the server answers 409; after five the edit is shown as not sent.
            using var timeout = new CancellationTokenSource(Wait);
            // Syncs until the backlog counts a failure. The timeout fails the test if the edit is
            // never marked as not sent.
            while ((await outbox.GetBacklogAsync()).Failed == 0)
            {
                await outbox.SyncAsync();
                await Task.Delay(100, timeout.Token);
            }
            // Raises the backlog change so the bar reads the failed count again.
            outbox.NotifyBacklogChanged();
            bar.WaitForAssertion(() => Assert.Contains("1 lançamento não foi enviado ao servidor.", bar.Find(".sync-bar-failed").TextContent));
            // JobTest.Click retries when the bar is redrawn between finding the element and
            // clicking it.
            await JobTest.Click(() => bar.Find(".sync-bar-failed"));
            bar.WaitForAssertion(() => Assert.Contains($"Alteração do pedido #{order.OrderNumber}", bar.Markup));
            Assert.Contains("O pedido foi alterado em outro aparelho enquanto este estava offline.", bar.Find(".sync-error").TextContent);
        }

        await FailAsync();
        // A retry clears the failed state, so FailAsync must run again before the edit can be
        // discarded.
        await JobTest.Click(() => bar.FindAll(".sync-actions button").Single(b => b.TextContent == "Tentar de novo"));
        bar.WaitForAssertion(() => Assert.Empty(bar.FindAll(".sync-bar-failed")));

        await FailAsync();
        await JobTest.Click(() => bar.FindAll(".sync-actions button").Single(b => b.TextContent == "Descartar"));
        toast.OnConfirm -= Confirm;
        bar.WaitForAssertion(() => Assert.Empty(bar.FindAll(".sync-bar-failed")));
        Assert.Contains(confirms, m => m.StartsWith($"Descartar \"Alteração do pedido #{order.OrderNumber}\""));
        // After the discard, the backlog is empty in both counts.
        Assert.Equal(new SyncBacklog(0, 0), await outbox.GetBacklogAsync());
        // The waiter's change stands; the offline edit never reached the server.
        var kept = app.Store.Read(s => s.Order(order.Id).ToResponse(s));
        // The other user's note, the quantity of 3 and the total of 30 all stand.
        Assert.Equal(("sem gelo", 3m, 30m), (kept.Observation, kept.OrderProducts!.Single().Quantity, kept.TotalAmount));
    }

    [Fact]
    public async Task OfflineEditOfAnOrderCancelledElsewhereIsKeptAsNotSent()
    {
        var outbox = app.Services.GetRequiredService<IOutboxSyncService>();
        var order = await EditOfflineAfterAsync(new UpdateOrderRequest(Status: OrderStatus.Cancelled, CancellationReason: "Cliente foi embora"));

        // The server answers the cancelled order unchanged; the edit is not sent, at once.
        using var timeout = new CancellationTokenSource(Wait);
        while ((await outbox.GetBacklogAsync()).Failed == 0)
            await Task.WhenAll(outbox.SyncAsync(), Task.Delay(100, timeout.Token));
        // The issue is keyed by the order id as a string.
        var issue = Assert.Single(await outbox.GetIssuesAsync(), i => i.Key == order.Id.ToString());
        Assert.Equal("O pedido já estava fechado no servidor, então as alterações feitas offline não entraram.", issue.Error);
        var kept = app.Store.Read(s => s.Order(order.Id).ToResponse(s));
        Assert.Equal((OrderStatus.Cancelled, 3m), (kept.Status, kept.OrderProducts!.Single().Quantity));
        // Discarding leaves the backlog empty for the other facts on the shared app.
        await outbox.DiscardAsync(issue);
    }

    /// <summary>
    /// The app's road to DegustApi: while open, its port forwards to the server; closed, the port
    /// refuses connections, as a stopped server does. It opens again on the same port.
    /// </summary>
    private sealed class ServerLink(Uri server) : IDisposable
    {
        /// <summary>
        /// Holds both sides of every forwarded connection, so that Close can cut the ones still
        /// open.
        /// </summary>
        private readonly List<TcpClient> _connections = [];
        private TcpListener? _listener;

        public int Port { get; private set; }
        public string Url => $"http://127.0.0.1:{Port}";

        public void Open()
        {
            // Opening an open link does nothing.
            if (_listener is not null)
                return;
            // On the first Open, Port is 0, so the system picks a free port. Later Opens listen
            // again on that same port, keeping the saved URL valid.
            _listener = new TcpListener(IPAddress.Loopback, Port);
            _listener.Start();
            Port = ((IPEndPoint)_listener.LocalEndpoint).Port;
            // Accepting runs in the background until Close stops the listener.
            _ = AcceptAsync(_listener);
        }

        private async Task AcceptAsync(TcpListener listener)
        {
            try
            {
                while (true)
                {
                    var client = await listener.AcceptTcpClientAsync();
                    var upstream = new TcpClient();
                    // Each accepted client gets its own connection to the real server.
                    await upstream.ConnectAsync(server.Host, server.Port);
                    lock (_connections)
                        _connections.AddRange([client, upstream]);
                    _ = PumpAsync(client, upstream);
                    // One pump for each direction, so requests and responses flow independently.
                    _ = PumpAsync(upstream, client);
                }
            }
            catch (Exception e) when (e is SocketException or ObjectDisposedException)
            {
                // Closed.
            }
        }

        private static async Task PumpAsync(TcpClient from, TcpClient to)
        {
            try
            {
                // Copies until one side ends or fails.
                await from.GetStream().CopyToAsync(to.GetStream());
            }
            catch (Exception e) when (e is IOException or ObjectDisposedException or InvalidOperationException)
            {
            }
            // Closing both ends lets the opposite pump finish as well.
            from.Close();
            to.Close();
        }

        public void Close()
        {
            // Stopping the listener makes the pending accept throw, which ends AcceptAsync.
            // Connections already open are then closed, so kept-alive ones fail too.
            _listener?.Stop();
            _listener = null;
            lock (_connections)
            {
                _connections.ForEach(c => c.Close());
                _connections.Clear();
            }
        }

        public void Dispose() => Close();
    }
}
