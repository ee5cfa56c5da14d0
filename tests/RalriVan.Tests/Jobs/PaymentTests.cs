/*
 * Tests the whole payment flow: the charge dialog on the order manager, the payments page and the
 * payment service, all against the app the shared fixture hosts. Each test first puts the cash
 * register in the state it needs through CashOpenAsync. It then builds a fresh catalog and order,
 * so every card, row and payment it looks for carries its own tag. Results are read both from the
 * rendered markup and from the app's store through Stored. Events from outside, such as a Pix
 * being paid, are sent through the stub endpoints.
 */
using Bunit;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.DependencyInjection;
using RalriVan.Components.Pages.Orders;
using RalriVan.Components.Pages.Payments;
using RalriVan.Services.Auth.Interfaces;
using RalriVan.Services.CashRegister.Interfaces;
using RalriVan.Services.Gateway.Interfaces;
using RalriVan.Services.MethodGateway.Interfaces;
using RalriVan.Services.Notification.Interfaces;
using RalriVan.Services.Order.Interfaces;
using RalriVan.Services.Payment.Interfaces;
using RalriVan.Shared.Enums;
using RalriVan.Shared.Models.Auth;
using RalriVan.Shared.Models.CashRegister;
using RalriVan.Shared.Models.Order;
using RalriVan.Shared.Models.Payment;

namespace RalriVan.Tests.Jobs;

/// <summary>Taking payments, refunding and cancelling them and the payments list, through the PaymentModal, the /payment page and the app's PaymentService.</summary>
[Collection(AppCollection.Name)]
public class PaymentTests(AppFixture fixture) : JobTest(fixture)
{
    public override async Task InitializeAsync()
    {
        // The base setup runs before OnlineAsync, so every test here starts after both have
        // finished.
        await base.InitializeAsync();
        await OnlineAsync();
    }

    /// <summary>
    /// Resolved again from the app's service provider on each access instead of being held in a
    /// field.
    /// </summary>
    private IOrderService Orders => app.Services.GetRequiredService<IOrderService>();
    private IPaymentService Payments => app.Services.GetRequiredService<IPaymentService>();
    private ICashRegisterService Cash => app.Services.GetRequiredService<ICashRegisterService>();

    /// <summary>
    /// Reads the order straight from the store and maps it inside the same Read call. Single fails
    /// the test if no order has this id.
    /// </summary>
    private OrderResponse Stored(Guid id) => app.Store.Read(s => s.Orders.Single(o => o.Id == id).ToResponse(s));

    /// <summary>
    /// Changes the register only when its state differs from the one asked for, so calling it twice
    /// in a row does nothing the second time. Closing reports the expected cash as the counted
    /// amount.
    /// </summary>
    private async Task CashOpenAsync(bool open)
    {
        var current = (await Cash.GetCurrentAsync()).Current;
        if (open && current is null)
            Assert.True((await Cash.OpenAsync(new OpenCashRegisterRequest(0, "pagamentos"))).Success);
        if (!open && current is not null)
            Assert.True((await Cash.CloseAsync(new CloseCashRegisterRequest(current.ExpectedCash, "pagamentos"))).Success);
    }

