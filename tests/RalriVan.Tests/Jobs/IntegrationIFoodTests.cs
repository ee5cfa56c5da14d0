/*
 * Tests the iFood page and the app's IFoodApiService on the shared server. Before each test a
 * /stub call links a merchant id built from _tag, and after it the link is removed. ProductAsync
 * gives each product a new category of its own. One test walks the page: a pause with a note, the
 * menu sent at a 10% margin, the items table, and a review answered through the dialog. The others
 * call the service directly to check refused margins and price exceptions, overlapping pauses, the
 * error when unlinked, and review paging, the period check and the summary score.
 */
using System.Net.Http.Json;
using IElement = AngleSharp.Dom.IElement;
using Bunit;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.DependencyInjection;
using RalriVan.Components.Pages.IFood;
using RalriVan.Services.Auth.Interfaces;
using RalriVan.Services.Category.Interfaces;
using RalriVan.Services.IFood.Interfaces;
using RalriVan.Services.Notification.Interfaces;
using RalriVan.Services.Product.Interfaces;
using RalriVan.Shared.Enums;
using RalriVan.Shared.Models.Auth;
using RalriVan.Shared.Models.Category;
using RalriVan.Shared.Models.IFood;
using RalriVan.Shared.Models.Product;
using RalriVan.Shared.Rules;

namespace RalriVan.Tests.Jobs;

/// <summary>
/// The iFood page through the app's IFoodApiService: the link, the store's pauses, the
/// catalog sent at iFood prices and the reviews iFood sent (played by /stub calls).
/// </summary>
[Collection(AppCollection.Name)]
public class IntegrationIFoodTests(AppFixture fixture) : JobTest(fixture)
{
    private IIFoodApiService IFood => app.Services.GetRequiredService<IIFoodApiService>();

    public override async Task InitializeAsync()
    {
        await base.InitializeAsync();
        (await StubAsync("/stub/ifood/connection", new { merchantId = "loja-" + _tag, status = "connected" })).EnsureSuccessStatusCode();
    }

    public override async Task DisposeAsync()
    {
        (await StubAsync("/stub/ifood/connection", new { status = "notLinked" })).EnsureSuccessStatusCode();
        // The link is removed before the base teardown runs.
        await base.DisposeAsync();
    }

    private async Task<ProductResponse> ProductAsync(string name, decimal price)
    {
        // Each product gets a category of its own, named after the product.
        var category = (await app.Services.GetRequiredService<ICategoryService>().CreateAsync(new CreateCategoryRequest("Cat " + name))).Data!;
        return (await app.Services.GetRequiredService<IProductService>().CreateAsync(
            new CreateProductRequest(name, "", price, null!, category.Id, []), null!)).Data!;
    }

