/*
 * Drives the integrations overview and the payment gateway pages as rendered bUnit components, and
 * checks each result in the markup and through the gateway and method-link services taken from the
 * shared app. The JobTest base signs each fact in, answers its confirmations with yes and collects
 * its toasts in _toasts. Every created name carries _tag, so gateways from other facts or earlier
 * runs on the shared store do not collide with this one. The outside platforms' side, the iFood
 * connection and the Mercado Pago connect callback, is played by posting to /stub paths with
 * StubAsync.
 */
using System.Net.Http.Json;
using IElement = AngleSharp.Dom.IElement;
using Bunit;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.DependencyInjection;
using RalriVan.Components.Pages.Gateway;
using RalriVan.Components.Pages.Integrations;
using RalriVan.Services.Auth.Interfaces;
using RalriVan.Services.Gateway.Interfaces;
using RalriVan.Services.MethodGateway.Interfaces;
using RalriVan.Services.Notification.Interfaces;
using RalriVan.Shared.Enums;
using RalriVan.Shared.Models.Auth;
using RalriVan.Shared.Models.Gateway;
using RalriVan.Shared.Models.MethodGateway;
using RalriVan.Shared.Rules;

namespace RalriVan.Tests.Jobs;

/// <summary>
/// Integrations overview and payment gateways with the Pix key, through the pages and
/// the app's services; the outside platforms' side is played by /stub calls.
/// </summary>
[Collection(AppCollection.Name)]
public class IntegrationTests(AppFixture fixture) : JobTest(fixture)
{
    /// <summary>
    /// Resolved from the shared app's root provider on each access rather than held in a field.
    /// </summary>
    private IGatewayService Gateways => app.Services.GetRequiredService<IGatewayService>();
    private IMethodGatewayService Links => app.Services.GetRequiredService<IMethodGatewayService>();

    [Fact]
    public async Task OverviewCardsShowTheStoredState()
    {
        // Counts the active gateways already stored, since other facts leave some behind. The
        // second card's expected text is this baseline plus the two created below: with 3 already
        // active, it must read "5 ativos".
        var before = (await Gateways.GetAllAsync())!.Items.Count(g => g.Active);
        // Two InfinitePay gateways, each with a Handle configuration. Asserting Success here keeps
        // a failed create from surfacing later as a wrong count on the card.
        foreach (var name in new[] { "Visão " + _tag, "Visão 2 " + _tag })
            Assert.True((await Gateways.CreateAsync(new CreateGatewayRequest(GatewayType.InfinitePay, name,
                Configurations: new() { ["Handle"] = "loja" + _tag }))).Success);
        (await StubAsync("/stub/ifood/connection", new { merchantId = "m-" + _tag, status = "pending" })).EnsureSuccessStatusCode();
        // The finally block sets the stub connection back to notLinked even when an assertion
        // fails, so the pending state does not carry into other facts.
        try
        {
            using var context = app.Render();
            IRenderedComponent<IComponent> page = context.Render<Integrations>();
            // The loading text must be gone before any card status is read, or the statuses could
            // still be the placeholders.
            page.WaitForAssertion(() => Assert.DoesNotContain("Carregando", page.Markup), Wait);
            // Cards are read by position, so the assertions depend on the page keeping this card
            // order: the pending stub connection first, then the gateway count, then two cards
            // that are not configured.
            var cards = page.FindAll(".int-card");
            Assert.Equal("Pendente", cards[0].QuerySelector(".da-status")!.TextContent);
            Assert.Equal($"{before + 2} ativos", cards[1].QuerySelector(".da-status")!.TextContent);
            Assert.Equal("Não conectada", cards[2].QuerySelector(".da-status")!.TextContent);
            Assert.Equal("Não conectada", cards[3].QuerySelector(".da-status")!.TextContent);
        }
        finally
        {
            (await StubAsync("/stub/ifood/connection", new { status = "notLinked" })).EnsureSuccessStatusCode();
        }
    }

