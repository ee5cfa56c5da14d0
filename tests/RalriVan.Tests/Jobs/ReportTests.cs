/*
 * Exercises the sales, cart and stock reports and the home dashboard end to end. Each test seeds
 * data through the app's services (or, for carts, the menu's HTTP endpoints), renders the page
 * with bUnit, reads figures from its markup and then checks the generated PDF's text. The store's
 * data is shared with other tests, so counts and totals are compared as deltas from a snapshot
 * taken before seeding. Names get a random suffix so that rows from this run can be picked out
 * with Single. The Sale helper builds a category, product, order and payment, asserting each step
 * so that a failure points at the step that broke.
 */
using System.Net.Http.Json;
using Bunit;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.DependencyInjection;
using RalriVan.Components.Pages.Reports;
using RalriVan.Services.Auth.Interfaces;
using RalriVan.Services.CashRegister.Interfaces;
using RalriVan.Services.Cart.Interfaces;
using RalriVan.Services.Category.Interfaces;
using RalriVan.Services.Notification.Interfaces;
using RalriVan.Services.Order.Interfaces;
using RalriVan.Services.Payment.Interfaces;
using RalriVan.Services.Product.Interfaces;
using RalriVan.Services.Report.Interfaces;
using RalriVan.Services.Stock.Interfaces;
using RalriVan.Shared.Enums;
using RalriVan.Shared.Models.Auth;
using RalriVan.Shared.Models.Cart;
using RalriVan.Shared.Models.CashRegister;
using RalriVan.Shared.Models.Category;
using RalriVan.Shared.Models.Order;
using RalriVan.Shared.Models.OrderProduct;
using RalriVan.Shared.Models.Payment;
using RalriVan.Shared.Models.Product;
using RalriVan.Shared.Models.Report;
using RalriVan.Shared.Models.Stock;
using IElement = AngleSharp.Dom.IElement;

namespace RalriVan.Tests.Jobs;

/// <summary>Reports and the home dashboard, through the pages and the app's services.</summary>
[Collection(AppCollection.Name)]
public class ReportTests(AppFixture fixture) : JobTest(fixture)
{
    /// <summary>
    /// Six hex characters of a new Guid ("N" format has no dashes), appended to names so rows from
    /// this run differ from rows other tests left behind.
    /// </summary>
    private static string Suffix() => Guid.NewGuid().ToString("N")[..6];

    /// <summary>
    /// Opens the register with a zero amount only when none is current, so calling it from several
    /// tests never opens a second one. The order-taking tests and the dashboard's "Caixa" stat call
    /// it first.
    /// </summary>
    private async Task EnsureRegisterOpenAsync()
    {
        var cash = app.Services.GetRequiredService<ICashRegisterService>();
        if ((await cash.GetCurrentAsync()).Current is null)
            Assert.True((await cash.OpenAsync(new OpenCashRegisterRequest(0, ""))).Success);
    }

