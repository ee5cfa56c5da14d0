// Stand-in for the backend API, written for RalriVan: the store's monthly fee (invoices) and the
// company block.
using DegustApi.Settings;
using RalriVan.Shared.Enums;
using RalriVan.Shared.Models.Billing;

namespace DegustApi.Store;

/// <summary>One month's fee. Unpaid until POST /stub/billing/invoices/{id}/paid.</summary>
public sealed class InvoiceRecord
{
    public Guid Id { get; init; } = Guid.NewGuid();
    public DateOnly Reference { get; init; }
    public decimal Amount { get; init; }
    public DateOnly DueDate { get; init; }
    public DateTimeOffset? PaidAt { get; set; }

    public BillingInvoiceResponse ToResponse(DateOnly today) =>
        new(Id, Reference, Amount, DueDate, DueDate.DayNumber - today.DayNumber);
}

/// <summary>
/// The invoices issued so far and the block a /stub call set (null = free). Invoices are issued
/// month by month from the company's first month, when settings give a fee; the current one is
/// the oldest unpaid.
/// </summary>
public sealed class BillingRecord
{
    public List<InvoiceRecord> Invoices { get; } = [];
    public CompanyBlockReason? Block { get; set; }
    public DateOnly? IssuedThrough { get; set; }

    /// <summary>Issues the months not issued yet, up to today's (DueDay past the month's end falls on its last day).</summary>
    public void IssueThrough(DateOnly today, DateOnly firstMonth, BillingSettings settings)
    {
        if (settings.MonthlyFee <= 0)
            return;
        var month = IssuedThrough?.AddMonths(1) ?? new DateOnly(firstMonth.Year, firstMonth.Month, 1);
        for (; month <= today; month = month.AddMonths(1))
        {
            var day = Math.Clamp(settings.DueDay, 1, DateTime.DaysInMonth(month.Year, month.Month));
            Invoices.Add(new InvoiceRecord { Reference = month, Amount = settings.MonthlyFee, DueDate = new(month.Year, month.Month, day) });
            IssuedThrough = month;
        }
    }

    public List<InvoiceRecord> Unpaid() =>
        [.. Invoices.Where(i => i.PaidAt is null).OrderBy(i => i.DueDate).ThenBy(i => i.Reference)];
}
