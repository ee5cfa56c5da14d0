/*
 * Drives a delivery order that is ready to leave through both ways of sending it out, using the
 * app's services, its store and the rendered order manager. Each test first builds a fresh order
 * with ReadyDeliveryAsync. It then acts partly through service calls and partly by clicking the
 * order's card, and checks each outcome by re-reading the order from app.Store with Stored. Events
 * from the courier app and from the partner are played through /stub calls, and toasts are checked
 * in _toasts. The partner test saves credentials and removes them in finally, so they never
 * outlive that test.
 */
using System.Net.Http.Json;
using Bunit;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.DependencyInjection;
using RalriVan.Components.Layout;
using RalriVan.Components.Pages.Orders;
using RalriVan.Services.Auth.Interfaces;
using RalriVan.Services.Courier.Interfaces;
using RalriVan.Services.Delivery.Interfaces;
using RalriVan.Services.Notification.Interfaces;
using RalriVan.Services.Order.Interfaces;
using RalriVan.Services.Uber.Interfaces;
using RalriVan.Shared.Enums;
using RalriVan.Shared.Models.Auth;
using RalriVan.Shared.Models.Courier;
using RalriVan.Shared.Models.Delivery;
using RalriVan.Shared.Models.Order;
using RalriVan.Shared.Models.Uber;

namespace RalriVan.Tests.Jobs;

/// <summary>Sending a ready delivery order out: with one of the store's couriers from the order manager, or with a partner (Uber).</summary>
[Collection(AppCollection.Name)]
public class DeliveryTests(AppFixture fixture) : JobTest(fixture)
{
    public override async Task InitializeAsync()
    {
        // The base setup runs first and OnlineAsync after it, and both finish before any test body
        // runs.
        await base.InitializeAsync();
        await OnlineAsync();
    }

    private IOrderService Orders => app.Services.GetRequiredService<IOrderService>();

    /// <summary>
    /// Reads the order straight from app.Store and maps it with ToResponse, so each call inside a
    /// WaitForAssertion retry sees the latest stored state rather than an earlier snapshot. Single
    /// throws if the id is absent.
    /// </summary>
    private OrderResponse Stored(Guid id) => app.Store.Read(s => s.Orders.Single(o => o.Id == id).ToResponse(s));

    /// <summary>A delivery order of sodas (nothing for the kitchen), moved to ready.</summary>
    private async Task<(OrderCatalog Catalog, OrderResponse Order)> ReadyDeliveryAsync()
    {
        var c = await OrderCatalog.CreateAsync(app.Services);
        // The counter order of two sodas gets a phone, an address made unique by the catalog's
        // tag, a number and the catalog's neighborhood, so its card can later be found by that
        // tag.
        var order = (await Orders.CreateAsync(c.Counter(c.Line(c.Soda, 2)) with
        {
            CustomerPhone = "11987654321", DeliveryAddress = "Rua " + c.Tag, DeliveryNumber = "1", NeighborhoodId = c.Neighborhood.Id,
        })).Data!;
        // The status change must succeed here, because both tests call a courier or partner only
        // for an order that is already ReadyForDelivery.
        Assert.True((await Orders.UpdateStatusAsync(order.Id, OrderStatus.ReadyForDelivery)).Success);
        return (c, order);
    }

