/*
 * Tests printer setup and printed output by pointing Network printers at PrinterListener, a local
 * TCP listener on a free port that keeps the bytes of each connection. Each test registers
 * printers through the settings page or through AddPrinter. It then starts a print from a page, a
 * dialog or an order event. It reads the job as ASCII text, checks the ESC/POS frame with
 * AssertEscPos, and then checks the content. Printers added along the way are recorded in
 * _printers and removed in DisposeAsync, which also logs the session out.
 */
using System.Net;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Net.Sockets;
using System.Text;
using Bunit;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.DependencyInjection;
using RalriVan.Components.Shared;
using RalriVan.Models;
using RalriVan.Services.Auth.Interfaces;
using RalriVan.Services.Notification.Interfaces;
using RalriVan.Services.Printing;
using RalriVan.Shared.Enums;
using RalriVan.Shared.Models.Auth;
using RalriVan.Shared.Models.Order;
using RalriVan.Shared.Models.OrderProduct;
using RalriVan.Utilities;

namespace RalriVan.Tests.Jobs;

/// <summary>
/// Printers and printing: a Network printer at 127.0.0.1 on a port where a small listener
/// keeps what arrives, so the test reads the ESC/POS bytes the app's EscPosBuilder made.
/// </summary>
[Collection(AppCollection.Name)]
public class PrintingTests(AppFixture app) : IAsyncLifetime
{
    /// <summary>
    /// Ids of the printers this test saved. DisposeAsync removes each one so they do not show up in
    /// later tests.
    /// </summary>
    private readonly List<Guid> _printers = [];

    private IPrinterStore Printers => app.Services.GetRequiredService<IPrinterStore>();

    public Task InitializeAsync() => Task.CompletedTask;

    public async Task DisposeAsync()
    {
        _printers.ForEach(Printers.Remove);
        using var scope = app.Services.CreateScope();
        // A fresh scope is used for logout. This undoes the admin login that the auto print test
        // performs.
        await scope.ServiceProvider.GetRequiredService<ISessionService>().LogoutAsync();
    }

    /// <summary>Feed (3 × LF) and partial cut (GS V 1): the end of every job.</summary>
    private static readonly byte[] FeedAndCut = [0x0A, 0x0A, 0x0A, 0x1D, 0x56, 0x01];

    /// <summary>A thermal printer on the network: keeps the bytes of each connection.</summary>
    internal sealed class PrinterListener : IDisposable
    {
        /// <summary>
        /// Port 0 lets the operating system pick a free port. Port reads the chosen number back
        /// once Start has run.
        /// </summary>
        private readonly TcpListener _listener = new(IPAddress.Loopback, 0);

        public PrinterListener() => _listener.Start();

        public int Port => ((IPEndPoint)_listener.LocalEndpoint).Port;

        /// <summary>
        /// A job ends when the app closes its connection, because CopyToAsync reads until end of
        /// stream. The 15-second token limits both the accept and the read, and throws if either
        /// runs past it.
        /// </summary>
        public async Task<byte[]> NextJobAsync()
        {
            using var timeout = new CancellationTokenSource(TimeSpan.FromSeconds(15));
            using var client = await _listener.AcceptTcpClientAsync(timeout.Token);
            using var bytes = new MemoryStream();
            await client.GetStream().CopyToAsync(bytes, timeout.Token);
            return bytes.ToArray();
        }

        /// <summary>The next job with this text; others that arrive first (orders of the last hour) are passed over.</summary>
        public async Task<byte[]> JobWithAsync(string text)
        {
            // Jobs without the text are dropped. If the wanted job never comes, the loop ends only
            // when NextJobAsync's timeout throws.
            while (true)
                if (await NextJobAsync() is var job && Text(job).Contains(text))
                    return job;
        }

        public void Dispose() => _listener.Stop();
    }

    /// <summary>
    /// Each byte becomes one char, so indexes into the text match indexes into the bytes. Control
    /// bytes stay in place, which lets checks include escape sequences.
    /// </summary>
    private static string Text(byte[] job) => Encoding.ASCII.GetString(job);

    private static void AssertEscPos(byte[] job)
    {
        // Every job must open with ESC @, the printer reset, and close with FeedAndCut.
        Assert.Equal([0x1B, 0x40], job[..2]);
        Assert.Equal(FeedAndCut, job[^FeedAndCut.Length..]);
    }

    /// <summary>
    /// The optional callback changes the config before Save, and the id is recorded for cleanup
    /// even when the caller ignores the result.
    /// </summary>
    private PrinterConfig AddPrinter(PrinterListener listener, string name, Action<PrinterConfig>? set = null)
    {
        var printer = new PrinterConfig { Name = name, ConnectionType = PrinterConnectionType.Network, Host = "127.0.0.1", Port = listener.Port };
        set?.Invoke(printer);
        Printers.Save(printer);
        _printers.Add(printer.Id);
        return printer;
    }

