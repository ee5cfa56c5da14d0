/*
 * Builds the fixtures the order tests share, then exercises order taking, pricing, editing and
 * history. OrderCatalog.CreateAsync uses the app's services to make a category, a bacon item in a
 * side-dish group, a burger, a soda, a city with a neighborhood and a table. All are named with
 * one short random tag, so each test finds its own records on the shared server. Line and Counter
 * then build order requests from them. OrderTests covers the new-order form on OrderManager,
 * server pricing with options, promotions, freight and discounts, table holding, edits that keep
 * saved lines, and the history page and paged search.
 */
using Bunit;
using Bunit.Rendering;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.DependencyInjection;
using RalriVan.Components.Pages.Orders;
using RalriVan.Services.Auth.Interfaces;
using RalriVan.Services.Category.Interfaces;
using RalriVan.Services.City.Interfaces;
using RalriVan.Services.Item.Interfaces;
using RalriVan.Services.Neighborhood.Interfaces;
using RalriVan.Services.Notification.Interfaces;
using RalriVan.Services.Offline;
using RalriVan.Services.Order.Interfaces;
using RalriVan.Services.Product.Interfaces;
using RalriVan.Services.Promotion.Interfaces;
using RalriVan.Services.SideDish.Interfaces;
using RalriVan.Services.Table.Interfaces;
using RalriVan.Shared.Enums;
using RalriVan.Shared.Models.Auth;
using RalriVan.Shared.Models.Item;
using RalriVan.Shared.Models.Neighborhood;
using RalriVan.Shared.Models.Order;
using RalriVan.Shared.Models.OrderProduct;
using RalriVan.Shared.Models.Product;
using RalriVan.Shared.Models.SideDish;
using RalriVan.Shared.Models.Table;
using IElement = AngleSharp.Dom.IElement;

namespace RalriVan.Tests.Jobs;

/// <summary>
/// What the order jobs sell and where, made through the app's own services with names of their own
/// (the server is shared): a burger (kitchen) with an optional bacon, a soda (no kitchen), a free
/// table and a neighborhood with its own delivery fee.
/// </summary>
internal sealed record OrderCatalog(ProductResponse Burger, ProductResponse Soda, ItemResponse Bacon, Guid BaconGroup,
    TableResponse Table, NeighborhoodResponse Neighborhood, string Tag)
{
    /// <summary>
    /// Creates in dependency order: the item before its group, the group and category before the
    /// burger, and the city before its neighborhood.
    /// </summary>
    public static async Task<OrderCatalog> CreateAsync(IServiceProvider services)
    {
        // Six hex digits from a Guid in N format (32 digits, no hyphens). The tag goes into every
        // name and into Counter's customer name.
        var tag = Guid.NewGuid().ToString("N")[..6];
        var category = (await services.GetRequiredService<ICategoryService>().CreateAsync(new("Lanches " + tag))).Data!;
        var bacon = (await services.GetRequiredService<IItemService>().CreateAsync(new("Bacon " + tag, 4m))).Data!;
        // Group with bacon as its only choice. The refusal checked in
        // LinesArePricedWithOptionsAndPromotionsAndTheTableIsHeld shows it takes at most one.
        var group = (await services.GetRequiredService<ISideDishService>().CreateAsync(new("Adicionais " + tag, 0, 1, [bacon.Id]))).Data!;
        var products = services.GetRequiredService<IProductService>();
        // Burger at 20,00 with the bacon group attached.
        var burger = (await products.CreateAsync(new("Burger " + tag, "", 20m, null!, category.Id, [group.Id]), null!)).Data!;
        // Soda at 6,00 with SendToKitchen false, so it never reaches the kitchen board.
        var soda = (await products.CreateAsync(new("Refri " + tag, "", 6m, null!, category.Id, [], SendToKitchen: false), null!)).Data!;
        var city = (await services.GetRequiredService<ICityService>().CreateAsync(new("Cidade " + tag, "SP"))).Data!;
        // The neighborhood's delivery fee is 7,00.
        var neighborhood = (await services.GetRequiredService<INeighborhoodService>().CreateAsync(new("Bairro " + tag, city.Id, 7m))).Data!;
        // Random.Next excludes its upper bound, so the table number falls between 1000 and 999998.
        var table = (await services.GetRequiredService<ITableService>().CreateAsync(new(Random.Shared.Next(1000, 999999)))).Data!;
        return new(burger, soda, bacon, group.Id, table, neighborhood, tag);
    }

    /// <summary>
    /// With withBacon, the line carries one choice of bacon from the catalog's group; otherwise it
    /// has no options.
    /// </summary>
    public CreateOrderProductRequest Line(ProductResponse product, decimal quantity, bool withBacon = false) =>
        new(product.Id, quantity, withBacon ? [new OptionChoice(BaconGroup, Bacon.Id)] : []);

    /// <summary>
    /// Counter order for "Cliente " plus the tag, with every optional field null. Tests add a
    /// table, phone or discount with a with expression.
    /// </summary>
    public CreateOrderRequest Counter(params CreateOrderProductRequest[] lines) =>
        new("Cliente " + Tag, null, null, null, null, null, null, OrderSource.Counter, [.. lines]);
}

