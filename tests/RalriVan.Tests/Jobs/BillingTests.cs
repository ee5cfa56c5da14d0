/*
 * Drives the monthly fee through BillingNotice and the app's ICompanyService and ICompanyGate,
 * while invoices, payments and the company block are set up by posts to /stub routes. All tests
 * share one server, so each test starts with no unpaid invoice and ends with the company
 * unblocked. The tests read Gate.Reason and Gate.IsDisabled only right after a GetBillingAsync
 * call, so that call is what they rely on to bring the gate up to date. While an overdue block
 * holds, the gateway list comes back null.
 */
using System.Net.Http.Json;
using Bunit;
using Microsoft.Extensions.DependencyInjection;
using RalriVan.Components.Shared;
using RalriVan.Services.Auth.Interfaces;
using RalriVan.Services.Config.Interfaces;
using RalriVan.Services.Gateway.Interfaces;
using RalriVan.Services.Offline;
using RalriVan.Shared.Enums;
using RalriVan.Shared.Models.Auth;
using RalriVan.Shared.Models.Billing;
using RalriVan.Shared.Rules;

namespace RalriVan.Tests.Jobs;

/// <summary>
/// The monthly fee notice, its Pix and the company block, through BillingNotice and the app's
/// services; the billing platform (invoices, payment, block) is played by /stub calls.
/// </summary>
[Collection(AppCollection.Name)]
public class BillingTests(AppFixture fixture) : JobTest(fixture)
{
    /// <summary>
    /// Both services are resolved from the app's container on every access.
    /// </summary>
    private ICompanyService Company => app.Services.GetRequiredService<ICompanyService>();
    private ICompanyGate Gate => app.Services.GetRequiredService<ICompanyGate>();

    /// <summary>
    /// The base setup runs first. The loop then pays each pending invoice in turn and stops once
    /// the billing answer has no invoice. A failed pay call throws instead of looping again.
    /// </summary>
    public override async Task InitializeAsync()
    {
        await base.InitializeAsync();
        // Shared server: start from nothing pending (the stand-in issues the month's fee unpaid).
        while ((await Company.GetBillingAsync()).Data?.Invoice is { } pending)
            await PayAsync(pending.Id);
    }

    /// <summary>
    /// The unblock must succeed or disposal throws. The billing call after it refreshes the app's
    /// gate, so the next test does not start from a blocked state.
    /// </summary>
    public override async Task DisposeAsync()
    {
        (await StubAsync("/stub/company/unblock", new { })).EnsureSuccessStatusCode();
        await Company.GetBillingAsync();
        await base.DisposeAsync();
    }

    private async Task PayAsync(Guid invoice) =>
        (await StubAsync($"/stub/billing/invoices/{invoice}/paid", new { })).EnsureSuccessStatusCode();

    private async Task<BillingInvoiceResponse> IssueAsync(int daysToDue, decimal amount)
    {
        // The due date is counted from today's date in Brazil. A daysToDue of 3 is due in three
        // days, and -2 was due two days ago.
        var response = await StubAsync("/stub/billing/invoices", new { dueDate = StoreRules.BrazilToday().AddDays(daysToDue), amount });
        response.EnsureSuccessStatusCode();
        // The response is read with the app's own JSON options, so it parses the way the app
        // would.
        return (await response.Content.ReadFromJsonAsync<BillingInvoiceResponse>(RalriVan.Utilities.JsonConfiguration.DefaultOptions))!;
    }

    [Fact]
    public async Task NoticeOffersThePixAndThePaidCallClearsIt()
    {
        var invoice = await IssueAsync(3, 123.45m);
        using var context = app.Render();
        var notice = context.Render<BillingNotice>();
        // The month is written as MMM/yyyy in the Brazil culture with any dots removed, and the
        // amount appears as R$ 123,45. The assertion is retried for up to 10 seconds.
        notice.WaitForAssertion(() => Assert.Contains(
            $"A mensalidade de {invoice.Reference.ToString("MMM/yyyy", BrazilCulture.Value).Replace(".", "")} (R$ 123,45) vence em 3 dias.",
            notice.Find(".bill-bar").TextContent), TimeSpan.FromSeconds(10));

        await notice.FindAll("button").Single(b => b.TextContent == "Pagar com Pix").ClickAsync(new());
        notice.WaitForAssertion(() => Assert.Equal("R$ " + 123.45m.ToString("N2"), notice.Find(".bill-amount").TextContent), TimeSpan.FromSeconds(10));
        // The Pix fetched through the service points at the same invoice and is not yet paid.
        var pix = (await Company.CreateBillingPixAsync()).Data!;
        Assert.Equal(invoice.Id, pix.InvoiceId);
        Assert.Contains("5406123.45", pix.QrCodeText);
        Assert.False(pix.Paid);

        await PayAsync(invoice.Id);
        // The paid call is made outside the page, and the notice changes without any further
        // click.
        notice.WaitForAssertion(() => Assert.Contains("Mensalidade paga", notice.Markup), TimeSpan.FromSeconds(12));
        var after = (await Company.GetBillingAsync()).Data!;
        Assert.Null(after.Invoice);
        Assert.Equal(0, after.PendingCount);
        // With nothing open, asking for a Pix fails with this message instead of returning data.
        Assert.Equal("Não há mensalidade em aberto.", (await Company.CreateBillingPixAsync()).ErrorMessage);
    }

    [Fact]
    public async Task OverdueBlockLeavesOnlyBillingOpenUntilThePaymentArrives()
    {
        // There are two open invoices, one two days late and one due in twenty days. Billing
        // reports the late one, with DaysToDue -2, and counts both as pending.
        var late = await IssueAsync(-2, 89.90m);
        var later = await IssueAsync(20, 89.90m);
        (await StubAsync("/stub/company/block", new { reason = "overduePayment" })).EnsureSuccessStatusCode();

        var billing = await Company.GetBillingAsync();
        Assert.Equal((late.Id, -2, 2, true), (billing.Data!.Invoice.Id, billing.Data.Invoice.DaysToDue, billing.Data.PendingCount, billing.Data.Notice));
        Assert.Equal(CompanyBlockReason.OverduePayment, Gate.Reason);
        // While the overdue block holds, the gateway list returns null and the gate reads as
        // disabled.
        Assert.Null(await app.Services.GetRequiredService<IGatewayService>().GetAllAsync());
        Assert.True(Gate.IsDisabled);

        // Paying the late invoice is enough: the one due in twenty days becomes current and the
        // gate clears, with no unblock call.
        await PayAsync(late.Id);
        Assert.Equal(later.Id, (await Company.GetBillingAsync()).Data!.Invoice.Id);
        Assert.Null(Gate.Reason);
        Assert.NotNull(await app.Services.GetRequiredService<IGatewayService>().GetAllAsync());
    }

    [Fact]
    public async Task DisabledCompanyIsRefusedEverywhereUntilFreed()
    {
        (await StubAsync("/stub/company/block", new { reason = "disabled" })).EnsureSuccessStatusCode();
        var billing = await Company.GetBillingAsync();
        // A disabled company gets that reason's message as the billing error instead of data.
        Assert.Equal(CompanyBlockRules.MessageOf(CompanyBlockReason.Disabled), billing.ErrorMessage);
        Assert.Equal(CompanyBlockReason.Disabled, Gate.Reason);

        (await StubAsync("/stub/company/unblock", new { })).EnsureSuccessStatusCode();
        // After the unblock, the billing call succeeds again and the gate reason is cleared.
        Assert.True((await Company.GetBillingAsync()).Success);
        Assert.Null(Gate.Reason);
    }
}
