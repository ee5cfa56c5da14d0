/*
 * Defines an immutable checkout request in which only the cart key is required; every other value
 * defaults to null or false, so a caller may send just that key and fill in the rest as needed.
 */
using RalriVan.Shared.Enums;

/**
 * Carga útil de checkout recebida do cliente: dados do cliente, da entrega, do pagamento, cupom e aniversário.
 */
namespace RalriVan.Shared.Models.Order;

/// <summary>
/// As a positional record, two requests compare equal when every field matches. No ranges are
/// checked here, so the installment count, day and month may hold any integer.
/// </summary>
public record CheckoutRequest(
	Guid CartKey,
	string? CustomerName = null,
	string? CustomerPhone = null,
	string? DeliveryAddress = null,
	Guid? NeighborhoodId = null,
	PaymentMethod? PaymentMethod = null,
	string? Observations = null,
	string? QrToken = null,
	string? CardToken = null,
	string? PaymentMethodId = null,
	int? Installments = null,
	string? Issuer = null,
	string? PayerDocument = null,
	bool PayOnline = false,
	decimal? ChangeFor = null,
	string? DeliveryAddressComplement = null,
	string? DeviceId = null,
	string? ReturnUrl = null,
	Guid? GatewayId = null,
	string? DeliveryNumber = null,
	double? DeliveryLatitude = null,
	double? DeliveryLongitude = null,
	string? PaymentTypeId = null,
	bool WhatsAppUpdates = false,
	string? CouponCode = null,
	bool UseSavedAddress = false,
	int? BirthDay = null,
	int? BirthMonth = null);
