/*
 * Drives the order boards end to end against the running app. OrderCatalog makes uniquely named
 * products and a table, and IOrderService creates and moves orders. bUnit renders OrderManager,
 * Kitchen and Waiter, and each step is checked both in the rendered markup and in app.Store.
 * Checks on markup go through WaitForAssertion with Wait, and checks on the store or on toasts go
 * through Eventually, since the changes arrive after the triggering call returns. The last test
 * plays other devices, a waiter over the HTTP API and a table customer through the /stub
 * endpoints, and expects their changes on this user's board and toasts.
 */
using System.Net.Http.Headers;
using System.Net.Http.Json;
using Bunit;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.DependencyInjection;
using RalriVan.Components.Layout;
using RalriVan.Components.Pages.Kitchen;
using RalriVan.Components.Pages.Orders;
using RalriVan.Components.Pages.Waiter;
using RalriVan.Services.Auth.Interfaces;
using RalriVan.Services.CashRegister.Interfaces;
using RalriVan.Services.Notification.Interfaces;
using RalriVan.Services.Order.Interfaces;
using RalriVan.Shared.Enums;
using RalriVan.Shared.Models.Auth;
using RalriVan.Shared.Models.CashRegister;
using RalriVan.Shared.Models.Order;

namespace RalriVan.Tests.Jobs;

/// <summary>
/// The live boards over the same orders: order manager, waiter, kitchen and the
/// hub events another user's changes send this one.
/// </summary>
[Collection(AppCollection.Name)]
public class OrderBoardTests(AppFixture fixture) : JobTest(fixture)
{
    public override async Task InitializeAsync()
    {
        await base.InitializeAsync();
        await OnlineAsync();
    }

    private IOrderService Orders => app.Services.GetRequiredService<IOrderService>();

    /// <summary>
    /// Reads the order as the server keeps it, converted with ToResponse against the store it was
    /// read from. Single throws if the id is absent, which fails the assertion around it or makes
    /// WaitForAssertion try again.
    /// </summary>
    private OrderResponse Stored(Guid id) => app.Store.Read(s => s.Orders.Single(o => o.Id == id).ToResponse(s));

    [Fact]
    public async Task ManagerMovesAndCancelsCardsThroughTheStepsTheServerAllows()
    {
        var c = await OrderCatalog.CreateAsync(app.Services);
        // Counter order with one burger, so it has a kitchen line. The phone set here reappears in
        // the WhatsApp tracking link checked below.
        var order = (await Orders.CreateAsync(c.Counter(c.Line(c.Burger, 1)) with { CustomerPhone = "11987654321" })).Data!;
        using var context = app.Render();
        // 99Food linked: its origin chip shows; iFood, not linked, gets none.
        (await StubAsync("/stub/food99/connection", new { enabled = true })).EnsureSuccessStatusCode();
        // The try/finally turns the 99Food link back off even when the chip assertion fails, so
        // the shared server does not stay linked for later tests.
        IRenderedComponent<IComponent> page;
        try
        {
            page = context.Render<OrderManager>();
            // Only chips whose text is iFood or 99Food are kept, so other filters do not affect
            // the check; the expected list holds 99Food alone.
            page.WaitForAssertion(() => Assert.Equal(["99Food"], page.FindAll(".om-filter")
                .Select(e => e.FirstChild!.TextContent.Trim()).Where(t => t is "iFood" or "99Food")), Wait);
        }
        finally
        {
            (await StubAsync("/stub/food99/connection", new { enabled = false })).EnsureSuccessStatusCode();
        }
        // Queries the markup again on every call, so each click and check sees the current board.
        // Single fails unless exactly one card carries this test's customer name.
        AngleSharp.Dom.IElement Card() => page.FindAll(".om-card").Single(e => e.TextContent.Contains("Cliente " + c.Tag));
        page.WaitForAssertion(() => Card(), Wait);

        // Aceitar moves the pending order to InPreparation, which is checked in the store rather
        // than on the card.
        await Click(() => Card().QuerySelectorAll("button").First(b => b.TextContent.Trim() == "Aceitar"));
        page.WaitForAssertion(() => Assert.Equal(OrderStatus.InPreparation, Stored(order.Id).Status), Wait);
        // The burger is still in the kitchen: "ready" is refused with the reason; so is a step the flow lacks.
        Assert.Equal("Há itens em preparo na cozinha. Marque-os como prontos antes de avançar este pedido.",
            (await Orders.UpdateStatusAsync(order.Id, OrderStatus.ReadyForDelivery)).ErrorMessage);
        // Finished is not a step the server allows from InPreparation, so the refusal names both
        // statuses.
        Assert.Equal("Não é possível mudar o pedido de Em preparação para Finalizado.",
            (await Orders.UpdateStatusAsync(order.Id, OrderStatus.Finished)).ErrorMessage);

        var link = await Orders.GetTrackingLinkAsync(order.Id);
        // The tracking link ends in the order id, and the WhatsApp link carries the stored phone
        // with 55 in front of it.
        Assert.EndsWith("/pedido/" + order.Id, link.Data!.Url);
        Assert.StartsWith("https://wa.me/5511987654321?text=", link.Data.WhatsAppUrl);

        // Waits until a Cancelar button is on the card before clicking it.
        page.WaitForAssertion(() => Card().QuerySelectorAll("button").First(b => b.TextContent.Trim() == "Cancelar"), Wait);
        await Click(() => Card().QuerySelectorAll("button").First(b => b.TextContent.Trim() == "Cancelar"));
        page.WaitForAssertion(() => Assert.Equal(OrderStatus.Cancelled, Stored(order.Id).Status), Wait);

        // "Closed today" is saved on the server.
        await Click(() => page.FindAll(".om-auto").First(e => e.TextContent.Contains("Fechado hoje")).QuerySelector("input")!);
        page.WaitForAssertion(() => Assert.True(app.Store.Read(s => s.Company.Closed)), Wait);
        // The second click turns Fechado hoje back off, leaving the company open for the other
        // tests on the shared server.
        await Click(() => page.FindAll(".om-auto").First(e => e.TextContent.Contains("Fechado hoje")).QuerySelector("input")!);
        page.WaitForAssertion(() => Assert.False(app.Store.Read(s => s.Company.Closed)), Wait);
    }

