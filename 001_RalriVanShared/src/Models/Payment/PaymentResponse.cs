/*
 * Returns one payment's state to callers, pairing method, amount and status with its gateway
 * response and timestamps; the trailing parameters default to null or false, so callers may leave
 * them out.
 */
using System.ComponentModel.DataAnnotations;
using RalriVan.Shared.Enums;
using RalriVan.Shared.Models.Gateway;

namespace RalriVan.Shared.Models.Payment;

public record PaymentResponse(
    Guid Id,
    PaymentMethod Method,
    decimal Amount,
    PaymentStatus Status,
    string ExternalReference,
    GatewayResponse Gateway,
    DateTimeOffset CreatedAt,
    DateTimeOffset? UpdatedAt,
    string? CardBrand = null,
    decimal? ChangeFor = null,
    IFoodPaymentMethod? IFoodMethod = null,
    string? IFoodWallet = null,
    bool Upfront = false);
