/*
 * Tests the Uber integration on two screens. On the Uber page, credentials and delivery settings
 * are saved through IUberApiService. On the partner delivery panel, an Uber delivery of an order
 * is edited and then refunded. Courier-side status changes arrive through the /stub/delivery path
 * in UberUpdateAsync. DisposeAsync removes the saved credentials before the base sign-out, so
 * every fact starts with the integration unconfigured on the shared app.
 */
using System.Net.Http.Json;
using IElement = AngleSharp.Dom.IElement;
using Bunit;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.DependencyInjection;
using RalriVan.Components.Pages.Integrations;
using RalriVan.Components.Shared;
using RalriVan.Services.Auth.Interfaces;
using RalriVan.Services.Delivery.Interfaces;
using RalriVan.Services.Notification.Interfaces;
using RalriVan.Services.Order.Interfaces;
using RalriVan.Services.Uber.Interfaces;
using RalriVan.Shared.Constants;
using RalriVan.Shared.Enums;
using RalriVan.Shared.Models.Auth;
using RalriVan.Shared.Models.Delivery;
using RalriVan.Shared.Rules;
using RalriVan.Shared.Models.Uber;

namespace RalriVan.Tests.Jobs;

/// <summary>The Uber Direct page through the app's UberApiService: the account and the delivery settings.</summary>
[Collection(AppCollection.Name)]
public class IntegrationUberTests(AppFixture fixture) : JobTest(fixture)
{
    /// <summary>
    /// Resolved from the shared app's root provider on each access.
    /// </summary>
    private IUberApiService Uber => app.Services.GetRequiredService<IUberApiService>();

    public override async Task DisposeAsync()
    {
        // Runs even when the fact fails, so saved credentials never outlive a fact. The base
        // class's sign-out comes after.
        await Uber.RemoveCredentialsAsync();
        await base.DisposeAsync();
    }

    [Fact]
    public async Task AccountIsSavedSettingsFollowAndDisconnectClearsIt()
    {
        using var context = app.Render();
        IRenderedComponent<IComponent> page = context.Render<UberPage>();
        // The form is ready once its four inputs are rendered. The first three are filled below,
        // and the fourth stays empty.
        page.WaitForAssertion(() => Assert.Equal(4, page.FindAll(".uber-form input").Count), Wait);
        // The webhook address shown on the page must end with the API's Uber webhook path.
        Assert.EndsWith("/api/v1/uber/webhook", page.Find(".uber-url").TextContent);

        var inputs = page.FindAll(".uber-form input");
        await TypeAsync(inputs[0], "cust-1");
        await TypeAsync(inputs[1], "client-1");
        // Saving with no secret is refused inside the form with the missing-secret message, not as
        // a toast.
        await Button(page, "Salvar").ClickAsync(new());
        page.WaitForAssertion(() => Assert.Contains(UberErrorMessage.MissingSecretMessage, page.Find(".uber-form").TextContent), Wait);

        await TypeAsync(page.FindAll(".uber-form input")[2], "segredo");
        await Button(page, "Salvar").ClickAsync(new());
        page.WaitForAssertion(() => Assert.Contains("Uber Entregas conectada.", _toasts), Wait);
        // After saving, the secret's label marks it as saved, which is why the switch change below
        // needs no secret.
        Assert.Equal("Client Secret (salvo)", page.FindAll(".uber-field")[2].QuerySelector(".e-float-text")!.TextContent);
        // The status next to the webhook URL reports no signing key because the fourth input was
        // left empty. This matches HasWebhookKey being false below.
        Assert.Equal("Sem Signing Key", page.Find(".uber-url").ParentElement!.ParentElement!.QuerySelector(".da-status")!.TextContent);

        // The switches save as they flip; the secret kept is not asked again.
        await page.FindAll("input.e-switch")[0].ClickAsync(new());
        // The first switch's click is saved straight to the server store, read here through
        // app.Store, without pressing Salvar.
        page.WaitForAssertion(() => Assert.True(app.Store.Read(s => s.Uber.Pincode)), Wait);
        // The status tuple reads: customer and client ids as typed, configured, no webhook key,
        // and Pincode on after the switch.
        Assert.Equal(("cust-1", "client-1", true, false, true), await StatusAsync());

        await Button(page, "Desconectar").ClickAsync(new());
        // The Desconectar button disappearing shows that the page has re-rendered as unconfigured.
        page.WaitForAssertion(() => Assert.DoesNotContain(page.FindAll("button"), b => b.TextContent.Trim() == "Desconectar"), Wait);
        Assert.False((await Uber.GetStatusAsync()).Data!.Configured);
        // Once disconnected, saving delivery settings is refused with the not-configured message.
        Assert.Equal(UberErrorMessage.NotConfiguredMessage, (await Uber.SaveSettingsAsync(new UberSettingsRequest(true, true))).ErrorMessage);
    }

