/*
 * Immutable record wrapping one invoice together with a pending count and two boolean flags.
 */
namespace RalriVan.Shared.Models.Billing;

public record BillingStatusResponse(BillingInvoiceResponse Invoice, int PendingCount, bool Notice, bool PixEnabled);
