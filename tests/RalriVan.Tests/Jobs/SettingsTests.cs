/*
 * Drives the company settings page, the getting-started checklist, help search and quick search
 * through bUnit, checking the results against the company and setup services. The settings test
 * edits fields by label and first triggers the server's shift-overlap rule, then saves and reads
 * the company back. Its finally block restores the snapshot, since the store is shared. The
 * checklist test compares its rows with server data, the drawer's progress badge and the effect of
 * dismissing it.
 */
using IElement = AngleSharp.Dom.IElement;
using Bunit;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.DependencyInjection;
using RalriVan.Components.Layout;
using RalriVan.Components.Pages.Help;
using RalriVan.Components.Pages.Settings;
using RalriVan.Components.Pages.Setup;
using RalriVan.Components.Shared;
using RalriVan.Services.Auth.Interfaces;
using RalriVan.Services.City.Interfaces;
using RalriVan.Services.Config.Interfaces;
using RalriVan.Services.Notification.Interfaces;
using RalriVan.Services.Setup.Interfaces;
using RalriVan.Shared.Enums;
using RalriVan.Shared.Models.Auth;
using RalriVan.Shared.Models.City;
using RalriVan.Shared.Models.Company;

namespace RalriVan.Tests.Jobs;

/// <summary>
/// Company settings, getting started, help and the shell's drawer and quick
/// search, through their components and the app's services against DegustApi.
/// </summary>
[Collection(AppCollection.Name)]
public class SettingsTests(AppFixture fixture) : JobTest(fixture)
{
    /// <summary>
    /// Resolved from the container on every access rather than stored.
    /// </summary>
    private ICompanyService Company => app.Services.GetRequiredService<ICompanyService>();

    /// <summary>The input of the settings field with this label.</summary>
    private static IElement Field(IRenderedComponent<IComponent> page, string label) =>
        page.FindAll(".field").First(f => f.QuerySelector(".field-label")!.TextContent == label).QuerySelector("input")!;