    [Fact]
    public async Task SplitPaymentInCashWithChangeThenPixPaidOverTheHub()
    {
        await CashOpenAsync(true);
        var c = await OrderCatalog.CreateAsync(app.Services);
        // The access token and name carry the catalog tag, so this gateway is told apart from any
        // that earlier runs left behind.
        var gateway = (await app.Services.GetRequiredService<IGatewayService>().CreateAsync(new(GatewayType.MercadoPago, "MP " + c.Tag,
            AvailableOnPos: true, Configurations: new() { ["AccessToken"] = "APP_USR-" + c.Tag }))).Data!;
        // Links Pix to this gateway, which is what makes the later Pix charge produce a QR code.
        Assert.True((await app.Services.GetRequiredService<IMethodGatewayService>().CreateAsync(new(PaymentMethod.Pix, gateway.Id))).Success);
        var order = (await Orders.CreateAsync(c.Counter(c.Line(c.Soda, 5)))).Data!;

        using var context = app.Render();
        IRenderedComponent<IComponent> page = context.Render<OrderManager>();
        // Card and Input search the page again on every call, because a re-render replaces the
        // elements an earlier search returned.
        AngleSharp.Dom.IElement Card() => page.FindAll(".om-card").Single(e => e.TextContent.Contains("Cliente " + c.Tag));
        AngleSharp.Dom.IElement Input(string label) => page.FindAll(".pay-field").Single(f => f.TextContent.Contains(label)).QuerySelector("input")!;
        page.WaitForAssertion(() => Card(), Wait);
        await Click(() => Card().QuerySelectorAll("button").First(b => b.TextContent.Trim() == "Cobrar"));

        // More than the 30,00 left is refused before anything is sent.
        await Input("Valor a cobrar").ChangeAsync(new ChangeEventArgs { Value = "40" });
        await Click(() => Button(page, "Dinheiro"));
        Assert.Contains("O valor não pode passar do restante", page.Markup);

        await Input("Valor a cobrar").ChangeAsync(new ChangeEventArgs { Value = "10" });
        // Receiving 20 for a charge of 10 gives 20 − 10 = 10 in change, the figure checked on the
        // next line.
        await Input("Recebido em dinheiro").ChangeAsync(new ChangeEventArgs { Value = "20" });
        Assert.Contains("Troco: R$ " + 10m.ToString("N2"), page.Markup);
        await Click(() => Button(page, "Dinheiro"));
        page.WaitForAssertion(() => Assert.Contains("Pagamento efetuado com sucesso!", page.Markup), Wait);
        var cash = Assert.Single(Stored(order.Id).Payments);
        // ChangeFor keeps the amount handed over (20), not the change given back.
        Assert.Equal((PaymentMethod.Cash, 10m, PaymentStatus.Approved, (decimal?)20m), (cash.Method, cash.Amount, cash.Status, cash.ChangeFor));
        // A cash payment also shows up as a sale in the open register, linked by the payment id.
        Assert.Contains((await Cash.GetCurrentAsync()).Current!.Sales, s => s.PaymentId == cash.Id && s.Amount == 10m);

        // The rest by Pix: pending with its code until the customer pays it.
        await Click(() => Button(page, "Fechar"));
        // The dialog is opened again, so it now charges what is left: 30 − 10 = 20.
        await Click(() => Card().QuerySelectorAll("button").First(b => b.TextContent.Trim() == "Cobrar"));
        page.WaitForAssertion(() => Assert.Contains("Restante: ", page.Markup), Wait);
        await Click(() => Button(page, "PIX"));
        // The gateway button is clicked only if the page renders one with this gateway's name.
        // Otherwise the Pix charge goes ahead without that choice.
        if (page.FindAll("button").Any(b => b.TextContent.Trim() == gateway.Name))
            await Click(() => Button(page, gateway.Name));
        page.WaitForAssertion(() => Assert.NotEmpty(page.FindAll("img.pay-qr")), Wait);
        var pix = Stored(order.Id).Payments.Single(p => p.Method == PaymentMethod.Pix);
        // The Pix payment takes the whole remainder and stays Pending until the stub below reports
        // it paid.
        Assert.Equal((20m, PaymentStatus.Pending, gateway.Id), (pix.Amount, pix.Status, pix.Gateway.Id));

        (await StubAsync($"/stub/pix/{pix.Id}/paid")).EnsureSuccessStatusCode();
        // The page learns of the payment with no action from the test, so success has to show up
        // through the hub notification.
        page.WaitForAssertion(() => Assert.Contains("Pagamento efetuado com sucesso!", page.Markup), Wait);
        Assert.All(Stored(order.Id).Payments, p => Assert.Equal(PaymentStatus.Approved, p.Status));
    }

    [Fact]
    public async Task InPersonPaymentNeedsTheRegisterAndAPendingOneIsConfirmedWhole()
    {
        var c = await OrderCatalog.CreateAsync(app.Services);
        // A delivery order given a payment method starts with one pending payment for its total,
        // 19,00.
        var order = (await Orders.CreateAsync(c.Counter(c.Line(c.Soda, 2)) with
        {
            CustomerPhone = "11987654321", DeliveryAddress = "Rua " + c.Tag, NeighborhoodId = c.Neighborhood.Id, PaymentMethod = PaymentMethod.CreditCard,
        })).Data!;
        var pending = Assert.Single(order.Payments);
        Assert.Equal((19m, PaymentStatus.Pending), (pending.Amount, pending.Status));

        await CashOpenAsync(false);
        var refused = await Payments.CreateAsync(new CreatePaymentRequest(order.Id, PaymentMethod.Cash, 5m));
        Assert.Equal("Não há caixa aberto. Abra o caixa para registrar o pagamento.", refused!.ErrorMessage);
        // Confirming a pending payment also needs an open register, not just creating a new one.
        Assert.False((await Payments.ConfirmAsync(pending.Id)).Success);

        await CashOpenAsync(true);
        Assert.Equal("Valor do pagamento (R$ 25,00) ultrapassa o valor restante do pedido (R$ 19,00).",
            (await Payments.CreateAsync(new CreatePaymentRequest(order.Id, PaymentMethod.Cash, 25m)))!.ErrorMessage);
        // Confirmation approves the existing payment for its full 19,00. No new payment is added,
        // as the Single check shows.
        Assert.True((await Payments.ConfirmAsync(pending.Id)).Success);
        Assert.Equal(PaymentStatus.Approved, Assert.Single(Stored(order.Id).Payments).Status);
        Assert.Equal("Apenas pagamentos pendentes podem ser confirmados. Status atual: Aprovado.", (await Payments.ConfirmAsync(pending.Id)).ErrorMessage);
    }