/// <summary>Taking and editing orders and the order history, through the pages and the app's OrderService.</summary>
[Collection(AppCollection.Name)]
public class OrderTests(AppFixture fixture) : JobTest(fixture)
{
    public override async Task InitializeAsync()
    {
        await base.InitializeAsync();
        await OnlineAsync();
    }

    private IOrderService Orders => app.Services.GetRequiredService<IOrderService>();

    /// <summary>
    /// Finds the form group whose label starts with the given text; Last takes the final match when
    /// several labels share that start.
    /// </summary>
    internal static IElement Field(IRenderedComponent<IComponent> page, string label) =>
        page.FindAll(".form-group").Last(g => g.QuerySelector("label")?.TextContent.Trim().StartsWith(label) == true);

    [Fact]
    public async Task DeliveryOrderTakenOnTheBoardIsPricedByTheServer()
    {
        var c = await OrderCatalog.CreateAsync(app.Services);
        using var context = app.Render();
        IRenderedComponent<IComponent> page = context.Render<OrderManager>();
        page.WaitForAssertion(() => Assert.NotNull(page.Find("#kanban-board")), Wait);
        await Click(() => page.Find("button.om-new"));
        page.WaitForAssertion(() => Assert.Contains("Novo Pedido", page.Markup), Wait);

        await Click(() => Button(page, "Delivery"));
        await Click(() => Button(page, "Selecionar produto"));
        // Two clicks on the soda card give a quantity of 2.
        for (var i = 0; i < 2; i++)
            await Click(() => page.FindAll(".pp-card").First(e => e.TextContent.Contains(c.Soda.Name)));
        // Forgotten name: the form says so and sends nothing.
        await Click(() => Button(page, "Finalizar Pedido"));
        // Checked at once, without waiting, since the name check happens on the click itself and
        // nothing is sent.
        Assert.Contains("Informe o nome do cliente.", _toasts);

        await Field(page, "Nome do Cliente").QuerySelector("input")!.ChangeAsync(new ChangeEventArgs { Value = "Cliente " + c.Tag });
        await Field(page, "Telefone").QuerySelector("input")!.ChangeAsync(new ChangeEventArgs { Value = "11987654321" });
        await Field(page, "Endereço de Entrega").QuerySelector("textarea")!.ChangeAsync(new ChangeEventArgs { Value = "Rua " + c.Tag });
        await Field(page, "Número").QuerySelector("input")!.ChangeAsync(new ChangeEventArgs { Value = "12" });
        // Opens the Bairro dropdown through its .e-ddl-value and picks this test's neighborhood;
        // the payment dropdown below is handled the same way.
        await Click(() => Field(page, "Bairro").QuerySelector(".e-ddl-value")!);
        await Click(() => page.FindAll(".e-list-item").First(e => e.TextContent.Contains(c.Neighborhood.Name)));
        await Click(() => Field(page, "Pagamento na entrega").QuerySelector(".e-ddl-value")!);
        await Click(() => page.FindAll(".e-list-item").First(e => e.TextContent.Trim() == "Dinheiro"));
        await Field(page, "Troco para").QuerySelector("input")!.ChangeAsync(new ChangeEventArgs { Value = "50" });
        await Click(() => Button(page, "Finalizar Pedido"));
        page.WaitForAssertion(() => Assert.Contains("Pedido criado com sucesso!", _toasts), Wait);

        // 2 × 6,00 + the neighborhood's 7,00; paid on delivery in cash, change for 50.
        var order = app.Store.Read(s => s.Orders.Single(o => o.CustomerName == "Cliente " + c.Tag).ToResponse(s));
        Assert.Equal((12m, 7m, 19m), (order.SubTotal, order.Freight, order.TotalAmount));
        Assert.Equal(("Rua " + c.Tag, "12", c.Neighborhood.Id, "11987654321"), (order.DeliveryAddress, order.DeliveryNumber, order.Neighborhood!.Id, order.Customer!.Phone));
        // A single pending cash payment for the whole 19,00.
        var payment = Assert.Single(order.Payments);
        Assert.Equal((PaymentMethod.Cash, 19m, PaymentStatus.Pending, (decimal?)50m), (payment.Method, payment.Amount, payment.Status, payment.ChangeFor));
        // The board's card shows the same 19,00 total.
        page.WaitForAssertion(() => Assert.Contains(page.FindAll(".om-card"), e => e.TextContent.Contains("Cliente " + c.Tag) && e.TextContent.Contains("R$ " + 19m.ToString("N2"))), Wait);
    }