    [Fact]
    public async Task NewNetworkPrinterPrintsTheTestPage()
    {
        using var listener = new PrinterListener();
        // The random number keeps this printer's name apart from those saved by other tests or
        // earlier runs.
        var name = "Balcão " + Random.Shared.Next(1000, 9999);
        using var context = app.Render();
        var page = context.Render<PrinterSettings>();

        await page.FindAll("button").First(b => b.TextContent.Contains("Nova impressora")).ClickAsync(new());
        // The inputs are taken by position: [0] is the name and [2] is the port. The host field is
        // found by its placeholder instead.
        var inputs = page.Find(".e-dialog").QuerySelectorAll("input");
        await inputs[0].ChangeAsync(new ChangeEventArgs { Value = name });
        await page.Find("input[placeholder='000.000.0.00']").ChangeAsync(new ChangeEventArgs { Value = "127.0.0.1" });
        await page.Find(".e-dialog").QuerySelectorAll("input")[2].ChangeAsync(new ChangeEventArgs { Value = listener.Port.ToString() });
        await page.FindAll("button").First(b => b.TextContent == "Salvar").ClickAsync(new());

        // Single with this name fails if the form saved nothing or saved twice. The id is recorded
        // before any further check can fail, so cleanup still runs.
        var saved = Assert.Single(Printers.GetAll(), p => p.Name == name);
        _printers.Add(saved.Id);
        Assert.Equal((PrinterConnectionType.Network, "127.0.0.1", listener.Port), (saved.ConnectionType, saved.Host, saved.Port));
        page.WaitForAssertion(() => Assert.Contains($"Rede 127.0.0.1:{listener.Port}", page.Markup));

        // The accept is started before the click, so the connection is already awaited when the
        // app opens it.
        var job = listener.NextJobAsync();
        var row = page.FindAll(".printer-row").Single(r => r.TextContent.Contains(name));
        await row.QuerySelectorAll("button").First(b => b.TextContent == "Testar").ClickAsync(new());

        var bytes = await job;
        AssertEscPos(bytes);
        var text = Text(bytes);
        Assert.Contains("TESTE DE IMPRESSAO", text);
        // Accents are folded to ASCII for the printer's code page.
        Assert.Contains($"Impressora: {name.Replace('ã', 'a')}", text);
        Assert.Contains("Largura: 32 colunas", text);
    }

    [Fact]
    public async Task TestPageToAPrinterThatDoesNotAnswerSaysWhy()
    {
        PrinterConfig printer;
        // The listener is stopped as soon as the printer is saved, so the port it had no longer
        // accepts connections and the test print fails.
        using (var off = new PrinterListener())
            printer = AddPrinter(off, "Desligada " + Random.Shared.Next(1000, 9999));
        var toasts = new List<string>();
        void Keep(ToastMessage t) => toasts.Add(t.Content);
        var toast = app.Services.GetRequiredService<IToastService>();
        // Toasts are collected through the event and the handler is detached at the end, so later
        // tests do not add to this list.
        toast.OnToast += Keep;
        using var context = app.Render();
        var page = context.Render<PrinterSettings>();

        var row = page.FindAll(".printer-row").Single(r => r.TextContent.Contains(printer.Name));
        await row.QuerySelectorAll("button").First(b => b.TextContent == "Testar").ClickAsync(new());

        page.WaitForAssertion(() => Assert.Contains(ErrorText.Printer, toasts), TimeSpan.FromSeconds(10));
        toast.OnToast -= Keep;
    }

    [Fact]
    public async Task QrDialogPrintsTitleQrRasterAndCaption()
    {
        using var listener = new PrinterListener();
        // 48 columns is the wider paper setting the QR size below depends on.
        var printer = AddPrinter(listener, "QR " + Random.Shared.Next(1000, 9999), p => p.Columns = 48);
        using var context = app.Render();
        var dialog = context.Render<QrCodeDialog>();
        var title = "Mesa " + Random.Shared.Next(10, 99);

        // Show runs through InvokeAsync so the component state changes on the renderer's
        // dispatcher.
        await dialog.InvokeAsync(() => dialog.Instance.Show(title, "http://127.0.0.1/mesa/abc", caption: "Aponte a câmera"));
        await dialog.FindAll("button").First(b => b.TextContent == "Imprimir").ClickAsync(new());
        // The picker lists the saved printers; choose this one and print.
        await dialog.FindAll(".printer-pick-item").Single(b => b.TextContent.Contains(printer.Name)).ClickAsync(new());
        var job = listener.NextJobAsync();
        // Last is used because the picker adds a second Imprimir button after the one that opened
        // it.
        await dialog.FindAll("button").Last(b => b.TextContent == "Imprimir").ClickAsync(new());

        var bytes = await job;
        AssertEscPos(bytes);
        var text = Text(bytes);
        // Thermal printers get the title in capitals, double size; then the GS v 0 raster and the caption.
        Assert.Contains("\x1d!\x11" + title.ToUpperInvariant() + "\n\x1d!\x00", text);
        // The search covers GS v 0 and its mode byte 0, four bytes in all. The width in bytes
        // follows as a low and high byte at offsets +4 and +5.
        var raster = text.IndexOf("\x1dv0\0", StringComparison.Ordinal);
        Assert.True(raster > 0);
        // 48 columns: the QR is about 400 dots wide, (width + 7) / 8 bytes a row.
        var widthBytes = bytes[raster + 4] | bytes[raster + 5] << 8;
        Assert.InRange(widthBytes * 8, 300, 408);
        // The caption is searched only after the raster, which confirms it prints below the QR.
        Assert.Contains("Aponte a camera\n", text[raster..]);
    }