    [Fact]
    public async Task StoreDataCityFeesAndHoursAreSavedFromTheSettingsPage()
    {
        // Snapshot that the finally block writes back whatever the test does in between.
        var before = (await Company.GetCompanyAsync())!;
        var city = await app.Services.GetRequiredService<ICityService>().CreateAsync(
            new CreateCityRequest("Cidade " + Guid.NewGuid().ToString("N")[..6], "PR"));
        // A unique handle, so the saved value can only come from this run.
        var instagram = "@loja" + Guid.NewGuid().ToString("N")[..6];
        try
        {
            using var context = app.Render();
            IRenderedComponent<IComponent> page = context.Render<Settings>();
            // Waiting until the stored name appears ensures the page has loaded before any field
            // is edited.
            page.WaitForAssertion(() => Assert.Equal(before.Name, Field(page, "Razão social").GetAttribute("value")), Wait);

            await TypeAsync(Field(page, "Instagram"), instagram);
            // The city is chosen through the combobox's options by exact trimmed name, as a user
            // would.
            var combo = page.FindAll(".field").First(f => f.TextContent.StartsWith("Cidade")).QuerySelector("[role=combobox]")!;
            await combo.ClickAsync(new());
            await page.FindAll("[role=option]").First(o => o.TextContent.Trim() == city.Data!.Name).ClickAsync(new());
            await page.FindAll(".ipt-tab").First(t => t.TextContent == "Entregas").ClickAsync(new());
            // Typed with a comma decimal; the saved company must hold 6.5.
            await TypeAsync(Field(page, "Taxa de entrega"), "6,5");
            await page.FindAll(".switch-row").First(r => r.TextContent.Contains("Frete grátis")).QuerySelector("input")!.ClickAsync(new());
            await TypeAsync(Field(page, "Frete grátis a partir de"), "80");

            // Monday opens with a second shift on top of the first: the server's rule refuses it.
            await page.FindAll(".ipt-tab").First(t => t.TextContent == "Funcionamento").ClickAsync(new());
            // Monday's block is looked up again after each click, since every render produces new
            // elements for the day.
            var monday = page.FindAll(".ohe-day").First(d => d.TextContent.Contains("Segunda"));
            await monday.QuerySelectorAll("button").First(b => b.TextContent.Trim() == "Abrir").ClickAsync(new());
            monday = page.FindAll(".ohe-day").First(d => d.TextContent.Contains("Segunda"));
            await monday.QuerySelectorAll("button").First(b => b.TextContent.Trim() == "Turno").ClickAsync(new());
            await page.Find(".sv-bar .e-primary").ClickAsync(new());
            page.WaitForAssertion(() => Assert.Contains("Os turnos do mesmo dia não podem se sobrepor.", _toasts), Wait);
            // The refused save must not have written any field, including the new Instagram
            // handle.
            Assert.Equal(before.Instagram, (await Company.GetCompanyAsync())!.Instagram);

            monday = page.FindAll(".ohe-day").First(d => d.TextContent.Contains("Segunda"));
            // Removing the last shift leaves only the one Abrir created, which saves as Monday
            // 18:00 to 23:00.
            await monday.QuerySelectorAll("button[title='Remover turno']").Last().ClickAsync(new());
            await page.Find(".sv-bar .e-primary").ClickAsync(new());
            // The save bar disappearing is taken as the save having finished.
            page.WaitForAssertion(() => Assert.Empty(page.FindAll(".sv-bar")), Wait);

            var saved = (await Company.GetCompanyAsync())!;
            Assert.Equal((instagram, city.Data!.Id, 6.5m, true, 80m),
                (saved.Instagram, saved.City.Id, saved.DeliveryFee, saved.UseFreeDeliveryAboveMinimum, saved.FreeDeliveryMinimumValue));
            Assert.Equal([new OpeningShiftResponse(DayOfWeek.Monday, TimeSpan.FromHours(18), TimeSpan.FromHours(23))], saved.OpeningShifts);
            Assert.Equal(before.Name, saved.Name);
        }
        finally
        {
            // The store is shared with the other jobs' tests: put its data back.
            Assert.True((await Company.UpdateOpeningHoursAsync(new UpdateOpeningHoursRequest(
                [.. before.OpeningShifts.Select(s => new OpeningShiftRequest(s.Day, s.Start, s.End))]))).Success);
            // Writes every snapshot field back, including the opening hours restored just above.
            Assert.True((await Company.UpdateCompanyAsync(new UpdateCompanyRequest(null, before.Name, before.TradeName, before.CGC,
                before.Phone, before.Email, before.Instagram, before.Facebook, before.Address, before.AddressNumber, before.AddressDistrict,
                before.AddressComplement, before.ZipCode, null, before.DeliveryFee, before.MinimumOrderValue,
                before.EstimatedDeliveryTimeMinutes, before.IsDeliveryEnabled, before.UseFreeDeliveryAboveMinimum,
                before.FreeDeliveryMinimumValue, before.PayOnDeliveryMethods, null, ""))).Success);
        }
    }