    [Fact]
    public async Task StorePausesCatalogAtIFoodPricesAndReviewAnswers()
    {
        var product = await ProductAsync("Pizza " + _tag, 40m);
        // Sets a margin of 10 with Cents90 rounding, which the catalog sent below uses.
        Assert.True((await IFood.SavePricingAsync(new IFoodPricingRequest(10, PriceRounding.Cents90, []))).Success);
        (await StubAsync("/stub/ifood/reviews", new { score = 2, comment = "Demorou " + _tag, customerName = "Ana" })).EnsureSuccessStatusCode();

        using var context = app.Render();
        IRenderedComponent<IComponent> page = context.Render<IFoodPage>();
        // The pause button's text shows that the page has loaded the store.
        page.WaitForAssertion(() => Assert.Contains("Pausar 30 min", page.Markup), Wait);
        // The page shows the merchant id set by the stub connection.
        Assert.Equal("loja-" + _tag, page.Find(".ifi-merchant-id").TextContent);

        // A pause with its reason and note, then reopened.
        await page.Find(".ifs-reason input").InputAsync(new ChangeEventArgs { Value = "forno " + _tag });
        await Button(page, "Pausar 30 min").ClickAsync(new());
        page.WaitForAssertion(() => Assert.Contains("Loja pausada no iFood.", _toasts), Wait);
        page.WaitForAssertion(() => Assert.Contains($"{IFoodStoreRules.ReasonName(IFoodStoreRules.PauseReasons[0])}: forno {_tag}", page.Find(".ifs-pause").TextContent), Wait);
        Assert.Contains("Loja pausada", page.Markup);
        await Button(page, "Reabrir").ClickAsync(new());
        page.WaitForAssertion(() => Assert.Contains("Nenhuma pausa.", page.Markup), Wait);

        // The menu goes out at the iFood price: 40 + 10% = 44, ending in ,90.
        await Button(page, "Enviar cardápio").ClickAsync(new());
        page.WaitForAssertion(() => Assert.Contains(_toasts, t => t.StartsWith("Cardápio enviado")), Wait);
        await Button(page, "Itens no iFood").ClickAsync(new());
        page.WaitForAssertion(() => Assert.Contains("Pizza " + _tag, page.Find(".ifi-items").TextContent), Wait);
        var row = page.FindAll(".ifi-items tr").Single(r => r.TextContent.Contains("Pizza " + _tag));
        // The price cell is compared with 44.90 in the current culture's currency format.
        Assert.Equal(44.90m.ToString("C2"), row.QuerySelectorAll("td")[1].TextContent.Trim());
        await Button(page, "Conferir com o iFood").ClickAsync(new());
        // After the check against iFood, the pizza appears in none of the .ifi-list blocks.
        page.WaitForAssertion(() => Assert.DoesNotContain("Pizza " + _tag, page.FindAll(".ifi-list").Select(l => l.TextContent)), Wait);

        // A review answer shorter than iFood takes is refused, a proper one is stored.
        await page.FindAll(".ipt-tab").Single(t => t.TextContent == "Avaliações").ClickAsync(new());
        page.WaitForAssertion(() => Assert.Contains("Demorou " + _tag, page.Markup), Wait);
        await page.FindAll(".ifr-card").Single(c => c.TextContent.Contains("Demorou " + _tag)).ClickAsync(new());
        // "Valeu" has five characters, under the ten-character minimum named in the refusal.
        await page.Find(".e-dialog textarea").InputAsync(new ChangeEventArgs { Value = "Valeu" });
        await Button(page, "Responder").ClickAsync(new());
        page.WaitForAssertion(() => Assert.Contains(_toasts, t => t.Contains("A resposta deve ter de 10 a 300 caracteres.")), Wait);
        // This reply has 32 characters, within the 10 to 300 allowed.
        await page.Find(".e-dialog textarea").InputAsync(new ChangeEventArgs { Value = "Sentimos muito pela demora, Ana." });
        await Button(page, "Responder").ClickAsync(new());
        page.WaitForAssertion(() => Assert.Contains("Resposta enviada.", _toasts), Wait);
        var review = (await IFood.GetReviewsAsync(new IFoodReviewFilterRequest())).Data!.Reviews.Single(r => r.Comment == "Demorou " + _tag);
        // The stored review is Replied, and its store reply holds the exact text sent.
        Assert.Equal((IFoodReviewRules.Replied, "Sentimos muito pela demora, Ana."), (review.Status, IFoodReviewRules.StoreReply(review)!.Text));
    }

