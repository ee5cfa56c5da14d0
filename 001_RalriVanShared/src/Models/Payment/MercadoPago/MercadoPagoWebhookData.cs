/*
 * Binds a Mercado Pago webhook's data object: a string id plus an optional status that stays null
 * when the JSON omits it.
 */
using System.Text.Json.Serialization;
using RalriVan.Shared.Enums;

namespace RalriVan.Shared.Models.Payment.MercadoPago;

public record MercadoPagoWebhookData(
    [property: JsonPropertyName("id")] string Id,
    [property: JsonPropertyName("status")] string? Status = null);