    [Fact]
    public async Task KitchenMarksItemsReadyAndTheWaiterIsToldOverTheHub()
    {
        var c = await OrderCatalog.CreateAsync(app.Services);
        // Two burgers with bacon go to the kitchen; the soda, created with SendToKitchen false,
        // does not. The service moves the order to InPreparation before the kitchen page renders.
        var order = (await Orders.CreateAsync(c.Counter(c.Line(c.Burger, 2, withBacon: true), c.Line(c.Soda, 1)) with { TableId = c.Table.Id })).Data!;
        Assert.True((await Orders.UpdateStatusAsync(order.Id, OrderStatus.InPreparation)).Success);

        using var context = app.Render();
        // MainLayout is rendered with an empty body before the page; every test here that waits on
        // a hub toast does this.
        context.Render<MainLayout>(p => p.Add(l => l.Body, b => b.AddContent(0, "")));
        IRenderedComponent<IComponent> kitchen = context.Render<Kitchen>();
        AngleSharp.Dom.IElement Card() => kitchen.FindAll(".kc-card").First(e => e.TextContent.Contains("Mesa " + c.Table.Number));
        kitchen.WaitForAssertion(() => Assert.Contains(c.Burger.Name, Card().TextContent), Wait);
        // The soda does not go to the kitchen.
        Assert.DoesNotContain(c.Soda.Name, Card().TextContent);

        await Click(() => Card().QuerySelectorAll("button").First(b => b.TextContent.Trim() == "Pronto"));
        // Pronto sets Prepared on the burger line in the store. The burger is the only kitchen
        // line, so this readies the whole order.
        kitchen.WaitForAssertion(() => Assert.True(Stored(order.Id).OrderProducts!.Single(l => l.Product.Id == c.Burger.Id).Prepared), Wait);
        // All kitchen lines ready: OrderReady reaches this user as a toast.
        await Eventually(() => Assert.Contains($"Pedido da Mesa {c.Table.Number} está pronto!", _toasts));
        // With the kitchen line prepared, ReadyForDelivery is now accepted, where the manager test
        // saw it refused.
        Assert.True((await Orders.UpdateStatusAsync(order.Id, OrderStatus.ReadyForDelivery)).Success);
    }

