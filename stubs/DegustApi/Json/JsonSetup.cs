// Stand-in for the backend API, written for RalriVan: the JSON the app sends and reads.
using System.Text.Json;

namespace DegustApi.Json;

/// <summary>
/// One set of options for the REST endpoints and the hub: camelCase names, names read in any case,
/// enums as <see cref="EnumNumberConverter"/> says. Dates, DateOnly, TimeOnly and TimeSpan keep the
/// serializer's ISO forms, which are the ones the app writes.
/// </summary>
public static class JsonSetup
{
    public static void Apply(JsonSerializerOptions options)
    {
        options.PropertyNamingPolicy = JsonNamingPolicy.CamelCase;
        options.PropertyNameCaseInsensitive = true;
        options.Converters.Add(new EnumNumberConverter());
    }
}