    [Fact]
    public async Task PaymentsPageRefundsCancelsAndFilters()
    {
        await CashOpenAsync(true);
        var c = await OrderCatalog.CreateAsync(app.Services);
        var order = (await Orders.CreateAsync(c.Counter(c.Line(c.Soda, 3)))).Data!;
        // The two payments, 8 and 10, carry reference strings that the filter step further down
        // searches for.
        var paid = (await Payments.CreateAsync(new CreatePaymentRequest(order.Id, PaymentMethod.Cash, 8m, ExternalReference: "pago-" + c.Tag)))!.Data!;
        var waiting = (await Payments.CreateAsync(new CreatePaymentRequest(order.Id, PaymentMethod.Tap, 10m, ExternalReference: "espera-" + c.Tag)))!.Data!;
        // A tap is paid at the device: approved at once. A pending one comes from pay on delivery.
        Assert.Equal(PaymentStatus.Approved, waiting.Outcome);
        // Pay on delivery in cash gives the pending payment that the page's cancel button acts on.
        var delivery = (await Orders.CreateAsync(c.Counter(c.Line(c.Soda, 1)) with { DeliveryAddress = "Rua " + c.Tag, NeighborhoodId = c.Neighborhood.Id, PaymentMethod = PaymentMethod.Cash })).Data!;

        using var context = app.Render();
        IRenderedComponent<IComponent> page = context.Render<Payments>();
        AngleSharp.Dom.IElement Row(string reference) => page.FindAll(".pn-item").Single(e => e.TextContent.Contains(reference));
        page.WaitForAssertion(() => Row("pago-" + c.Tag), Wait);

        await Click(() => Row("pago-" + c.Tag).QuerySelector("button[title=Estornar]")!);
        page.WaitForAssertion(() => Assert.Contains("Estornado", Row("pago-" + c.Tag).TextContent), Wait);
        // A refund of a cash payment is booked as an outflow of the same 8,00 in the open
        // register.
        Assert.Contains((await Cash.GetCurrentAsync()).Current!.Refunds, r => r.PaymentId == paid.PaymentId && r.Amount == 8m);
        Assert.Contains("Pagamento estornado. Saída registrada no caixa.", _toasts);

        var pendingId = delivery.Payments.Single().Id;
        // The pending row is found by its id in N format (32 hex digits with no dashes), and only
        // once its cancel button has rendered.
        page.WaitForAssertion(() => Assert.Contains(page.FindAll(".pn-item"), e => e.QuerySelector("button[title=Cancelar]") is not null && e.TextContent.Contains(pendingId.ToString("N"))), Wait);
        await Click(() => page.FindAll(".pn-item").Single(e => e.TextContent.Contains(pendingId.ToString("N"))).QuerySelector("button[title=Cancelar]")!);
        page.WaitForAssertion(() => Assert.Equal(PaymentStatus.Cancelled, Stored(delivery.Id).Payments.Single().Status), Wait);

        await page.FindAll(".rp-field").Single(f => f.TextContent.Contains("Referência")).QuerySelector("input")!.ChangeAsync(new ChangeEventArgs { Value = "espera-" + c.Tag });
        await Click(() => Button(page, "Filtrar"));
        // Filtering by the tap's reference leaves just its row.
        page.WaitForAssertion(() => Assert.Single(page.FindAll(".pn-item")), Wait);

        // Only an approved payment is refunded.
        Assert.Equal("Apenas pagamentos aprovados podem ser estornados. Status atual: Estornado.", (await Payments.RefundAsync(paid.PaymentId)).ErrorMessage);
        // Page size 1 with two payments on the order gives TotalCount 2 and TotalPages 2.
        var list = await Payments.SearchAsync(new PaymentFilterRequest(1, 1, OrderId: order.Id));
        Assert.Equal((2, 2), (list!.TotalCount, list.TotalPages));
    }
}