    [Fact]
    public async Task SalesReportSumsTheOrdersAndPaymentsOfThePeriod()
    {
        var services = app.Services;
        await EnsureRegisterOpenAsync();
        var report = services.GetRequiredService<IReportService>();
        // Today from local midnight to one tick before the next midnight, so the whole day is
        // included and tomorrow is not.
        var (from, to) = (new DateTimeOffset(DateTime.Today), new DateTimeOffset(DateTime.Today.AddDays(1).AddTicks(-1)));
        // Snapshot of the shared day's figures; every later check adds this run's sales to it
        // rather than expecting absolute values.
        var before = await report.GetSalesSummaryAsync(from, to);

        var suffix = Suffix();
        var product = await Sale.ProductAsync(services, "Pastel " + suffix, 12.50m);
        // 2 × 12.50 = 25, less the discount of 5, gives 20, which the cash payment below covers
        // exactly.
        var first = await Sale.OrderAsync(services, product, 2, discount: 5, customer: "Cliente " + suffix);
        await Sale.PayAsync(services, first, PaymentMethod.Cash, 20);
        var second = await Sale.OrderAsync(services, product, 1);
        await Sale.PayAsync(services, second, PaymentMethod.PixMachine, 12.50m);
        var third = await Sale.OrderAsync(services, product, 1);
        // The third order is cancelled with a reason, so it adds to CancelledCount but not to
        // OrdersCount, Total or the product ranking.
        Assert.True((await services.GetRequiredService<IOrderService>().UpdateStatusAsync(third.Id, OrderStatus.Cancelled, null, "desistiu")).Success);

        // Orders 25 - 5 and 12,50; the cancelled one counts only as cancelled.
        var after = await report.GetSalesSummaryAsync(from, to);
        Assert.Equal((before.OrdersCount + 2, before.CancelledCount + 1), (after.OrdersCount, after.CancelledCount));
        Assert.Equal((before.Total + 32.50m, before.Discounts + 5, before.ReceivedTotal + 32.50m),
            (after.Total, after.Discounts, after.ReceivedTotal));
        // Sums every entry for the method; a method absent from ByMethod sums to 0, so the first
        // sale of a method still compares correctly.
        decimal By(SalesSummaryResponse r, PaymentMethod m) => r.ByMethod.Where(x => x.Method == m).Sum(x => x.Amount);
        Assert.Equal((By(before, PaymentMethod.Cash) + 20, By(before, PaymentMethod.PixMachine) + 12.50m),
            (By(after, PaymentMethod.Cash), By(after, PaymentMethod.PixMachine)));
        // The hourly breakdown must account for the whole period's total.
        Assert.Equal(after.Total, after.ByHour.Sum(h => h.Total));

        using var context = app.Render();
        IRenderedComponent<IComponent> page = context.Render<Reports>();
        page.WaitForAssertion(() => Assert.Contains("Pastel " + suffix, page.Markup), Wait);
        // The product's ranking row shows quantity 2 + 1 = 3 and 3 × 12.50 = 37.50 at the
        // undiscounted price. The cancelled order's unit is left out.
        var top = page.FindAll(".rep-table tr").Single(r => r.TextContent.Contains("Pastel " + suffix)).TextContent;
        Assert.Contains("3", top);
        // The markup is matched with the current culture's N2 format, while the PDF checks further
        // down use comma decimals.
        Assert.Contains($"R$ {37.50m:N2}", top);
        var rows = page.FindAll(".rep-orders tbody tr");
        var firstRow = rows.Single(r => r.TextContent.Contains("#" + first.OrderNumber));
        Assert.Contains("Cliente " + suffix, firstRow.TextContent);
        Assert.Contains("Dinheiro", firstRow.TextContent);
        Assert.Contains($"R$ {20m:N2}", firstRow.TextContent);
        // The cancelled order's row carries exactly the rep-cancelled class and no other.
        Assert.Equal("rep-cancelled", rows.Single(r => r.TextContent.Contains("#" + third.OrderNumber)).GetAttribute("class"));

        // Extracted PDF text runs adjacent cells together without separators, hence the
        // concatenated strings expected here.
        await Button(page, "PDF").ClickAsync(new());
        var pdf = await CashRegisterTests.PdfTextAsync("resumo-de-vendas-*.pdf");
        Assert.Contains("Pastel " + suffix + "3R$ 37,50", pdf);
        Assert.Contains($"#{first.OrderNumber} Cliente {suffix}", pdf);

        // The payments PDF with the payments page's filters.
        var payments = await report.GetPaymentsPdfAsync(PaymentStatus.Approved, PaymentMethod.Cash, first.OrderNumber.ToString(), from, to);
        // The filters (approved, cash, the first order's number, today) leave only the 20 cash
        // payment, which PdfPig reads from page 1.
        using (var doc = UglyToad.PdfPig.PdfDocument.Open(payments.Data))
            Assert.Contains($"#{first.OrderNumber} Cliente {suffix}DinheiroAprovadoR$ 20,00", doc.GetPage(1).Text);

        // A period that ends before it starts is refused.
        var toasts = new List<string>();
        // Subscribing before the invalid period is submitted, so the failure toast is captured.
        services.GetRequiredService<IToastService>().OnToast += t => toasts.Add(t.Content);
        // Only the end date changes, to yesterday, so the period ends before its start.
        await page.FindAll("input[type=date]")[1].ChangeAsync(new ChangeEventArgs { Value = DateTime.Today.AddDays(-1).ToString("yyyy-MM-dd") });
        await Button(page, "Gerar").ClickAsync(new());
        page.WaitForAssertion(() => Assert.Contains("Não foi possível carregar o relatório.", toasts), Wait);
        // After the refusal the earlier report rows are no longer rendered.
        Assert.DoesNotContain("Pastel " + suffix, page.Markup);
    }

