// Stand-in for the backend API, written for RalriVan: how enums travel.
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace DegustApi.Json;

/// <summary>
/// Reads an enum as a name in any case (camelCase from the app's options, PascalCase from its
/// hand-built bodies, flags as "counter, table") or as a number (PaymentService posts with Web
/// defaults), and writes it as a number: the only form every reader in the app accepts, including
/// the one that reads PaymentProviderResponse without an enum converter. Enums that name their
/// own converter (Role) keep it.
/// </summary>
public sealed class EnumNumberConverter : JsonConverterFactory
{
    private static readonly JsonStringEnumConverter Names = new(JsonNamingPolicy.CamelCase, allowIntegerValues: true);

    public override bool CanConvert(Type typeToConvert) =>
        typeToConvert.IsEnum && typeToConvert.GetCustomAttribute<JsonConverterAttribute>() is null;

    public override JsonConverter CreateConverter(Type typeToConvert, JsonSerializerOptions options) =>
        (JsonConverter)Activator.CreateInstance(
            typeof(Converter<>).MakeGenericType(typeToConvert), Names.CreateConverter(typeToConvert, options))!;

    private sealed class Converter<T>(JsonConverter reader) : JsonConverter<T> where T : struct, Enum
    {
        private readonly JsonConverter<T> _reader = (JsonConverter<T>)reader;

        public override T Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options) =>
            _reader.Read(ref reader, typeToConvert, options);

        public override void Write(Utf8JsonWriter writer, T value, JsonSerializerOptions options) =>
            writer.WriteNumberValue(Convert.ToInt64(value));
    }
}
