/*
 * Shared System.Text.Json settings: camelCase names, case-insensitive reading, and enums read and
 * written as camelCase strings.
 */
using System.Text.Json;
using System.Text.Json.Serialization;

namespace RalriVan.Utilities;

public static class JsonConfiguration
{
    public static readonly JsonSerializerOptions DefaultOptions = new()
    {
        PropertyNameCaseInsensitive = true,
        PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
        Converters = { new JsonStringEnumConverter(JsonNamingPolicy.CamelCase) }
    };
}