    [Fact]
    public async Task CartReportComparesCreatedWithConverted()
    {
        var services = app.Services;
        var carts = services.GetRequiredService<ICartService>();
        // Page 1 with size 1 only to read TotalCount. A null flag counts every cart created today
        // and true counts only converted ones.
        async Task<int> CountAsync(bool? converted) =>
            (await carts.SearchAsync(new CartFilterRequest(1, 1, converted, CreatedFrom: new DateTimeOffset(DateTime.Today)))).TotalCount;
        var (created, converted) = (await CountAsync(null), await CountAsync(true));

        // Two visitors of the web menu fill a cart; one checks out.
        var suffix = Suffix();
        var product = await Sale.ProductAsync(services, "Açaí " + suffix, 18);
        // Talks to the API's stub cart routes the way the web menu does, keyed by a client-chosen
        // Guid per visitor.
        using var menu = new HttpClient { BaseAddress = new Uri(app.ApiUrl) };
        var (kept, left) = (Guid.NewGuid(), Guid.NewGuid());
        // Ana's cart holds 2 × 18 = 36 and is checked out below; Bia's holds 1 and is left
        // abandoned.
        foreach (var (key, who, quantity) in new[] { (kept, "Ana " + suffix, 2m), (left, "Bia " + suffix, 1m) })
        {
            // A random seven-digit tail keeps phone numbers from repeating between runs.
            var put = await menu.PutAsJsonAsync($"/stub/cart/{key}?customerName={Uri.EscapeDataString(who)}&customerPhone=1198{Random.Shared.Next(1000000, 9999999)}",
                new UpdateCartRequest { Products = [new UpdateCartProductRequest { ProductId = product.Id, Quantity = quantity }] });
            Assert.True(put.IsSuccessStatusCode);
        }
        Assert.True((await menu.PostAsJsonAsync($"/stub/cart/{kept}/checkout", new CheckoutRequest(kept, "Ana " + suffix))).IsSuccessStatusCode);

        using var context = app.Render();
        IRenderedComponent<IComponent> page = context.Render<CartReport>();
        page.WaitForAssertion(() => Assert.Contains("Bia " + suffix, page.Markup), Wait);
        var stats = page.FindAll(".pn-stat-value").Select(v => v.TextContent).ToList();
        // The first three stats are created, converted and abandoned = created − converted. For
        // example, a snapshot of 10 and 4 becomes 12, 5 and 7.
        Assert.Equal([(created + 2).ToString(), (converted + 1).ToString(), (created + 2 - converted - 1).ToString()], stats[..3]);
        var ana = page.FindAll(".pn-item").Single(i => i.TextContent.Contains("Ana " + suffix)).TextContent;
        Assert.Contains("Convertido", ana);
        Assert.Contains("2 itens", ana);
        Assert.Contains($"R$ {36m:N2}", ana);
        Assert.Contains("Abandonado", page.FindAll(".pn-item").Single(i => i.TextContent.Contains("Bia " + suffix)).TextContent);

        await Button(page, "PDF").ClickAsync(new());
        var pdf = await CashRegisterTests.PdfTextAsync("carrinhos.pdf");
        Assert.Contains("Ana " + suffix, pdf);
        Assert.Contains("ConvertidoR$ 36,00", pdf);
    }

    [Fact]
    public async Task HomeShowsTodayAndFollowsNewOrders()
    {
        var services = app.Services;
        await EnsureRegisterOpenAsync();
        var product = await Sale.ProductAsync(services, "Coxinha " + Suffix(), 7);

        using var context = app.Render();
        IRenderedComponent<IComponent> page = context.Render<RalriVan.Components.Pages.Home.Home>();
        page.WaitForAssertion(() => Assert.Contains("Faturamento", page.Markup), Wait);
        // Finds a stat card by its exact label text and returns its value text.
        string Stat(string label) => page.FindAll(".pn-stat").First(s => s.QuerySelector(".pn-stat-label")!.TextContent == label)
            .QuerySelector(".pn-stat-value")!.TextContent;
        Assert.Equal("Aberto", Stat("Caixa"));
        var orders = int.Parse(Stat("Pedidos"));
        // Drops the leading "R$ " (three characters) and parses the rest with the Brazilian
        // culture's comma decimal.
        var total = decimal.Parse(Stat("Faturamento")[3..], RalriVan.Shared.Rules.BrazilCulture.Value);
        // The stat reads like "N pedidos"; only the number before the space is kept.
        var active = int.Parse(Stat("Em andamento").Split(' ')[0]);

        // A new order reaches the dashboard through the hub, without touching the page.
        await Sale.OrderAsync(services, product, 3);
        // The order (3 × 7 = 21) is created through the service, not the page, so the update must
        // arrive by push. Hence the longer 15-second wait.
        page.WaitForAssertion(() => Assert.Equal((orders + 1).ToString(), Stat("Pedidos")), TimeSpan.FromSeconds(15));
        Assert.Equal("R$ " + (total + 21).ToString("N2", RalriVan.Shared.Rules.BrazilCulture.Value), Stat("Faturamento"));
        Assert.Equal($"{active + 1} pedidos", Stat("Em andamento"));
    }

