using System.Text.Json;
using System.Text.Json.Nodes;

namespace RalriVan.Shared.Security;

/// <summary>Mascara campos sensíveis antes de logar payloads.</summary>
public static class LogRedaction
{
    /// <summary>Marcador inserido no lugar do valor mascarado.</summary>
    public const string Redacted = "[REDIGIDO]";

    /// <summary>
    /// Matching ignores case, so "Email", "EMAIL" and "email" are all masked; snake_case and
    /// camelCase spellings are separate entries because no name normalization happens.
    /// </summary>
    private static readonly HashSet<string> SensitiveFields = new(StringComparer.OrdinalIgnoreCase)
    {
        // Credenciais e tokens de autenticação
        "password", "newPassword", "currentPassword", "oldPassword", "confirmPassword",
        "token", "accessToken", "refreshToken", "cardToken", "clientSecret", "secret", "apiKey",
        // Identificação pessoal (LGPD)
        "payerDocument", "customerDocument", "document", "cpf", "taxId", "identification",
        "phone", "customerPhone", "email", "payerEmail", "customerName", "payerName",
        "first_name", "last_name",
        // Endereço e localização de entrega (LGPD / rastreamento)
        "address", "deliveryAddress", "deliveryAddressComplement", "deliveryNumber",
        "deliveryLatitude", "deliveryLongitude", "phone_number", "lat", "lng", "latitude", "longitude"
    };

    /// <summary>Mascara os campos sensíveis de um corpo JSON. Retorna o corpo intacto quando estiver vazio ou não for JSON.</summary>
    public static string Json(string body)
    {
        // Null or empty bodies come back unchanged so callers can log them as they are.
        if (string.IsNullOrEmpty(body)) return body;
        try
        {
            // A body that is the JSON literal null parses to a null node, and is returned as
            // received.
            var node = JsonNode.Parse(body);
            if (node is null) return body;
            RedactFields(node);
            // The output is re-serialized, so whitespace and formatting may differ from the input
            // even when nothing was masked.
            return node.ToJsonString();
        }
        catch (JsonException)
        {
            // Non-JSON text is logged unmasked; only JSON bodies get field masking.
            return body;
        }
    }

    private static void RedactFields(JsonNode node)
    {
        switch (node)
        {
            case JsonObject obj:
                // ToList snapshots the pairs, because assigning obj[key] while enumerating the
                // object itself would throw.
                foreach (var (key, child) in obj.ToList())
                {
                    // A matching key has its whole value replaced, including nested objects or
                    // arrays, so nothing under it is visited.
                    if (SensitiveFields.Contains(key))
                        obj[key] = Redacted;
                    else if (child is not null)
                        RedactFields(child);
                }
                break;
            case JsonArray arr:
                foreach (var child in arr)
                    if (child is not null) RedactFields(child);
                break;
        }
    }
}