    [Fact]
    public async Task GatewayIsMadeLinkedAndGuardedOnThePaymentsPage()
    {
        using var context = app.Render();
        IRenderedComponent<IComponent> page = context.Render<Gateways>();
        // The add button appearing shows that the page has rendered past loading.
        page.WaitForAssertion(() => Assert.Contains("Adicionar gateway", page.Markup), Wait);

        // A blank name is stopped by the modal itself; the descriptor's required secret by the modal too.
        await Button(page, "Adicionar gateway").ClickAsync(new());
        var dialog = page.Find(".e-dialog");
        Assert.Contains("Novo gateway", dialog.TextContent);
        // A single space tests that a whitespace-only name is rejected in the same way as an empty
        // one, with a toast from the modal.
        await TypeAsync(dialog.QuerySelectorAll("input")[0], " ");
        await Button(page, "Salvar").ClickAsync(new());
        Assert.Contains("Informe um nome para o gateway.", _toasts);
        await TypeAsync(page.Find(".e-dialog").QuerySelectorAll("input")[0], "MP " + _tag);
        await Button(page, "Salvar").ClickAsync(new());
        Assert.Contains("O campo \"Access token\" é obrigatório.", _toasts);
        // The password input is the descriptor's required secret. Filling it is the only change
        // that lets the third save go through.
        await TypeAsync(page.Find(".e-dialog input[type=password]"), "APP_USR-" + _tag);
        await Button(page, "Salvar").ClickAsync(new());
        page.WaitForAssertion(() => Assert.Contains("Gateway configurado!", _toasts), Wait);
        page.WaitForAssertion(() => Assert.Contains("MP " + _tag, page.Find(".gw-list").TextContent), Wait);
        // The stored gateway lists the secret's key in ConfigurationKeys, while Configurations
        // comes back empty, so the saved access token is not returned by the listing.
        var saved = (await Gateways.GetAllAsync())!.Items.Single(g => g.Name == "MP " + _tag);
        Assert.Equal(["AccessToken"], saved.ConfigurationKeys);
        Assert.Empty(saved.Configurations!);

        // Link Pix to it with priority 2, picked from the gateway list.
        await Button(page, "Vincular método").ClickAsync(new());
        // The second dropdown is the gateway picker. The first is left at its default, which the
        // group check below proves to be Pix.
        var dropdowns = page.FindAll(".e-dialog .e-ddl-value");
        await dropdowns[1].ClickAsync(new());
        // StartsWith on the tagged name picks the new gateway's list item. Single fails the test
        // if that name matches no item or more than one.
        await page.FindAll(".e-dialog li.e-list-item").Single(li => li.TextContent.StartsWith("MP " + _tag)).ClickAsync(new());
        // The priority typed here is the value the row's rank cell must show after linking.
        await TypeAsync(page.Find(".e-dialog .e-numerictextbox"), "2");
        await Button(page, "Vincular").ClickAsync(new());
        page.WaitForAssertion(() => Assert.Contains("Método vinculado ao gateway.", _toasts), Wait);
        var row = page.FindAll(".mg-row").Single(r => r.TextContent.Contains("MP " + _tag));
        Assert.Equal("2", row.QuerySelector(".mg-rank")!.TextContent);
        Assert.Contains(PaymentMethodNames.Full(PaymentMethod.Pix), row.Closest(".mg-group")!.TextContent);

        // While the link is active the gateway stays.
        var card = page.FindAll(".gw-row").Single(r => r.TextContent.Contains("MP " + _tag));
        // Deleting must fail while the Pix link exists. The base class answers yes to the
        // confirmation, so the refusal comes from the gateway rule and not from the dialog.
        await card.QuerySelector("button[title=Excluir]")!.ClickAsync(new());
        page.WaitForAssertion(() => Assert.Contains("Não é possível excluir um gateway com vínculos de métodos de pagamento ativos.", _toasts), Wait);
        // Rows are found again after every action, because each toast-producing click re-renders
        // the lists.
        await page.FindAll(".mg-row").Single(r => r.TextContent.Contains("MP " + _tag)).QuerySelector("button[title='Remover vínculo']")!.ClickAsync(new());
        page.WaitForAssertion(() => Assert.Contains("Vínculo removido.", _toasts), Wait);
        await page.FindAll(".gw-row").Single(r => r.TextContent.Contains("MP " + _tag)).QuerySelector("button[title=Excluir]")!.ClickAsync(new());
        page.WaitForAssertion(() => Assert.Contains("Gateway excluído.", _toasts), Wait);
        // Once both the link and the gateway are gone, the tagged name appears nowhere in the
        // markup.
        page.WaitForAssertion(() => Assert.DoesNotContain("MP " + _tag, page.Markup), Wait);
    }