    [Fact]
    public async Task PricingAndPausesAreCheckedAgainstThePdv()
    {
        // A margin of 250 is refused.
        Assert.Equal(RalriVan.Shared.Constants.IFoodErrorMessage.InvalidMarginMessage,
            (await IFood.SavePricingAsync(new IFoodPricingRequest(250, PriceRounding.None, []))).ErrorMessage);
        // A price exception naming a product id that exists nowhere is refused.
        Assert.Equal("Produto da exceção de preço não encontrado.",
            (await IFood.SavePricingAsync(new IFoodPricingRequest(5, PriceRounding.None, [new(Guid.NewGuid(), null, 3)]))).ErrorMessage);
        var product = await ProductAsync("Suco " + _tag, 10m);
        // A per-product rule of 20 is saved and comes back in the rules list.
        var saved = await IFood.SetPriceRuleAsync(new IFoodPriceRuleChangeRequest(product.Id, null, 20));
        Assert.Contains(saved.Data!.Rules, r => r.ProductId == product.Id && r.MarginPercent == 20);

        Assert.True((await IFood.PauseAsync(new IFoodPauseRequest(60, "", IFoodPauseReason.NoCourier))).Success);
        // A second pause while the 60-minute one runs is refused as overlapping, even though it
        // gives no reason.
        Assert.Equal(RalriVan.Shared.Constants.IFoodErrorMessage.PauseOverlapMessage, (await IFood.PauseAsync(new IFoodPauseRequest(10, "", null))).ErrorMessage);
        var store = (await IFood.GetStoreAsync()).Data!;
        Assert.Equal(IFoodStoreState.Closed, store.Operations[0].State);
        // The first operation reads Closed, and OnlyPaused confirms the pause is the only thing
        // closing it.
        Assert.True(IFoodStoreRules.OnlyPaused(store.Operations[0]));
        // Resuming by the pause's id ends the pause.
        Assert.True((await IFood.ResumeAsync(store.Pauses[0].Id)).Success);

        (await StubAsync("/stub/ifood/connection", new { status = "notLinked" })).EnsureSuccessStatusCode();
        // With the link removed, store calls fail with this message. DisposeAsync removes the link
        // again in any case.
        Assert.Equal("Vincule a loja do iFood antes de usar esta opção.", (await IFood.GetStoreAsync()).ErrorMessage);
    }

    [Fact]
    public async Task ReviewsArePagedInTheirPeriodAndSummarized()
    {
        var now = DateTimeOffset.UtcNow;
        // Adds four reviews aged 1, 2, 3 and 200 days, one of them discarded. Only the first three
        // fall in the ten-day window used below.
        foreach (var (score, days, status) in new[] { (5m, 1, "NOT_REPLIED"), (3m, 2, "NOT_REPLIED"), (1m, 3, "DISCARDED"), (4m, 200, "NOT_REPLIED") })
            (await StubAsync("/stub/ifood/reviews", new { score, comment = "período " + _tag, createdAt = now.AddDays(-days), status })).EnsureSuccessStatusCode();

        // Reads page 1 with two items over the last ten days. Total is only bounded below, because
        // the shared store may already hold other reviews in that window.
        var page = (await IFood.GetReviewsAsync(new IFoodReviewFilterRequest(1, 2, now.AddDays(-10), now))).Data!;
        Assert.True(page.Total >= 3);
        Assert.Equal(2, page.Reviews.Count);
        // Reviews come newest first.
        Assert.True(page.Reviews[0].CreatedAt >= page.Reviews[1].CreatedAt);
        // An end date before the start date is refused.
        Assert.Equal("A data final precisa ser depois da inicial.",
            (await IFood.GetReviewsAsync(new IFoodReviewFilterRequest(1, 20, now, now.AddDays(-1)))).ErrorMessage);

        var all = app.Store.Read(s => s.IFood.Reviews.ToList());
        // The summary score averages only reviews that are not discarded and are from the last 90
        // days, so the 200-day review and the discarded one are left out. The totals count all
        // reviews, and all that are not discarded.
        var counted = all.Where(r => r.Status != "DISCARDED" && r.CreatedAt >= now.AddDays(-90)).ToList();
        var summary = (await IFood.GetReviewSummaryAsync()).Data!;
        Assert.Equal((all.Count, all.Count(r => r.Status != "DISCARDED")), (summary.TotalReviewsCount, summary.ValidReviewsCount));
        // The average is rounded to one decimal with midpoints away from zero, so an average of
        // 3.25 gives 3.3.
        Assert.Equal(Math.Round(counted.Average(r => r.Score), 1, MidpointRounding.AwayFromZero), summary.Score);
        var discarded = all.Single(r => r.Status == "DISCARDED" && r.Comment == "período " + _tag);
        // A discarded review cannot be answered.
        Assert.Equal("Esta avaliação foi descartada ou está em moderação no iFood e não aceita resposta agora.",
            (await IFood.AnswerReviewAsync(discarded.Id, "Obrigado pela avaliação!")).ErrorMessage);
    }
}
