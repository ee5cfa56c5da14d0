/*
 * Data shapes for payments: a request naming an order, payment method and amount with optional
 * gateway details, plus containers for a gateway webhook's raw input and its outcome.
 */
using RalriVan.Shared.Enums;

namespace RalriVan.Shared.Models.Payment;

/// <summary>
/// Only OrderId, Method and Amount must be given; every other argument defaults to null when left
/// out.
/// </summary>
public record CreatePaymentRequest(
	Guid OrderId,
	PaymentMethod Method,
	decimal Amount,
	string? CardToken = null,
	int? Installments = null,
	string? PaymentMethodId = null,
	string? Issuer = null,
	string? PayerDocument = null,
	string? QrToken = null,
	string? DeviceId = null,
	string? ReturnUrl = null,
	Guid? GatewayId = null,
	string? ExternalReference = null,
	Guid? ClientRequestId = null,
	decimal? ChangeFor = null,
	string? PaymentTypeId = null,
	Guid? CartKey = null);

public class GatewayWebhookContext
{
	public string RawBody { get; set; } = string.Empty;

	public IReadOnlyDictionary<string, string> Headers { get; set; } = new Dictionary<string, string>();
}

public class GatewayWebhookResult
{
	/// <summary>
	/// Defaults to false, so a result whose flag is never set reads as not handled.
	/// </summary>
	public bool Handled { get; set; }

	public string? ExternalReference { get; set; }

	public PaymentStatus Status { get; set; }
}