    [Fact]
    public async Task PixKeyIsSavedWithItsReceiverAndGivesTheCounterQr()
    {
        using var context = app.Render();
        IRenderedComponent<IComponent> page = context.Render<Gateways>();
        // The Pix form has three inputs, filled below in order as key, receiver name and city.
        page.WaitForAssertion(() => Assert.Equal(3, page.FindAll(".pk-form input").Count), Wait);
        var inputs = page.FindAll(".pk-form input");
        await TypeAsync(inputs[0], "pix" + _tag + "@loja.example");
        await TypeAsync(inputs[1], "Loja São João");
        // A blank city is reported inside the form rather than as a toast, and blocks the save.
        await TypeAsync(inputs[2], " ");
        await Button(page, "Salvar").ClickAsync(new());
        page.WaitForAssertion(() => Assert.Contains("Informe a cidade.", page.Find(".pk-form").TextContent), Wait);

        await TypeAsync(page.FindAll(".pk-form input")[2], "São Paulo");
        await Button(page, "Salvar").ClickAsync(new());
        page.WaitForAssertion(() => Assert.Contains("Chave Pix salva.", _toasts), Wait);
        await Button(page, "QR do balcão").ClickAsync(new());
        page.WaitForAssertion(() => Assert.NotNull(page.Find(".qd-qr")), Wait);
        // The counter QR's src must equal the PNG data URI built by PixBrCode.Build from the same
        // key, receiver and city, with the same second argument of 10. This ties the image to
        // exactly the saved values.
        Assert.Equal(RalriVan.Utilities.QrCodeHelper.ToPngDataUri(PixBrCode.Build("pix" + _tag + "@loja.example", "Loja São João", "São Paulo"), 10),
            page.Find(".qd-qr").GetAttribute("src"));
    }

    [Fact]
    public async Task LinksFollowWhatEachGatewayCharges()
    {
        // SumUp takes both ApiKey and MerchantCode. The call at the end of this fact shows that
        // omitting ApiKey is refused.
        var sumUp = (await Gateways.CreateAsync(new CreateGatewayRequest(GatewayType.SumUp, "SumUp " + _tag,
            Configurations: new() { ["ApiKey"] = "sup_sk_" + _tag, ["MerchantCode"] = "M" + _tag }))).Data!;
        // Order() makes the comparison independent of the order in which the keys come back.
        Assert.Equal(["ApiKey", "MerchantCode"], sumUp.ConfigurationKeys!.Order());
        // MerchantCode's value is read back from Configurations. No value is asserted for ApiKey.
        Assert.Equal("M" + _tag, sumUp.Configurations!["MerchantCode"]);

        // Linking a method the gateway does not charge is refused. The message names the gateway
        // and the method's full name.
        var refused = await Links.CreateAsync(new CreateMethodGatewayRequest(PaymentMethod.Link, sumUp.Id));
        Assert.Equal($"SumUp {_tag} não aceita {PaymentMethodNames.Full(PaymentMethod.Link)}.", refused.ErrorMessage);
        Assert.True((await Links.CreateAsync(new CreateMethodGatewayRequest(PaymentMethod.Tap, sumUp.Id))).Success);
        // Repeating the same method and gateway pair is refused as a duplicate link.
        var twice = await Links.CreateAsync(new CreateMethodGatewayRequest(PaymentMethod.Tap, sumUp.Id));
        Assert.Equal("Já existe um vínculo entre este método de pagamento e este gateway.", twice.ErrorMessage);
        // FieldErrors is keyed by configuration name, so the missing ApiKey is reported under
        // "ApiKey".
        var missing = await Gateways.CreateAsync(new CreateGatewayRequest(GatewayType.SumUp, "SumUp sem chave"));
        Assert.Contains("ApiKey", missing.FieldErrors!.Keys);
    }

    [Fact]
    public async Task MercadoPagoConnectsOnlyWithItsOwnLinkState()
    {
        var before = await Gateways.GetMercadoPagoConnectionAsync();
        Assert.NotNull(before!.ConnectUrl);
        // The state query parameter from ConnectUrl is the only value the connect stub accepts for
        // this app.
        var state = System.Web.HttpUtility.ParseQueryString(new Uri(before.ConnectUrl).Query)["state"];

        // A foreign state ("outro") is refused, and the connection stays off.
        Assert.False((await StubAsync("/stub/mercadopago/connect", new { state = "outro", accessToken = "APP_USR-x" })).IsSuccessStatusCode);
        Assert.False((await Gateways.GetMercadoPagoConnectionAsync())!.Connected);

        (await StubAsync("/stub/mercadopago/connect", new { state, accessToken = "APP_USR-" + _tag })).EnsureSuccessStatusCode();
        // With the matching state the connection turns on, and a Mercado Pago gateway holding an
        // AccessToken key appears among the stored gateways.
        Assert.True((await Gateways.GetMercadoPagoConnectionAsync())!.Connected);
        Assert.Contains((await Gateways.GetAllAsync())!.Items, g => g.Type == GatewayType.MercadoPago && g.ConfigurationKeys!.Contains("AccessToken"));
    }
}