    [Fact]
    public async Task OwnCourierIsCalledFromTheCardFollowedAndCancelled()
    {
        var (c, order) = await ReadyDeliveryAsync();
        // The phone is "119" plus eight random digits, eleven digits in all, so repeated runs
        // rarely reuse a number. Data! assumes that creation succeeded.
        var courier = (await app.Services.GetRequiredService<ICourierService>().CreateAsync(new CreateCourierRequest(
            "Moto " + c.Tag, "119" + Random.Shared.Next(10000000, 99999999), "Moto", "ABC1D23", "Senha@1"))).Data!;

        using var context = app.Render();
        context.Render<MainLayout>(p => p.Add(l => l.Body, b => b.AddContent(0, "")));
        IRenderedComponent<IComponent> page = context.Render<OrderManager>();
        // Card is a local function that queries again on every call, because re-renders replace
        // the DOM elements. Single requires exactly one card carrying this order's customer tag.
        AngleSharp.Dom.IElement Card() => page.FindAll(".om-card").Single(e => e.TextContent.Contains("Cliente " + c.Tag));
        page.WaitForAssertion(() => Card(), Wait);

        await Click(() => Card().QuerySelectorAll("button").First(b => b.TextContent.Trim() == "Chamar entregador"));
        page.WaitForAssertion(() => Assert.Contains(page.FindAll(".cd-option"), e => e.TextContent.Contains(courier.Name)), Wait);
        await Click(() => page.FindAll(".cd-option").First(e => e.TextContent.Contains(courier.Name)));
        // The courier's name and the Sent status must match together. Stored is read again on
        // every retry until they match or Wait runs out.
        page.WaitForAssertion(() => Assert.Equal((courier.Name, CourierAssignmentStatus.Sent), (Stored(order.Id).CourierName, Stored(order.Id).CourierStatus)), Wait);
        // Assigning a courier to an order that already has one is refused with this message.
        Assert.Equal("Este pedido já está com um entregador ou com a Uber.",
            (await app.Services.GetRequiredService<ICourierService>().AssignAsync(order.Id, courier.Id)).ErrorMessage);

        // The courier accepts in the courier app: this user hears of it.
        (await StubAsync($"/stub/courier/{order.Id}/Accepted")).EnsureSuccessStatusCode();
        // Eventually retries until the acceptance toast, which starts with the courier's name, has
        // arrived.
        await Eventually(() => Assert.Contains(_toasts, t => t.StartsWith($"{courier.Name} aceitou")));
        page.WaitForAssertion(() => Assert.Contains(courier.Name, Card().TextContent), Wait);

        // Cancelling from the card marks the assignment Cancelled in the store and raises the
        // toast checked after it.
        await Click(() => Card().QuerySelectorAll("button").First(b => b.TextContent.Trim() == "Cancelar entregador"));
        page.WaitForAssertion(() => Assert.Equal(CourierAssignmentStatus.Cancelled, Stored(order.Id).CourierStatus), Wait);
        Assert.Contains("Entrega cancelada. O entregador foi avisado.", _toasts);
    }