    [Fact]
    public async Task PartnerPanelSendsTipNotesAndThenARefundToUber()
    {
        // The catalog helper supplies the products, the neighborhood and the tag used in the
        // address and credentials.
        var c = await OrderCatalog.CreateAsync(app.Services);
        var orders = app.Services.GetRequiredService<IOrderService>();
        // A counter order of three sodas, given a phone, an address and a neighborhood through a
        // with-expression on the request.
        var order = (await orders.CreateAsync(c.Counter(c.Line(c.Soda, 3)) with
        {
            CustomerPhone = "11987650000", DeliveryAddress = "Rua " + c.Tag, DeliveryNumber = "9", NeighborhoodId = c.Neighborhood.Id,
        })).Data!;
        // The order is moved to ReadyForDelivery before a partner quote is asked for.
        Assert.True((await orders.UpdateStatusAsync(order.Id, OrderStatus.ReadyForDelivery)).Success);
        // Credentials are saved directly through the service, with the fourth value empty as in
        // the page test.
        Assert.True((await Uber.SaveCredentialsAsync(new("cliente-" + c.Tag, "id-" + c.Tag, "segredo", ""))).Success);
        var partners = app.Services.GetRequiredService<IPartnerDeliveryService>();
        // Single picks the Uber quote among the partner quotes. Its QuoteId is what RequestAsync
        // books.
        var quote = (await partners.QuoteAsync(order.Id, 0)).Data!.Single(q => q.Partner == DeliveryPartner.Uber);
        Assert.True((await partners.RequestAsync(order.Id, DeliveryPartner.Uber, quote.QuoteId)).Success);
        // The stub moves the delivery to GoingToPickup, so the panel renders a delivery in
        // progress.
        await UberUpdateAsync(order.Id, PartnerDeliveryStatus.GoingToPickup);

        using var context = app.Render();
        // Holds whatever the panel passes to DeliveryChanged, so the tip, notes and refund flags
        // can be read after each action.
        PartnerDeliveryResponse? changed = null;
        var running = (await partners.GetAsync(order.Id))!;
        var panel = context.Render<PartnerDeliveryPanel>(p => p
            .Add(x => x.OrderId, order.Id)
            .Add(x => x.Delivery, running)
            .Add(x => x.DeliveryChanged, (PartnerDeliveryResponse d) => changed = d));
        await panel.FindAll("button").Single(b => b.TextContent.Trim() == "Editar entrega").ClickAsync(new());
        await TypeAsync(panel.Find(".pdp-form textarea"), "Portão azul");
        await TypeAsync(panel.Find(".pdp-form input.e-numerictextbox"), "5");
        await panel.FindAll("button").Single(b => b.TextContent.Trim() == "Salvar").ClickAsync(new());
        panel.WaitForAssertion(() => Assert.Contains("Entrega atualizada.", _toasts), Wait);
        // The tip typed as "5" comes back as the decimal 5 together with the courier notes.
        Assert.Equal((5m, "Portão azul"), (changed!.Tip, changed.CourierNotes));

        // Once delivered, the panel offers the refund; an amount of zero is refused.
        await UberUpdateAsync(order.Id, PartnerDeliveryStatus.Delivered);
        var delivered = (await partners.GetAsync(order.Id))!;
        // The panel gets its delivery only as a parameter, so it is re-rendered with the delivered
        // state before the refund action can be found.
        panel.Render(p => p.Add(x => x.Delivery, delivered));
        await panel.FindAll("button").Single(b => b.TextContent.Trim() == "Pedir reembolso").ClickAsync(new());
        await panel.Find(".pdp-form .e-ddl-value").ClickAsync(new());
        // The reason is chosen by position in UberRefundReasons.All and matched by its label text.
        await panel.FindAll("li.e-list-item").Single(li => li.TextContent == UberRefundReasons.All[2].Label).ClickAsync(new());
        await panel.FindAll(".pdp-form button").Single(b => b.TextContent.Trim() == "Pedir reembolso").ClickAsync(new());
        // Submitting with the amount left at zero is refused with a toast.
        panel.WaitForAssertion(() => Assert.Contains("Valor do pagamento deve ser maior que zero.", _toasts), Wait);
        await TypeAsync(panel.Find(".pdp-form input.e-numerictextbox"), "6");
        await panel.FindAll(".pdp-form button").Single(b => b.TextContent.Trim() == "Pedir reembolso").ClickAsync(new());
        panel.WaitForAssertion(() => Assert.Contains("Reembolso pedido.", _toasts), Wait);
        // After the refund, the callback reports it as submitted and no longer offers another
        // refund.
        Assert.True(changed!.RefundSubmitted);
        Assert.False(changed.CanRequestRefund);
    }

    /// <summary>
    /// Posts a courier-side update with the external id "uber-" plus the order id, the status name
    /// as its text, and a courier name in the details.
    /// </summary>
    private async Task UberUpdateAsync(Guid orderId, PartnerDeliveryStatus status)
    {
        (await StubAsync($"/stub/delivery/{orderId}", new PartnerDeliveryUpdate("uber-" + orderId, status, status.ToString(),
            Details: new PartnerDeliveryDetails(CourierName: "Ana Uber")))).EnsureSuccessStatusCode();
    }

    /// <summary>
    /// Packs the status into a tuple so that one assertion compares the ids, configured, webhook
    /// key and Pincode together.
    /// </summary>
    private async Task<(string, string, bool, bool, bool)> StatusAsync()
    {
        var status = (await Uber.GetStatusAsync()).Data!;
        return (status.CustomerId, status.ClientId, status.Configured, status.HasWebhookKey, status.Pincode);
    }
}
