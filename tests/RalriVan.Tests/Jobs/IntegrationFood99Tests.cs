/*
 * Tests the 99Food page and the app's Food99ApiService on the shared test server. A /stub call
 * turns the link on in InitializeAsync and off again in DisposeAsync. The store test walks the
 * store through closed, open, paused and busy states by clicking the page, and reads results from
 * its status label, its alert and _toasts. The menu test clears the opening hours, saves a 20%
 * margin with whole-real rounding, creates five products in a new category, sends the menu and
 * checks the prices stored in app.Store. The opening hours are put back in finally.
 */
using System.Net.Http.Json;
using IElement = AngleSharp.Dom.IElement;
using Bunit;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.DependencyInjection;
using RalriVan.Components.Pages.Food99;
using RalriVan.Services.Auth.Interfaces;
using RalriVan.Services.Category.Interfaces;
using RalriVan.Services.Config.Interfaces;
using RalriVan.Services.Food99.Interfaces;
using RalriVan.Services.Notification.Interfaces;
using RalriVan.Services.Product.Interfaces;
using RalriVan.Shared.Constants;
using RalriVan.Shared.Enums;
using RalriVan.Shared.Models.Auth;
using RalriVan.Shared.Models.Category;
using RalriVan.Shared.Models.Company;
using RalriVan.Shared.Models.Food99;
using RalriVan.Shared.Models.Product;
using RalriVan.Shared.Rules;

namespace RalriVan.Tests.Jobs;

/// <summary>
/// The 99Food page through the app's Food99ApiService: the store's state, busy mode and
/// confirm method, the margins and the menu sent (the link is made by a /stub call, as support would).
/// </summary>
[Collection(AppCollection.Name)]
public class IntegrationFood99Tests(AppFixture fixture) : JobTest(fixture)
{
    private IFood99ApiService Food99 => app.Services.GetRequiredService<IFood99ApiService>();

    public override async Task InitializeAsync()
    {
        // The base setup runs before the link is enabled.
        await base.InitializeAsync();
        (await StubAsync("/stub/food99/connection", new { enabled = true })).EnsureSuccessStatusCode();
    }

    public override async Task DisposeAsync()
    {
        (await StubAsync("/stub/food99/connection", new { enabled = false })).EnsureSuccessStatusCode();
        // The link is turned off before the base teardown runs.
        await base.DisposeAsync();
    }

    [Fact]
    public async Task StoreOpensPausesGoesBusyAndTakesTheConfirmMethod()
    {
        using var context = app.Render();
        IRenderedComponent<IComponent> page = context.Render<Food99Page>();
        page.WaitForAssertion(() => Assert.Contains("Configuração", page.Markup), Wait);
        // The server is shared, so the store may start in any state. It is closed first so the
        // rest of the test starts from Fechada.
        if ((await Food99.GetStoreAsync()).Data!.State != Food99StoreState.Closed)
        {
            await Button(page, "Fechar").ClickAsync(new());
            page.WaitForAssertion(() => Assert.Equal("Fechada", page.Find(".f99 .da-status").TextContent), Wait);
        }

        await Button(page, "Reabrir").ClickAsync(new());
        page.WaitForAssertion(() => Assert.Equal("Aberta", page.Find(".f99 .da-status").TextContent), Wait);
        Assert.Contains("Pedido enviado à 99Food.", _toasts);

        // Paused with the default time and reason (end of day, "Outros"), then opened again.
        await Button(page, "Pausar").ClickAsync(new());
        page.WaitForAssertion(() => Assert.Equal("Pausada", page.Find(".f99 .da-status").TextContent), Wait);
        // The alert names the default reason through Food99StoreRules, so the expected text
        // follows whatever name the rules give Other.
        Assert.Contains("Indisponível na 99Food: " + Food99StoreRules.PauseReasonName(Food99PauseReason.Other), page.Find(".f99-alert").TextContent);
        await Button(page, "Abrir").ClickAsync(new());
        page.WaitForAssertion(() => Assert.Equal("Aberta", page.Find(".f99 .da-status").TextContent), Wait);

        await Button(page, "Ligar").ClickAsync(new());
        // Busy mode shows its defaults: 15 extra minutes of preparation, for 60 minutes.
        page.WaitForAssertion(() => Assert.Contains("Ocupado · +15 min de preparo por 60 min", page.Markup), Wait);
        await Button(page, "Desligar").ClickAsync(new());
        page.WaitForAssertion(() => Assert.Contains("Modo ocupado desligado.", _toasts), Wait);

        // The confirm method is the page's last dropdown. The item is chosen by the name
        // Food99StoreRules gives AppAndApi and then applied.
        await page.FindAll(".f99 .e-ddl-value").Last().ClickAsync(new());
        await page.FindAll("li.e-list-item").Single(li => li.TextContent == Food99StoreRules.ConfirmMethodName(Food99ConfirmMethod.AppAndApi)).ClickAsync(new());
        await Button(page, "Aplicar").ClickAsync(new());
        page.WaitForAssertion(() => Assert.Contains("Configuração aplicada na 99Food.", _toasts), Wait);
        // Reading back through the service shows the method was stored and not only shown on the
        // page.
        Assert.Equal(Food99ConfirmMethod.AppAndApi, (await Food99.GetStoreAsync()).Data!.ConfirmMethod);

        // Busy mode only while the store is open.
        await Button(page, "Fechar").ClickAsync(new());
        page.WaitForAssertion(() => Assert.Equal("Fechada", page.Find(".f99 .da-status").TextContent), Wait);
        // With the store closed, a valid busy request is refused because of the store's status.
        Assert.Equal(Food99ErrorMessage.WrongStoreStatusMessage, (await Food99.SetBusyAsync(new Food99BusyRequest(true, 30, 10))).ErrorMessage);
        // The request with 500 in place of 30 gets the invalid-busy message even with the store
        // closed, so that value is checked before the status.
        Assert.Equal(Food99ErrorMessage.InvalidBusyMessage, (await Food99.SetBusyAsync(new Food99BusyRequest(true, 500, 10))).ErrorMessage);
    }