    [Fact]
    public async Task PartnerDeliveryIsQuotedRequestedFollowedAndCancelled()
    {
        var (c, order) = await ReadyDeliveryAsync();
        var uber = app.Services.GetRequiredService<IUberApiService>();
        // The credentials are built from the tag, so each run saves its own. The try/finally
        // removes them even when an assertion fails.
        Assert.True((await uber.SaveCredentialsAsync(new("cliente-" + c.Tag, "id-" + c.Tag, "segredo", ""))).Success);
        try
        {
            var partners = app.Services.GetRequiredService<IPartnerDeliveryService>();
            Assert.Contains(DeliveryPartner.Uber, await partners.GetPartnersAsync());
            // The quote is the store's own freight and estimated time: Uber is not called here.
            var quote = Assert.Single((await partners.QuoteAsync(order.Id, 10)).Data!);
            // The single quote carries a fee of 7, taken from the store's freight for this order.
            Assert.Equal((DeliveryPartner.Uber, (decimal?)7m), (quote.Partner, quote.Fee));
            // A request whose quote id does not match the quote just given is refused.
            Assert.False((await partners.RequestAsync(order.Id, DeliveryPartner.Uber, "outra")).Success);
            // With the right quote id, the order records the partner, a Searching status and the
            // quoted fee of 7.
            var requested = (await partners.RequestAsync(order.Id, DeliveryPartner.Uber, quote.QuoteId)).Data!;
            Assert.Equal((DeliveryPartner.Uber, PartnerDeliveryStatus.Searching, 7m), (requested.DeliveryPartner, requested.PartnerDeliveryStatus, requested.PartnerDeliveryFee));

            (await StubAsync($"/stub/delivery/{order.Id}", new PartnerDeliveryUpdate("d-" + c.Tag, PartnerDeliveryStatus.GoingToPickup, "pickup",
                Details: new PartnerDeliveryDetails(CourierName: "Ana Uber")))).EnsureSuccessStatusCode();
            // After the stubbed GoingToPickup update, GetAsync reports the partner courier's name
            // and allows edits at this stage.
            var delivery = await partners.GetAsync(order.Id);
            Assert.Equal(("Ana Uber", PartnerDeliveryStatus.GoingToPickup, true), (delivery!.CourierName, delivery.Status, delivery.CanEdit));

            (await StubAsync($"/stub/delivery/{order.Id}/address-change", new DeliveryAddressChangeResponse("Avenida " + c.Tag, DateTimeOffset.UtcNow.AddMinutes(5)))).EnsureSuccessStatusCode();
            // Accepting the partner's address change replaces the order's address with the one
            // sent.
            Assert.True((await partners.AnswerAddressChangeAsync(order.Id, accept: true)).Success);
            // The partner's line stands alone: nothing of the old number is left.
            Assert.Equal(("Avenida " + c.Tag, (string?)null), (Stored(order.Id).DeliveryAddress, Stored(order.Id).DeliveryNumber));
            // This change was already answered, so a second answer to it fails.
            Assert.False((await partners.AnswerAddressChangeAsync(order.Id, accept: false)).Success);

            // EditDeliveryAsync stores the tip of 5 and the notes trimmed of their outer spaces,
            // and GetAsync then reports those notes.
            Assert.Equal((5m, "Portão azul"), ((await uber.EditDeliveryAsync(order.Id, new(" Portão azul ", 5m))).Data!.Tip, (await partners.GetAsync(order.Id))!.CourierNotes));

            // Uber lists its reasons: a code not among them is refused, and the card's cancel asks for one of them.
            (await StubAsync($"/stub/delivery/{order.Id}/cancel-reasons", new[] { new DeliveryCancelReasonResponse("LATE", "Entregador atrasado"), new DeliveryCancelReasonResponse("OTHER", "Outro") })).EnsureSuccessStatusCode();
            Assert.Equal("Motivo de cancelamento inválido.", (await partners.CancelAsync(order.Id, "NOPE")).ErrorMessage);
            using var context = app.Render();
            context.Render<MainLayout>(p => p.Add(l => l.Body, b => b.AddContent(0, "")));
            IRenderedComponent<IComponent> page = context.Render<OrderManager>();
            AngleSharp.Dom.IElement Card() => page.FindAll(".om-card").Single(e => e.TextContent.Contains("Cliente " + c.Tag));
            page.WaitForAssertion(() => Card(), Wait);
            // The card's handler waits for the dialog's answer.
            var cancelling = Card().QuerySelectorAll("button").First(b => b.TextContent.Trim() == "Cancelar entrega").ClickAsync(new());
            // The dialog lists the reasons in the order the stub sent them.
            page.WaitForAssertion(() => Assert.Equal(["Entregador atrasado", "Outro"], page.FindAll(".e-dialog .cg-option").Select(e => e.TextContent)), Wait);
            await Click(() => page.FindAll(".e-dialog .cg-option").First(e => e.TextContent == "Entregador atrasado"));
            // Last takes the final button inside the dialog with this text, which is the dialog's
            // confirm and not the card's button of the same name.
            await Click(() => page.FindAll(".e-dialog button").Last(b => b.TextContent.Trim() == "Cancelar entrega"));
            // The task is awaited only now, once the dialog has been answered and the card's
            // handler can finish.
            await cancelling;
            page.WaitForAssertion(() => Assert.Equal(PartnerDeliveryStatus.Cancelled, Stored(order.Id).PartnerDeliveryStatus), Wait);
            Assert.Contains("Cancelamento da entrega enviado.", _toasts);
            // Once it ended, Uber takes one refund request and no more changes.
            Assert.True((await uber.RequestRefundAsync(order.Id, new("NOT_DELIVERED", 7m, ""))).Data!.RefundSubmitted);
            // Edits are refused once the delivery has ended.
            Assert.False((await uber.EditDeliveryAsync(order.Id, new(null, 1m))).Success);
        }
        finally
        {
            // Runs whether or not the test body failed, so no other test sees these credentials.
            await uber.RemoveCredentialsAsync();
        }
    }
}
