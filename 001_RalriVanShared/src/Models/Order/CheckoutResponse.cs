using RalriVan.Shared.Models.Menu;
using RalriVan.Shared.Models.Payment;

/**
 * Resultado do checkout: o pedido criado, o pagamento no provedor quando houver e a mensagem de erro do
 * pagamento quando houver.
 */
namespace RalriVan.Shared.Models.Order;

/// <summary>
/// Order is always required; Payment and PaymentError default to null, so a reply may carry
/// neither.
/// </summary>
public record CheckoutResponse(
	MenuOrderResponse Order,
	PaymentProviderResponse? Payment = null,
	string? PaymentError = null);
