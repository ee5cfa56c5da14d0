/*
 * Covers stock: items and their purchase, loss and count movements through the StockItems and
 * StockMovements pages, and how StockService and OrderService take recipe ingredients out of stock
 * in each stock mode. Every item name carries _tag, and lookups by name match the tagged name.
 * Balances are read back from GetItemsAsync, movements from paged SearchMovementsAsync. The recipe
 * test changes the server's stock mode and sets it back to Disabled in a finally block, so later
 * tests see the mode off whatever failed.
 */
using Bunit;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.DependencyInjection;
using RalriVan.Components.Pages.Stock;
using RalriVan.Services.Auth.Interfaces;
using RalriVan.Services.Notification.Interfaces;
using RalriVan.Services.Order.Interfaces;
using RalriVan.Services.Stock.Interfaces;
using RalriVan.Shared.Enums;
using RalriVan.Shared.Models.Auth;
using RalriVan.Shared.Models.Stock;
using IElement = AngleSharp.Dom.IElement;

namespace RalriVan.Tests.Jobs;

/// <summary>
/// Stock items and movements and the stock mode with recipes that orders consume,
/// through the stock pages and the app's StockService/OrderService against DegustApi, which works
/// every balance out from the movements.
/// </summary>
[Collection(AppCollection.Name)]
public class StockTests(AppFixture fixture) : JobTest(fixture)
{
    /// <summary>
    /// Resolved from the app's root services on each access.
    /// </summary>
    private IStockService Stock => app.Services.GetRequiredService<IStockService>();

    /// <summary>
    /// Finds buttons inside a CSS scope and takes the last one whose trimmed text matches. An empty
    /// scope gives the selector " button", which searches the whole page. Last throws when no
    /// button matches, which fails the test at once.
    /// </summary>
    private static IElement Button(IRenderedComponent<IComponent> page, string scope, string text) =>
        page.FindAll(scope + " button").Last(b => b.TextContent.Trim() == text);

    /// <summary>
    /// Creates an item through the service with _tag added to its name and returns Data with the
    /// null-forgiving operator, so this helper assumes the create succeeded.
    /// </summary>
    private async Task<StockItemResponse> ItemAsync(string name, StockUnit unit, decimal minimum, decimal initial) =>
        (await Stock.CreateItemAsync(new(name + " " + _tag, unit, minimum, 1m, initial))).Data!;