    [Fact]
    public async Task GettingStartedFollowsTheStoreDataAndTheDrawerShowsItsProgress()
    {
        using var context = app.Render();
        IRenderedComponent<IComponent> page = context.Render<GettingStarted>();
        page.WaitForAssertion(() => Assert.Contains("Ocultar primeiros passos", page.Markup), Wait);
        string Row(string title) => page.FindAll(".gs-item").First(r => r.TextContent.Contains(title)).TextContent;

        // The logo (a black 8×8 PNG) goes up as the appearance tab sends it: the branding step is
        // done from the server's data, and the thermal printers get it as a black 1-bit square.
        using (var logo = new MemoryStream(Convert.FromBase64String(
            "iVBORw0KGgoAAAANSUhEUgAAAAgAAAAICAIAAABLbSncAAAADElEQVR4nGNgGB4AAADIAAGtQHYiAAAAAElFTkSuQmCC")))
            Assert.True((await Company.UpdateCompanyLogoAsync(logo, "logo.png", "image/png")).Success);
        // At width 192 with one bit per pixel, each row takes 192 / 8 = 24 bytes, and 192 rows
        // give 4608 bytes. Every byte being 0xFF means every bit is set.
        var thermal = (await Company.GetThermalLogoAsync(192))!;
        Assert.Equal((192, 192), (thermal.Width, thermal.Height));
        Assert.All(Convert.FromBase64String(thermal.Data), b => Assert.Equal(0xFF, b));
        Assert.Equal(192 / 8 * 192, Convert.FromBase64String(thermal.Data).Length);
        // Rendering again makes the page reload its steps after the upload.
        page = context.Render<GettingStarted>();
        page.WaitForAssertion(() => Assert.Contains("Feito", Row("Logo da loja")), Wait);
        var company = (await Company.GetCompanyAsync())!;
        // The hours and delivery rows must mirror the server's data whether or not those steps are
        // done.
        Assert.Equal(company.OpeningShifts.Count > 0, Row("Horário de funcionamento").Contains("Feito"));
        Assert.Equal(company.IsDeliveryEnabled, Row("Entregas").Contains("Feito"));

        // Sharing the menu from the page marks the share step as done.
        await Button(page, "Compartilhar").ClickAsync(new());
        page.WaitForAssertion(() => Assert.Contains("Feito", Row("Compartilhar o cardápio")), Wait);
        var steps = await app.Services.GetRequiredService<ISetupGuideService>().GetStepsAsync();
        var done = steps.Count(s => s.Done);
        // The page's progress text must match the service's count of done steps.
        Assert.Contains($"{done} de {steps.Count}", page.Markup);

        // The admin drawer carries the same progress.
        IRenderedComponent<IComponent> nav = context.Render<NavMenu>();
        // The drawer's badge shows the same figures as "done/total".
        nav.WaitForAssertion(() => Assert.Equal($"{done}/{steps.Count}", nav.Find(".degust-setup .degust-badge").TextContent), Wait);

        // Hiding the guide sets the service's Dismissed flag, sends the page to /inicio and
        // removes the drawer's setup entry.
        await page.FindAll("button").First(b => b.TextContent == "Ocultar primeiros passos").ClickAsync(new());
        Assert.True(app.Services.GetRequiredService<ISetupGuideService>().Dismissed);
        page.WaitForAssertion(() => Assert.EndsWith("/inicio", context.Services.GetRequiredService<NavigationManager>().Uri), Wait);
        nav.WaitForAssertion(() => Assert.Empty(nav.FindAll(".degust-setup")), Wait);
    }

    [Fact]
    public async Task HelpFindsTopicsByWhatIsTyped()
    {
        using var context = app.Render();
        IRenderedComponent<IComponent> page = context.Render<Help>();
        page.WaitForAssertion(() => Assert.NotEmpty(page.FindAll("input[type=search]")), Wait);
        await page.Find("input[type=search]").InputAsync(new ChangeEventArgs { Value = "mesa" });
        // Typing filters the topics, so the page's text must contain the term and no empty-result
        // message.
        Assert.Contains("mesa", page.Find(".pn-page").TextContent, StringComparison.OrdinalIgnoreCase);
        Assert.DoesNotContain("Nada encontrado.", page.Markup);
        // A term that matches nothing shows the empty-result message.
        await page.Find("input[type=search]").InputAsync(new ChangeEventArgs { Value = "xyzzy" });
        Assert.Contains("Nada encontrado.", page.Markup);
    }

    [Fact]
    public async Task QuickSearchFindsProductsFromTheServerAndScreens()
    {
        var product = await Sale.ProductAsync(app.Services, "Quibe " + Guid.NewGuid().ToString("N")[..6], 9);
        using var context = app.Render();
        var search = context.Render<QuickSearch>();
        // The panel is opened through the component's own Open method, invoked on its renderer.
        await search.InvokeAsync(search.Instance.Open);
        // The first ten characters of the name, "Quibe " plus four suffix characters, must find
        // the product with its category as the hint.
        await search.Find("input").InputAsync(new ChangeEventArgs { Value = product.Name[..10] });
        search.WaitForAssertion(() => Assert.Contains(search.FindAll(".qs-item"),
            i => i.QuerySelector(".qs-label")!.TextContent == product.Name && i.QuerySelector(".qs-hint")!.TextContent == product.Category.Name), Wait);

        await search.Find("input").InputAsync(new ChangeEventArgs { Value = "entregadores" });
        // Enter on a screen's name navigates to that screen's route and closes the panel.
        await search.Find("input").KeyDownAsync(new Microsoft.AspNetCore.Components.Web.KeyboardEventArgs { Key = "Enter" });
        Assert.EndsWith("/courier", context.Services.GetRequiredService<NavigationManager>().Uri);
        Assert.Empty(search.FindAll(".qs-panel"));
    }
}
