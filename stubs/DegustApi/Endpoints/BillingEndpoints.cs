// Stand-in for the backend API, written for RalriVan: /api/v1/company/billing (the monthly fee and
// its Pix) and the /stub calls of the billing platform (issue an invoice, mark it paid, block or
// free the company).
using DegustApi.Settings;
using DegustApi.Store;
using RalriVan.Shared.Enums;
using RalriVan.Shared.Exceptions;
using RalriVan.Shared.Models.Billing;
using RalriVan.Shared.Rules;

namespace DegustApi.Endpoints;

/// <summary>
/// The current invoice is the oldest unpaid one; DaysToDue counts from today in Brazil (negative =
/// overdue) and the notice shows from BillingSettings.NoticeDays before the due date. No payment
/// is ever seen here: an invoice stays unpaid until its /stub "paid" call, which also frees a
/// company blocked for an overdue fee once nothing overdue is left (CompanyBlockRules.MessageOf).
/// The block itself is answered by <see cref="Security.CompanyBlock"/>.
/// </summary>
public static class BillingEndpoints
{
    public static IEndpointRouteBuilder MapBillingEndpoints(this IEndpointRouteBuilder app)
    {
        var stub = app.MapStubEndpoints();
        var billing = app.MapGroup("/api/v1/company/billing");

        billing.MapGet("", (DataStore store, IConfiguration configuration) =>
        {
            var settings = SettingsOf(configuration);
            var today = StoreRules.BrazilToday();
            return store.Write(s =>
            {
                var unpaid = Issue(s, settings, today);
                var invoice = unpaid.FirstOrDefault()?.ToResponse(today);
                return new BillingStatusResponse(invoice!, unpaid.Count,
                    invoice is not null && invoice.DaysToDue <= settings.NoticeDays, settings.PixEnabled);
            });
        });

        billing.MapPost("/pix", (DataStore store, IConfiguration configuration) =>
        {
            var settings = SettingsOf(configuration);
            var today = StoreRules.BrazilToday();
            return store.Write(s =>
            {
                var invoice = Issue(s, settings, today).FirstOrDefault() ?? throw BillingException.ThrowNothingToPay();
                if (!settings.PixEnabled || string.IsNullOrWhiteSpace(settings.PixKey))
                    throw BillingException.ThrowPixUnavailable();
                return new BillingPixResponse(invoice.Id, invoice.Amount,
                    PixBrCode.ForOrder(settings.PixKey, settings.ReceiverName, settings.ReceiverCity, invoice.Amount, null),
                    invoice.PaidAt is not null);
            });
        });

        stub.MapPost("/billing/invoices", (InvoiceStub request, DataStore store, IConfiguration configuration) =>
        {
            var settings = SettingsOf(configuration);
            var today = StoreRules.BrazilToday();
            return store.Write(s =>
            {
                Issue(s, settings, today);
                var invoice = new InvoiceRecord
                {
                    Reference = request.Reference ?? new DateOnly(request.DueDate.Year, request.DueDate.Month, 1),
                    Amount = request.Amount ?? settings.MonthlyFee,
                    DueDate = request.DueDate,
                };
                s.Billing.Invoices.Add(invoice);
                return invoice.ToResponse(today);
            });
        });

        stub.MapPost("/billing/invoices/{id:guid}/paid", (Guid id, DataStore store, TimeProvider clock) =>
        {
            var today = StoreRules.BrazilToday();
            return store.Write(s =>
            {
                var invoice = s.Billing.Invoices.FirstOrDefault(i => i.Id == id) ?? throw BillingException.ThrowNothingToPay();
                invoice.PaidAt ??= clock.GetUtcNow();
                if (s.Billing.Block == CompanyBlockReason.OverduePayment && s.Billing.Unpaid().All(i => i.DueDate >= today))
                    s.Billing.Block = null;
                return invoice.ToResponse(today);
            });
        });

        stub.MapPost("/company/block", (BlockStub request, DataStore store) =>
        {
            if (!Enum.IsDefined(request.Reason))
                throw new BadHttpRequestException("reason");
            store.Write(s => s.Billing.Block = request.Reason);
            return Results.NoContent();
        });

        stub.MapPost("/company/unblock", (DataStore store) =>
        {
            store.Write(s => s.Billing.Block = null);
            return Results.NoContent();
        });

        return app;
    }

    /// <summary>The billing platform issuing an invoice; Reference defaults to the due month, Amount to the monthly fee.</summary>
    public sealed record InvoiceStub(DateOnly DueDate, DateOnly? Reference = null, decimal? Amount = null);

    public sealed record BlockStub(CompanyBlockReason Reason);

    private static BillingSettings SettingsOf(IConfiguration configuration) =>
        configuration.GetSection(BillingSettings.Section).Get<BillingSettings>() ?? new();

    private static List<InvoiceRecord> Issue(DataStore s, BillingSettings settings, DateOnly today)
    {
        s.Billing.IssueThrough(today, DateOnly.FromDateTime(StoreRules.ToBrazil(s.Company.CreatedAt)), settings);
        return s.Billing.Unpaid();
    }
}