    [Fact]
    public async Task WaiterReducesATableOrderCollectsAndClosesIt()
    {
        var c = await OrderCatalog.CreateAsync(app.Services);
        var cash = app.Services.GetRequiredService<ICashRegisterService>();
        // A register is opened, with 0 and a note, only when none is current, since one may
        // already be open on the shared server.
        if ((await cash.GetCurrentAsync()).Current is null)
            Assert.True((await cash.OpenAsync(new OpenCashRegisterRequest(0, "mesas"))).Success);
        var order = (await Orders.CreateAsync(c.Counter(c.Line(c.Soda, 3)) with { TableId = c.Table.Id })).Data!;

        using var context = app.Render();
        IRenderedComponent<IComponent> page = context.Render<Waiter>();
        AngleSharp.Dom.IElement Tile() => page.FindAll(".table-tile").Single(e => e.TextContent.Contains("Mesa " + c.Table.Number));
        // 3 sodas × 6,00 = 18,00 on the table's tile.
        page.WaitForAssertion(() => Assert.Contains("R$ " + 18m.ToString("N2"), Tile().TextContent), Wait);

        await Click(Tile);
        await Click(() => Button(page, "Verificar produtos"));
        // Find takes the first .wf-qty-btn. Clicking it lowers the soda line from 3 to 2, so the
        // total becomes 2 × 6,00 = 12,00, first in the store and then on the tile.
        await Click(() => page.Find(".wf-qty-btn"));
        page.WaitForAssertion(() => Assert.Equal((2m, 12m), (Stored(order.Id).OrderProducts!.Single().Quantity, Stored(order.Id).TotalAmount)), Wait);
        page.WaitForAssertion(() => Assert.Contains("R$ " + 12m.ToString("N2"), Tile().TextContent), Wait);

        await Click(() => Tile().QuerySelectorAll("button").First(b => b.TextContent.Contains("Registrar pagamento")));
        // Pays the open amount in cash from the tile; the success message and the Pago text on the
        // tile follow.
        await Click(() => Button(page, "Dinheiro"));
        page.WaitForAssertion(() => Assert.Contains("Pagamento efetuado com sucesso!", page.Markup), Wait);
        page.WaitForAssertion(() => Assert.Contains("Pago", Tile().TextContent), Wait);

        // Delivered and then Finished, in that order, close the table order. The table returns to
        // Available in the store and the tile reads Disponível.
        Assert.True((await Orders.UpdateStatusAsync(order.Id, OrderStatus.Delivered)).Success);
        Assert.True((await Orders.UpdateStatusAsync(order.Id, OrderStatus.Finished)).Success);
        page.WaitForAssertion(() => Assert.Equal(TableStatus.Available, app.Store.Read(s => s.Tables.Single(t => t.Id == c.Table.Id).Status)), Wait);
        page.WaitForAssertion(() => Assert.Contains("Disponível", Tile().TextContent), Wait);
    }

    [Fact]
    public async Task AnotherUsersOrdersReachThisOneOverTheHub()
    {
        var c = await OrderCatalog.CreateAsync(app.Services);
        // A table order with one soda; its line id is sent back in the PATCH below so that line is
        // kept.
        var table = await Orders.CreateAsync(c.Counter(c.Line(c.Soda, 1)) with { TableId = c.Table.Id });
        using var context = app.Render();
        context.Render<MainLayout>(p => p.Add(l => l.Body, b => b.AddContent(0, "")));
        IRenderedComponent<IComponent> board = context.Render<OrderManager>();
        board.WaitForAssertion(() => Assert.NotNull(board.Find("#kanban-board")), Wait);

        // The waiter, on another device, takes an order and adds a kitchen dish to the table's.
        using var waiter = new HttpClient { BaseAddress = new Uri(app.ApiUrl) };
        // Logs in on the API with the waiter's credentials. The returned token is sent as a Bearer
        // header on every later request from this client.
        var login = await (await waiter.PostAsJsonAsync("/api/v1/auth/login", new LoginRequest("garcom", "garcom123"))).Content.ReadFromJsonAsync<TokenResult>();
        waiter.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", login!.Token);
        (await waiter.PostAsJsonAsync("/api/v1/order", c.Counter(c.Line(c.Soda, 4)) with { CustomerName = "Garçom " + c.Tag })).EnsureSuccessStatusCode();
        (await waiter.PatchAsJsonAsync($"/api/v1/order/{table.Data!.Id}", new UpdateOrderRequest(Products:
            [new(c.Soda.Id, 1, [], null, table.Data.OrderProducts!.Single().Id), new(c.Burger.Id, 1, [], null, Guid.NewGuid())]))).EnsureSuccessStatusCode();

        // The waiter's counter order shows as a card on this board. The table change arrives as a
        // toast naming both the table and the burger.
        board.WaitForAssertion(() => Assert.Contains(board.FindAll(".om-card"), e => e.TextContent.Contains("Garçom " + c.Tag)), Wait);
        await Eventually(() => Assert.Contains(_toasts, t => t.Contains($"Mesa {c.Table.Number}") && t.Contains(c.Burger.Name)));

        // The customer, from the table's menu: calls the waiter, then asks for one more soda.
        (await StubAsync($"/stub/table/{c.Table.QrToken}/call-waiter")).EnsureSuccessStatusCode();
        await Eventually(() => Assert.Contains($"A Mesa {c.Table.Number} está chamando o garçom.", _toasts));
        (await StubAsync($"/stub/table/{c.Table.QrToken}/items", new[] { c.Line(c.Soda, 1) })).EnsureSuccessStatusCode();
        await Eventually(() => Assert.Contains(_toasts, t => t.Contains($"Mesa {c.Table.Number}") && t.Contains(c.Soda.Name)));
        // The customer's soda is stored as the table order's last line and is not yet Confirmed.
        Assert.False(app.Store.Read(s => s.Orders.Single(o => o.Id == table.Data.Id).Lines.Last().Confirmed));
    }
}