    [Fact]
    public async Task ItemsPageTakesPurchaseLossAndCountAndTheMovementsAddUp()
    {
        using var context = app.Render();
        IRenderedComponent<IComponent> page = context.Render<StockItems>();
        page.WaitForAssertion(() => Assert.Contains("Novo insumo", page.Markup), Wait);

        // Saving the empty dialog first checks that a missing name is refused with a toast before
        // anything is filled in.
        await Button(page, "", "Novo insumo").ClickAsync(new());
        await Button(page, ".e-dialog", "Salvar").ClickAsync(new());
        Assert.Contains("O nome do insumo é obrigatório.", _toasts);
        await TypeAsync(page.Find(".e-dialog input.e-textbox"), "Farinha " + _tag);
        // The three numeric boxes get 2, 5 and 10; the balance checked later, 10 + 5 − 3, shows
        // the third box is the starting quantity.
        var numbers = page.FindAll(".e-dialog input.e-numerictextbox");
        await TypeAsync(numbers[0], "2");
        await TypeAsync(page.FindAll(".e-dialog input.e-numerictextbox")[1], "5");
        await TypeAsync(page.FindAll(".e-dialog input.e-numerictextbox")[2], "10");
        await Button(page, ".e-dialog", "Salvar").ClickAsync(new());
        // Looks the row up again on every call because the list re-renders after each movement;
        // Single fails if the tagged name matches no row or more than one.
        IElement Row() => page.FindAll(".pn-item").Single(r => r.TextContent.Contains("Farinha " + _tag));
        page.WaitForAssertion(() => Row(), Wait);

        await Row().QuerySelectorAll("button").Single(b => b.TextContent.Trim() == "Entrada").ClickAsync(new());
        // A purchase of 5 with 6 in the second box; the row later shows that 6 as "R$ 6,00 / un".
        await TypeAsync(page.FindAll(".e-dialog input.e-numerictextbox")[0], "5");
        await TypeAsync(page.FindAll(".e-dialog input.e-numerictextbox")[1], "6");
        await Button(page, ".e-dialog", "Lançar").ClickAsync(new());
        page.WaitForAssertion(() => Assert.Contains("Entrada lançada: +5 un.", _toasts), Wait);
        await Row().QuerySelectorAll("button").Single(b => b.TextContent.Trim() == "Perda").ClickAsync(new());
        await TypeAsync(page.FindAll(".e-dialog input.e-numerictextbox")[0], "3");
        await Button(page, ".e-dialog", "Lançar").ClickAsync(new());
        page.WaitForAssertion(() => Assert.Contains("Perda lançada: −3 un.", _toasts), Wait);

        // Counted 11 on a balance of 10 + 5 − 3: the count is kept as its difference.
        await TypeAsync(Row().QuerySelector("input[aria-label='Saldo']")!, "11");
        page.WaitForAssertion(() => Assert.Contains("Contagem lançada: −1 un.", _toasts), Wait);
        page.WaitForAssertion(() => Assert.Equal("11", Row().QuerySelector("input[aria-label='Saldo']")!.GetAttribute("value")), Wait);
        Assert.Contains("R$ 6,00 / un", Row().TextContent);

        var item = (await Stock.GetItemsAsync()).Single(i => i.Name == "Farinha " + _tag);
        // Four movements (starting balance, purchase, loss, count) at a page size of 3 give
        // TotalCount 4 and TotalPages 2. Page 1 holds the newest three, newest first, and page 2
        // holds only the "Saldo inicial" entry.
        var firstPage = await Stock.SearchMovementsAsync(new(1, 3, item.Id));
        Assert.Equal((4, 2), (firstPage.TotalCount, firstPage.TotalPages));
        Assert.Equal([StockMovementType.Adjustment, StockMovementType.Loss, StockMovementType.Purchase], firstPage.Items.Select(m => m.Type));
        Assert.Equal([-1m, -3m, 5m], firstPage.Items.Select(m => m.Quantity));
        Assert.Equal("Saldo inicial", (await Stock.SearchMovementsAsync(new(2, 3, item.Id))).Items.Single().Note);
        // The type filter narrows the same item's movements to the single loss.
        Assert.Single((await Stock.SearchMovementsAsync(new(1, 10, item.Id, StockMovementType.Loss))).Items);

        IRenderedComponent<IComponent> movements = context.Render<StockMovements>();
        // The movements page must list all four movements of this item as table rows.
        movements.WaitForAssertion(() => Assert.Equal(4, movements.FindAll("tr").Count(r => r.TextContent.Contains("Farinha " + _tag))), Wait);
    }

    [Fact]
    public async Task OrdersTakeTheRecipesAndTheModeDecidesWhenStockRunsOut()
    {
        // Starts with bread 5 (minimum 2), cheese 1 kg (minimum 0.2) and bacon 1 kg. A burger
        // takes 1 bread and 0.25 kg cheese, and the bacon option takes 0.1 kg bacon.
        var catalog = await OrderCatalog.CreateAsync(app.Services);
        var bread = await ItemAsync("Pão", StockUnit.Unit, 2, 5);
        var cheese = await ItemAsync("Queijo", StockUnit.Kilogram, 0.2m, 1);
        var bacon = await ItemAsync("Bacon", StockUnit.Kilogram, 0, 1);
        Assert.True((await Stock.SaveProductStockAsync(catalog.Burger.Id, new([new(bread.Id, 1), new(cheese.Id, 0.25m)], false))).Success);
        Assert.True((await Stock.SaveOptionRecipeAsync(catalog.Bacon.Id, new([new(bacon.Id, 0.1m)]))).Success);
        Assert.Equal(["Pão " + _tag, "Queijo " + _tag], (await Stock.GetProductStockAsync(catalog.Burger.Id))!.Recipe.Select(r => r.StockItemName));

        using var context = app.Render();
        IRenderedComponent<IComponent> settings = context.Render<StockSettings>();
        var orders = app.Services.GetRequiredService<IOrderService>();
        try
        {
            settings.WaitForElement("button.ss-option", Wait);
            await settings.FindAll("button.ss-option").Single(b => b.TextContent.Contains("Bloquear venda")).ClickAsync(new());
            settings.WaitForAssertion(() => Assert.Contains("Estoque: Bloquear venda.", _toasts), Wait);

            // Six burgers need six breads; five are in stock.
            var refused = await orders.CreateAsync(catalog.Counter(catalog.Line(catalog.Burger, 6)));
            Assert.False(refused.Success);
            Assert.Contains("Sem estoque: Pão " + _tag, refused.ErrorMessage);

            // Two burgers with bacon take 2 bread, 0.5 kg cheese and 0.2 kg bacon: 5→3, 1→0.5,
            // 1→0.8.
            var sold = (await orders.CreateAsync(catalog.Counter(catalog.Line(catalog.Burger, 2, withBacon: true)))).Data!;
            Assert.Equal([3m, 0.5m, 0.8m], await BalancesAsync(bread, cheese, bacon));

            await settings.FindAll("button.ss-option").Single(b => b.TextContent.Contains("Só avisar")).ClickAsync(new());
            settings.WaitForAssertion(() => Assert.Contains("Estoque: Só avisar.", _toasts), Wait);
            // In warn mode two more burgers go through and bring bread to 1 and cheese to 0; both
            // are named in StockWarnings, and bacon is left at 0.8 because this order has no
            // bacon.
            var warned = (await orders.CreateAsync(catalog.Counter(catalog.Line(catalog.Burger, 2)))).Data!;
            Assert.Equal(["Pão " + _tag, "Queijo " + _tag], warned.StockWarnings!.Select(w => w.Name));
            Assert.Equal([1m, 0m, 0.8m], await BalancesAsync(bread, cheese, bacon));

            // A cancelled order gives back what it took.
            Assert.True((await orders.UpdateStatusAsync(sold.Id, OrderStatus.Cancelled, null, "Cliente desistiu")).Success);
            // Cancelling the first order puts back 2 bread, 0.5 cheese and 0.2 bacon, so the
            // balances come back to 3, 0.5 and 1.
            Assert.Equal([3m, 0.5m, 1m], await BalancesAsync(bread, cheese, bacon));
            var sale = (await Stock.SearchMovementsAsync(new(1, 10, bacon.Id, StockMovementType.Sale))).Items.Single();
            // The cancelled order's bacon sale is still the only Sale movement, with −0.2 and the
            // order number, so the give-back is recorded apart from it.
            Assert.Equal((-0.2m, sold.OrderNumber), (sale.Quantity, sale.OrderNumber));
        }
        finally
        {
            // Runs even when an assertion above fails, so the Block/Warn mode chosen on the
            // settings page does not carry over to other tests.
            Assert.True((await Stock.SaveSettingsAsync(new(StockMode.Disabled))).Success);
        }
    }

