/*
 * Plays the delivery platforms through the app's /stub endpoints, which bring in marketplace
 * orders, customer requests and disputes. The store then answers them through IIFoodApiService,
 * IFood99ApiService and IOrderService, and the results are checked in app.Store, on the board and
 * in the toasts. PlatformAsync posts a stub body and reads back the order the server made, so
 * later calls use real ids and order numbers. The iFood test covers the pickup code, a customer
 * cancellation and an accepted dispute. The 99Food test covers answering cancellation and refund
 * requests and confirming the courier's cash into the open register.
 */
using System.Net.Http.Json;
using Bunit;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.DependencyInjection;
using RalriVan.Components.Layout;
using RalriVan.Components.Pages.Orders;
using RalriVan.Services.Auth.Interfaces;
using RalriVan.Services.CashRegister.Interfaces;
using RalriVan.Services.Food99.Interfaces;
using RalriVan.Services.IFood.Interfaces;
using RalriVan.Services.Notification.Interfaces;
using RalriVan.Services.Order.Interfaces;
using RalriVan.Shared.Enums;
using DegustApi.Endpoints;
using RalriVan.Shared.Models.Auth;
using RalriVan.Shared.Models.CashRegister;
using RalriVan.Shared.Models.Delivery;
using RalriVan.Shared.Models.IFood;
using RalriVan.Shared.Models.Order;

namespace RalriVan.Tests.Jobs;

/// <summary>
/// Marketplace orders: iFood and 99Food orders brought in by the platforms (the /stub calls)
/// and the store's answers on them through the app's IFood and 99Food services.
/// </summary>
[Collection(AppCollection.Name)]
public class OrderMarketplaceTests(AppFixture fixture) : JobTest(fixture)
{
    public override async Task InitializeAsync()
    {
        await base.InitializeAsync();
        await OnlineAsync();
    }

    private OrderResponse Stored(Guid id) => app.Store.Read(s => s.Orders.Single(o => o.Id == id).ToResponse(s));

    /// <summary>
    /// Posts body to a stub path and fails the test on any non-success status. It then reads the
    /// JSON reply as T with the Web defaults, which use camelCase names and match property names
    /// case-insensitively; a null reply is not expected.
    /// </summary>
    private async Task<T> PlatformAsync<T>(string path, object body)
    {
        var response = await StubAsync(path, body);
        response.EnsureSuccessStatusCode();
        return (await response.Content.ReadFromJsonAsync<T>(new System.Text.Json.JsonSerializerOptions(System.Text.Json.JsonSerializerDefaults.Web)))!;
    }

    [Fact]
    public async Task IFoodOrderShowsWithItsInfoChecksThePickupCodeAndCancelsWithAReasonOrADispute()
    {
        var c = await OrderCatalog.CreateAsync(app.Services);
        using var context = app.Render();
        context.Render<MainLayout>(p => p.Add(l => l.Body, b => b.AddContent(0, "")));
        IRenderedComponent<IComponent> board = context.Render<OrderManager>();
        board.WaitForAssertion(() => Assert.NotNull(board.Find("#kanban-board")), Wait);

        // A takeout iFood order of two sodas. Its display id is 7 plus the first three tag
        // characters, its pickup code is 4321, and it offers two cancellation reasons.
        var order = await PlatformAsync<OrderResponse>("/stub/ifood/orders", new IFoodOrderStub(c.Counter(c.Line(c.Soda, 2)), "7" + c.Tag[..3],
            OrderType: "TAKEOUT", PickupCode: "4321", CancellationReasons: [new("501", "Problemas de sistema"), new("503", "Item indisponível")]));
        // The card is found by the iFood prefix and that display id.
        board.WaitForAssertion(() => Assert.Contains(board.FindAll(".om-card"), e => e.TextContent.Contains("iFood #7" + c.Tag[..3])), Wait);
        await Eventually(() => Assert.Contains("Novo pedido recebido (iFood).", _toasts));

        var ifood = app.Services.GetRequiredService<IIFoodApiService>();
        // A wrong pickup code is refused. The right one succeeds and stamps
        // IFoodPickupConfirmedAt.
        Assert.False((await ifood.ValidatePickupCodeAsync(order.Id, "1111")).Success);
        Assert.True((await ifood.ValidatePickupCodeAsync(order.Id, "4321")).Success);
        Assert.NotNull(Stored(order.Id).IFoodPickupConfirmedAt);

        // The customer asks iFood to cancel; the store cancels with one of iFood's reasons.
        await PlatformAsync<OrderResponse>($"/stub/ifood/orders/{order.Id}/cancellation-request", new CustomerRequestStub("Demorou"));
        await Eventually(() => Assert.Contains(_toasts, t => t.StartsWith($"Pedido de cancelamento no iFood para o pedido #{order.OrderNumber}")));
        // Last takes the final reason given with the order, 503 Item indisponível. Its code and
        // description go with the cancel, and the description is stored as CancellationReason.
        var reason = (await ifood.GetCancellationReasonsAsync(order.Id)).Last();
        Assert.True((await app.Services.GetRequiredService<IOrderService>().UpdateStatusAsync(order.Id, OrderStatus.Cancelled, reason.Code, reason.Description)).Success);
        Assert.Equal((OrderStatus.Cancelled, "Item indisponível"), (Stored(order.Id).Status, Stored(order.Id).CancellationReason));

        // A cancellation dispute on another order, accepted: the order is cancelled and the dispute closed.
        var disputed = await PlatformAsync<OrderResponse>("/stub/ifood/orders", new IFoodOrderStub(c.Counter(c.Line(c.Soda, 1)), "8" + c.Tag[..3]));
        // The tag makes the dispute id unique on the shared server.
        var disputeId = "d-" + c.Tag;
        (await StubAsync("/stub/ifood/disputes", new IFoodDisputeStub(new IFoodDisputeResponse(disputeId, disputed.Id, "CANCELLATION",
            "DISPUTE", "Pedido não chegou", DateTimeOffset.UtcNow.AddMinutes(5), "ACCEPT", ["Pedido atrasado"], null, null, [], [], [],
            Evidences: [new("e1", "text/plain")]), new() { ["e1"] = Convert.ToBase64String("foto"u8.ToArray()) }))).EnsureSuccessStatusCode();
        // Exactly one open dispute has this id, and it reports the disputed order's number.
        var dispute = Assert.Single(await ifood.GetOpenDisputesAsync(), d => d.DisputeId == disputeId);
        Assert.Equal(disputed.OrderNumber, dispute.OrderNumber);
        Assert.Equal("text/plain", (await ifood.GetDisputeEvidenceAsync(disputeId, "e1")).Data!.ContentType);
        // Accepting with Pedido atrasado, the alternative the dispute offers, removes it from the
        // open list and cancels its order.
        Assert.True((await ifood.AcceptDisputeAsync(disputeId, "Pedido atrasado")).Success);
        Assert.DoesNotContain(await ifood.GetOpenDisputesAsync(), d => d.DisputeId == disputeId);
        Assert.Equal(OrderStatus.Cancelled, Stored(disputed.Id).Status);
    }

