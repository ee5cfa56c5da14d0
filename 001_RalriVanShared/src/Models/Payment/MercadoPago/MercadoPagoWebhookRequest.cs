/*
 * Deserializes the envelope of a Mercado Pago webhook notification, mapping its snake_case JSON
 * keys onto properties through JsonPropertyName attributes.
 */
using System.Text.Json.Serialization;

namespace RalriVan.Shared.Models.Payment.MercadoPago;

/// <summary>
/// The nested data object binds to MercadoPagoWebhookData, and Id holds the notification's own
/// numeric id, separate from Data.Id. Only UserId is nullable, so a JSON null user_id binds.
/// </summary>
public record MercadoPagoWebhookRequest(
    [property: JsonPropertyName("action")] string Action,
    [property: JsonPropertyName("api_version")] string ApiVersion,
    [property: JsonPropertyName("data")] MercadoPagoWebhookData Data,
    [property: JsonPropertyName("date_created")] DateTime DateCreated,
    [property: JsonPropertyName("id")] long Id,
    [property: JsonPropertyName("live_mode")] bool LiveMode,
    [property: JsonPropertyName("type")] string Type,
    [property: JsonPropertyName("user_id")] long? UserId
);