    [Fact]
    public async Task MovesAndRecipesThatMakeNoSenseAreRefused()
    {
        var item = await ItemAsync("Óleo", StockUnit.Liter, 1, 4);
        // Returns only the refusal text; the item starts at 4 L, which is why a count of 4 is
        // refused as equal to the balance.
        async Task<string?> Refusal(StockMovementType type, decimal quantity) =>
            (await Stock.RegisterAsync(new(item.Id, type, quantity))).ErrorMessage;

        Assert.Equal("A quantidade deve ser maior que zero.", await Refusal(StockMovementType.Loss, 0));
        Assert.Equal("A contagem não pode ser negativa.", await Refusal(StockMovementType.Adjustment, -1));
        Assert.Equal("A contagem é igual ao saldo atual. Nada para ajustar.", await Refusal(StockMovementType.Adjustment, 4));
        // A Sale is refused when posted by hand; per the message, only purchase, count and loss
        // can be posted directly.
        Assert.Equal("Use entrada, contagem ou perda.", await Refusal(StockMovementType.Sale, 1));
        Assert.Equal("Insumo não encontrado.", (await Stock.RegisterAsync(new(Guid.NewGuid(), StockMovementType.Purchase, 1))).ErrorMessage);

        var catalog = await OrderCatalog.CreateAsync(app.Services);
        Assert.Equal($"O insumo Óleo {_tag} aparece duas vezes na ficha técnica.",
            (await Stock.SaveOptionRecipeAsync(catalog.Bacon.Id, new([new(item.Id, 1), new(item.Id, 2)]))).ErrorMessage);
        Assert.Equal("A quantidade de cada insumo na ficha técnica deve ser maior que zero.",
            (await Stock.SaveProductStockAsync(catalog.Burger.Id, new([new(item.Id, 0)], false))).ErrorMessage);

        // Control by unit makes the product its own stock item.
        Assert.True((await Stock.SaveProductStockAsync(catalog.Soda.Id, new([], true))).Data!.TrackResale);
        var resale = (await Stock.GetItemsAsync()).Single(i => i.ProductId == catalog.Soda.Id);
        // The resale item takes the product's own name, without _tag, and starts at a balance of
        // 0.
        Assert.Equal((catalog.Soda.Name, 0m), (resale.Name, resale.Quantity));
    }

    /// <summary>
    /// Makes one GetItemsAsync call and returns the balances in the order the items were passed;
    /// Single throws if an item is missing from the list.
    /// </summary>
    private async Task<decimal[]> BalancesAsync(params StockItemResponse[] items)
    {
        var all = await Stock.GetItemsAsync();
        return [.. items.Select(i => all.Single(a => a.Id == i.Id).Quantity)];
    }
}