    [Fact]
    public async Task MenuGoesOutAtThe99FoodPriceWithinItsRules()
    {
        var company = app.Services.GetRequiredService<ICompanyService>();
        // The current shifts are kept so finally can restore them after they are cleared.
        var hours = (await company.GetCompanyAsync()).OpeningShifts;
        Assert.True((await company.UpdateOpeningHoursAsync(new UpdateOpeningHoursRequest([]))).Success);
        try
        {
            // Saves a 20% margin rounded up to the whole real; the menu prices checked later
            // follow from it.
            Assert.True((await Food99.SavePricingAsync(new Food99PricingRequest(20, PriceRounding.WholeUp, []))).Success);
            // A negative margin is refused.
            Assert.Equal(Food99ErrorMessage.InvalidMarginMessage, (await Food99.SavePricingAsync(new Food99PricingRequest(-1, PriceRounding.None, []))).ErrorMessage);

            var category = (await app.Services.GetRequiredService<ICategoryService>().CreateAsync(new CreateCategoryRequest("99 " + _tag))).Data!;
            List<ProductResponse> products = [];
            // The prices show the rounding. For example, 7 plus 20% is 8.40, rounded up to 9,
            // while 10 and 20 give the whole values 12 and 24 unchanged.
            foreach (var price in new[] { 10m, 12.5m, 20m, 7m, 33.3m })
                products.Add((await app.Services.GetRequiredService<IProductService>().CreateAsync(
                    new CreateProductRequest($"Lanche {price} {_tag}", "", price, null!, category.Id, []), null!)).Data!);

            using var context = app.Render();
            IRenderedComponent<IComponent> page = context.Render<Food99Page>();
            page.WaitForAssertion(() => Assert.Equal(3, page.FindAll(".ipt-tab").Count), Wait);
            await page.FindAll(".ipt-tab").Single(t => t.TextContent == "Cardápio").ClickAsync(new());
            page.WaitForAssertion(() => Assert.Contains("Enviar cardápio", page.Markup), Wait);
            // The empty-hours refusal is checked only when no menu has ever been sent.
            if ((await Food99.GetMenuAsync()).Data!.SentAt is null)
            {
                await Button(page, "Enviar cardápio").ClickAsync(new());
                page.WaitForAssertion(() => Assert.Contains(Food99ErrorMessage.EmptyOpeningHoursMessage, _toasts), Wait);
            }

            // A single Monday shift from 18:00 to 23:00 gives the menu the opening hours it needs.
            Assert.True((await company.UpdateOpeningHoursAsync(new UpdateOpeningHoursRequest(
                [new OpeningShiftRequest(DayOfWeek.Monday, TimeSpan.FromHours(18), TimeSpan.FromHours(23))]))).Success);
            // The server is shared: past 99Food's 20 categories the whole menu is refused.
            var sold = (await app.Services.GetRequiredService<IProductService>().ListAllAsync())!
                .Where(p => p.Active && p.Category.Active && SaleChannelRules.Sells(p.SaleChannels, SaleChannel.Food99));
            var sent = await Food99.SendMenuAsync();
            if (sold.Select(p => p.Category.Id).Distinct().Count() > 20)
            {
                Assert.Equal(Food99ErrorMessage.TooManyCategoriesMessage, sent.ErrorMessage);
                // On a crowded server the test ends here, without checking prices.
                return;
            }
            Assert.True(sent.Success, sent.ErrorMessage);
            Assert.NotNull(sent.Data!.SentAt);
            // A second send straight after the first is refused by the rate limit.
            Assert.Equal(Food99ErrorMessage.RateLimitedMessage, (await Food99.SendMenuAsync()).ErrorMessage);
            // 20% over the PDV price, rounded up to the real: 12,50 → 15,00; 33,30 → 39,96 → 40.
            var menu = app.Store.Read(s => s.Food99.Menu.ToList());
            Assert.Equal([12m, 15m, 24m, 9m, 40m], products.Select(p => menu.Single(i => i.ProductId == p.Id).Price));
            // After the send, the new category is marked as synced with 99Food.
            Assert.True((await app.Services.GetRequiredService<ICategoryService>().GetAllAsync())!.Single(c => c.Id == category.Id).Food99Synced);
        }
        finally
        {
            // Restores the shifts read at the start, whatever happened above.
            Assert.True((await company.UpdateOpeningHoursAsync(new UpdateOpeningHoursRequest(
                [.. hours.Select(h => new OpeningShiftRequest(h.Day, h.Start, h.End))]))).Success);
        }
    }
}
