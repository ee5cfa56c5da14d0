/*
 * Immutable payment summary with method, amount, paid and online flags, and a nullable ChangeFor
 * amount.
 */
using RalriVan.Shared.Enums;

namespace RalriVan.Shared.Models.Courier;

public record CourierPaymentResponse(PaymentMethod Method, decimal Amount, bool Paid, bool Online, decimal? ChangeFor);