    [Fact]
    public async Task Food99AnswersCancellationAndRefundRequestsAndTakesTheCouriersCash()
    {
        var c = await OrderCatalog.CreateAsync(app.Services);
        // A 99Food order of three sodas with index 42 and platform delivery. ShopPaidMoney is
        // 18,00, which equals 3 × 6,00; the server keeps the source, the index and that amount.
        var order = await PlatformAsync<OrderResponse>("/stub/food99/orders", new Food99OrderStub(c.Counter(c.Line(c.Soda, 3)), 42,
            Food99DeliveryType.Platform, "H" + c.Tag[..3], ShopPaidMoney: 18m));
        Assert.Equal((OrderSource.Food99, 42, 18m), (order.Source, order.Food99OrderIndex, order.Food99ShopPaidMoney));
        var food99 = app.Services.GetRequiredService<IFood99ApiService>();

        // Answering before any cancellation request is refused with a message.
        Assert.Equal("Este pedido não tem pedido de cancelamento aguardando resposta.", (await food99.AnswerCancellationAsync(order.Id, true)).ErrorMessage);
        await PlatformAsync<OrderResponse>($"/stub/food99/orders/{order.Id}/cancellation-request", new CustomerRequestStub("Mudei de ideia"));
        Assert.Equal("Mudei de ideia", Stored(order.Id).Food99CancelApplyReason);
        // Refusing the customer's cancellation (false) leaves the order Pending.
        Assert.True((await food99.AnswerCancellationAsync(order.Id, false)).Success);
        Assert.Equal(OrderStatus.Pending, Stored(order.Id).Status);

        await PlatformAsync<OrderResponse>($"/stub/food99/orders/{order.Id}/refund-request", new CustomerRequestStub("Item faltando"));
        // Refusing the refund with null as the third argument fails, while "1" succeeds. After
        // that answer no refund request time remains on the order.
        Assert.False((await food99.AnswerRefundAsync(order.Id, false, null)).Success);
        Assert.True((await food99.AnswerRefundAsync(order.Id, false, "1")).Success);
        Assert.Null(Stored(order.Id).Food99RefundApplyAt);

        var cash = app.Services.GetRequiredService<ICashRegisterService>();
        // Opens a register only when none is current, since the confirmed cash is recorded in the
        // current one.
        if ((await cash.GetCurrentAsync()).Current is null)
            Assert.True((await cash.OpenAsync(new OpenCashRegisterRequest(0, "99Food"))).Success);
        // Confirming cash adds a sale whose code is the order number and whose amount is the 18,00
        // ShopPaidMoney. A second confirm on the same order fails.
        Assert.True((await food99.ConfirmCashAsync(order.Id)).Success);
        Assert.Contains((await cash.GetCurrentAsync()).Current!.Sales, s => s.OrderCode == order.OrderNumber.ToString() && s.Amount == 18m);
        Assert.False((await food99.ConfirmCashAsync(order.Id)).Success);
    }
}