    [Fact]
    public async Task AutoPrintTakesAnotherUsersOrderItsKitchenLinesAndItsCancellation()
    {
        using var receipts = new PrinterListener();
        using var kitchen = new PrinterListener();
        // The tuple assignment turns on both receipt triggers for this printer in one statement.
        AddPrinter(receipts, "Caixa auto", p => (p.PrintNewOrder, p.PrintCancelled) = (true, true));
        AddPrinter(kitchen, "Cozinha auto", p => p.PrintKitchenItems = true);

        // Signed in, the layout starts auto print and the hub.
        using var scope = app.Services.CreateScope();
        // The admin login happens on a new scope. EnsureStartedAsync and StartAsync then bring up
        // auto print and the notification hub without any page being rendered.
        Assert.True((await scope.ServiceProvider.GetRequiredService<IAuthService>().LoginAsync(new LoginRequest("admin", AppFixture.AdminPassword))).Success);
        await app.Services.GetRequiredService<IAutoPrintService>().EnsureStartedAsync();
        await app.Services.GetRequiredService<INotificationHubService>().StartAsync();
        var burger = await Sale.ProductAsync(scope.ServiceProvider, "Burguer " + Random.Shared.Next(10000), 21.5m);

        // The waiter takes an order on his own device.
        using var waiter = new HttpClient { BaseAddress = new Uri(app.ApiUrl) };
        // The waiter's HttpClient has its own bearer token, so the order comes from another user
        // through the API and not from this app's session.
        var login = await (await waiter.PostAsJsonAsync("/api/v1/auth/login", new LoginRequest("garcom", "garcom123"))).Content.ReadFromJsonAsync<TokenResult>();
        waiter.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", login!.Token);
        var created = await waiter.PostAsJsonAsync("/api/v1/order", new CreateOrderRequest("Marta Lima", null, null, null, null, null,
            "sem cebola", OrderSource.Counter, [new CreateOrderProductRequest(burger.Id, 2, [])]), JsonConfiguration.DefaultOptions);
        var order = (await created.Content.ReadFromJsonAsync<OrderResponse>(JsonConfiguration.DefaultOptions))!;

        // A new printer also catches up on the orders still pending from the last hour.
        var text = Text(await receipts.JobWithAsync($"#{order.OrderNumber}\n"));
        Assert.Contains("Cliente: Marta Lima", text);
        Assert.Contains($"2x {burger.Name}", text);
        Assert.Contains("Obs do pedido: sem cebola", text);
        // Two burgers at 21,50 come to 43,00. The regex allows any spacing the receipt layout puts
        // between label and amount.
        Assert.Matches(@"VALOR TOTAL\s+R\$ 43,00", text);
        var kitchenText = Text(await kitchen.JobWithAsync($"#{order.OrderNumber}\n"));
        Assert.Contains($"2x {burger.Name}", kitchenText);
        // The kitchen copy lists the items with no money total.
        Assert.DoesNotContain("VALOR TOTAL", kitchenText);

        Assert.True((await waiter.PatchAsJsonAsync($"/api/v1/order/{order.Id}",
            new UpdateOrderRequest(Status: OrderStatus.Cancelled, CancellationReason: "Cliente desistiu"), JsonConfiguration.DefaultOptions)).IsSuccessStatusCode);
        // The cancellation job is matched by its header and order number, so it cannot be taken
        // for the earlier receipt for the same order.
        var cancelled = await receipts.JobWithAsync("CANCELADO\n#" + order.OrderNumber + "\n");
        AssertEscPos(cancelled);
        Assert.Contains("CANCELADO", Text(cancelled));
        Assert.Contains("Motivo: Cliente desistiu", Text(cancelled));
    }
}
