/*
 * Immutable positional record carrying one invoice's id, reference date, amount, due date and
 * days-to-due count.
 */
namespace RalriVan.Shared.Models.Billing;

public record BillingInvoiceResponse(Guid Id, DateOnly Reference, decimal Amount, DateOnly DueDate, int DaysToDue);