    [Fact]
    public async Task StockReportShowsBalancesAndLossesFromTheMovements()
    {
        var stock = app.Services.GetRequiredService<IStockService>();
        var name = "Farinha " + Guid.NewGuid().ToString("N")[..6];
        var item = (await stock.CreateItemAsync(new CreateStockItemRequest(name, StockUnit.Kilogram, 5, 4, 10))).Data!;
        Assert.True((await stock.RegisterAsync(new StockEntryRequest(item.Id, StockMovementType.Purchase, 8))).Success);
        Assert.True((await stock.RegisterAsync(new StockEntryRequest(item.Id, StockMovementType.Loss, 2))).Success);
        // Counted 15 where 16 was expected.
        Assert.True((await stock.RegisterAsync(new StockEntryRequest(item.Id, StockMovementType.Adjustment, 15))).Success);

        using var context = app.Render();
        IRenderedComponent<IComponent> page = context.Render<StockReport>();
        page.WaitForAssertion(() => Assert.Contains(page.FindAll(".pn-item"), i => i.TextContent.Contains(name)), Wait);
        var line = page.FindAll(".pn-item").Single(i => i.TextContent.Contains(name)).TextContent;
        // Purchase, loss and adjustment totals as the report derives them from the three movements
        // registered above.
        Assert.Contains("Entradas 8 kg · Perdas 2 kg · Ajustes +9 kg", line);
        Assert.Contains("15 kg", line);
        // C2 uses the current culture here, while the PDF line below expects "R$ 60,00".
        Assert.Contains(60m.ToString("C2"), line);

        await Button(page, "PDF").ClickAsync(new());
        var pdf = await CashRegisterTests.PdfTextAsync("relatorio-de-estoque.pdf");
        // Balance, purchased, consumed, lost, adjusted, value.
        Assert.Contains(name + "15 kg" + "8" + "0" + "2" + "9" + "R$ 60,00", pdf);

        // A period that ends before it starts is refused, and the page says it could not load.
        var dates = page.FindAll("input[type=date]");
        // Start today and end three days earlier. Unlike the sales page, the failure is checked in
        // the markup, not a toast.
        await dates[0].ChangeAsync(new ChangeEventArgs { Value = DateTime.Today.ToString("yyyy-MM-dd") });
        await page.FindAll("input[type=date]")[1].ChangeAsync(new ChangeEventArgs { Value = DateTime.Today.AddDays(-3).ToString("yyyy-MM-dd") });
        await Button(page, "Filtrar").ClickAsync(new());
        page.WaitForAssertion(() => Assert.Contains("Não foi possível carregar o relatório.", page.Markup), Wait);
    }
}

/// <summary>Sales made as the order screens make them: a category and product, an order, a payment.</summary>
internal static class Sale
{
    /// <summary>
    /// Each product gets its own new category named after it, so the quick search can show that
    /// category as a hint.
    /// </summary>
    public static async Task<ProductResponse> ProductAsync(IServiceProvider services, string name, decimal price)
    {
        var category = await services.GetRequiredService<ICategoryService>().CreateAsync(new CreateCategoryRequest("Cat " + name));
        var product = await services.GetRequiredService<IProductService>().CreateAsync(
            new CreateProductRequest(name, "", price, null!, category.Data!.Id, []), null);
        Assert.True(product.Success, product.ErrorMessage);
        return product.Data!;
    }

    /// <summary>
    /// A counter order with a single product line. The discount and customer name are optional and
    /// passed through unchanged.
    /// </summary>
    public static async Task<OrderResponse> OrderAsync(IServiceProvider services, ProductResponse product, decimal quantity,
        decimal? discount = null, string? customer = null)
    {
        var order = await services.GetRequiredService<IOrderService>().CreateAsync(new CreateOrderRequest(
            customer, null, null, null, null, discount, null, OrderSource.Counter,
            [new CreateOrderProductRequest(product.Id, quantity, [])]));
        Assert.True(order.Success, order.ErrorMessage);
        return order.Data!;
    }

    /// <summary>
    /// Returns the new payment's id; callers here only need the payment to exist.
    /// </summary>
    public static async Task<Guid> PayAsync(IServiceProvider services, OrderResponse order, PaymentMethod method, decimal amount)
    {
        var paid = await services.GetRequiredService<IPaymentService>().CreateAsync(new CreatePaymentRequest(order.Id, method, amount));
        Assert.True(paid.Success, paid.ErrorMessage);
        return paid.Data!.PaymentId;
    }
}