    [Fact]
    public async Task LinesArePricedWithOptionsAndPromotionsAndTheTableIsHeld()
    {
        var c = await OrderCatalog.CreateAsync(app.Services);
        // 10% off the burger on the Table channel; the order below has a TableId, so the promotion
        // applies.
        Assert.True((await app.Services.GetRequiredService<IPromotionService>().CreateAsync(new("Promo " + c.Tag, PromotionKind.Percent, 10m,
            PromotionChannel.Table, [], null, null, null, null, [c.Burger.Id], []))).Success);

        var created = await Orders.CreateAsync(c.Counter(c.Line(c.Burger, 2, withBacon: true), c.Line(c.Soda, 1)) with { TableId = c.Table.Id });
        Assert.True(created.Success, created.ErrorMessage);
        var order = created.Data!;
        // (20 + 4 bacon) − 10% = 21,60 a unit; the soda has no promotion; a table pays no freight.
        var burger = order.OrderProducts!.Single(l => l.Product.Id == c.Burger.Id);
        // Price 24 is the burger with bacon. UnitDiscount is 10% of it, 2,40, which leaves 21,60.
        Assert.Equal((24m, 2.40m, "Promo " + c.Tag), (burger.Price, burger.UnitDiscount, burger.PromotionName));
        // Subtotal 2 × 21,60 + 6,00 = 49,20. Freight is null for a table order and there is no
        // discount, so the total equals the subtotal.
        Assert.Equal((49.20m, (decimal?)null, 49.20m, OrderStatus.Pending), (order.SubTotal, order.Freight, order.TotalAmount, order.Status));
        Assert.True(order.OrderNumber > 0);
        // Creating the order marks the table Occupied, which makes the next request on it fail.
        Assert.Equal(TableStatus.Occupied, order.Table!.Status);

        // The table is taken now: refused with its code, which the form uses to reload the tables.
        var refused = await Orders.CreateAsync(c.Counter(c.Line(c.Soda, 1)) with { TableId = c.Table.Id });
        Assert.Equal(("mesa_indisponivel", "Esta mesa não está disponível no momento."), (refused.ErrorCode, refused.ErrorMessage));

        // Two bacons where the group takes one, and no products at all, are refused with the reason.
        var twoBacons = c.Counter(c.Line(c.Burger, 1) with { Items = [new(c.BaconGroup, c.Bacon.Id), new(c.BaconGroup, c.Bacon.Id)] });
        Assert.Equal("Escolha no máximo 1 em Adicionais " + c.Tag + ".", (await Orders.CreateAsync(twoBacons)).ErrorMessage);
        // An order with no lines is refused before any pricing.
        Assert.Equal("O pedido deve conter pelo menos um item.", (await Orders.CreateAsync(c.Counter())).ErrorMessage);
    }

