/*
 * Immutable record pairing an invoice id and amount with QR code text and a paid flag.
 */
namespace RalriVan.Shared.Models.Billing;

public record BillingPixResponse(Guid InvoiceId, decimal Amount, string QrCodeText, bool Paid);