    [Fact]
    public async Task EditKeepsSavedLinesPricesNewOnesAndRenamesTheCustomer()
    {
        var c = await OrderCatalog.CreateAsync(app.Services);
        // A 5,00 discount on one burger; the edit below keeps it.
        var order = (await Orders.CreateAsync(c.Counter(c.Line(c.Burger, 1)) with { Discount = 5m })).Data!;
        var line = order.OrderProducts!.Single();

        // The burger line is sent with its saved id and quantity 3. The soda carries a fresh Guid,
        // so it becomes a new line.
        var edited = await Orders.UpdateAsync(order.Id, new UpdateOrderRequest(
            CustomerName: "Outro " + c.Tag, CustomerPhone: "(11) 91234-5678",
            Products: [new(c.Burger.Id, 3, [], null, line.Id), new(c.Soda.Id, 2, [], null, Guid.NewGuid())]));
        Assert.True(edited.Success, edited.ErrorMessage);
        var after = edited.Data!;
        // The saved burger line keeps its id through the edit.
        Assert.Equal(line.Id, after.OrderProducts!.Single(l => l.Product.Id == c.Burger.Id).Id);
        // 3 × 20 + 2 × 6 − the 5,00 discount kept.
        Assert.Equal((72m, (decimal?)5m, 67m), (after.SubTotal, after.Discount, after.TotalAmount));
        // The formatted phone is stored as digits only: "(11) 91234-5678" becomes 11912345678.
        Assert.Equal(("Outro " + c.Tag, "11912345678"), (after.CustomerName, after.Customer!.Phone));
    }

    [Fact]
    public async Task HistoryFindsOrdersByTermAndPaymentAndPages()
    {
        var c = await OrderCatalog.CreateAsync(app.Services);
        var numbers = new List<int>();
        // Three orders of 1, 2 and 3 sodas, all for the same tagged customer.
        for (var i = 0; i < 3; i++)
            numbers.Add((await Orders.CreateAsync(c.Counter(c.Line(c.Soda, i + 1)))).Data!.OrderNumber);

        using var context = app.Render();
        IRenderedComponent<IComponent> page = context.Render<Orders>();
        page.WaitForAssertion(() => Assert.NotEmpty(page.FindAll(".search-input input")), Wait);
        await page.Find(".search-input input").InputAsync(new ChangeEventArgs { Value = "Cliente " + c.Tag });
        // All three tagged orders are listed after typing the customer name into the search box.
        page.WaitForAssertion(() => Assert.Equal(3, page.FindAll(".orders-list > article").Count(e => e.TextContent.Contains("Cliente " + c.Tag))), Wait);

        // 3 pending matches at 2 per page: page 2 holds only the third, so TotalPages is 2 and
        // Items has 1.
        var paged = await Orders.GetAllAsync(2, 2, new OrderFilterRequest(SearchTerm: "Cliente " + c.Tag, Payment: "Pending"));
        Assert.Equal((3, 2, 2, 1), (paged!.TotalCount, paged.TotalPages, paged.CurrentPage, paged.Items.Count));
        // None of these orders is paid, so filtering by Paid finds none.
        Assert.Equal(0, (await Orders.GetAllAsync(1, 10, new OrderFilterRequest(SearchTerm: "Cliente " + c.Tag, Payment: "Paid")))!.TotalCount);
        // Searching "#" plus an order number finds exactly that order.
        Assert.Equal(numbers[1], Assert.Single((await Orders.GetAllAsync(1, 10, new OrderFilterRequest(SearchTerm: "#" + numbers[1])))!.Items).OrderNumber);
    }
}
