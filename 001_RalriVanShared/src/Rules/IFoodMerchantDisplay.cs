/*
 * Turns iFood merchant codes and details into Portuguese display text for the store screens.
 * Operation and SalesChannel translate known codes, while Type and Status also map blank input to
 * the "—" placeholder. Fields builds a fixed, ordered list of label/value rows through the private
 * Text and Date helpers, so every row has a printable value. AddressLine condenses an address into
 * one comma-separated line, or null when nothing is filled in.
 */
namespace RalriVan.Shared.Rules;

using System.Globalization;
using RalriVan.Shared.Models.IFood;

public static class IFoodMerchantDisplay
{
    /// <summary>
    /// Placeholder shown for any missing value, so a row is never blank.
    /// </summary>
    private const string Empty = "—";

    /// <summary>
    /// Matching ignores case, and any code not listed is returned unchanged rather than hidden.
    /// </summary>
    public static string Operation(string operation) => operation.ToUpperInvariant() switch
    {
        "DELIVERY" => "Entrega",
        "TAKEOUT" => "Retirada",
        "INDOOR" => "Consumo no local",
        _ => operation
    };

    public static string SalesChannel(string channel) => channel.ToUpperInvariant() switch
    {
        "MARKETPLACE" => "Marketplace",
        "DIGITAL_CATALOG" => "Cardápio digital",
        _ => channel
    };

    /// <summary>
    /// Both "GROCERY" and "GROCERIES" map to the same label, and null or whitespace gives the
    /// placeholder.
    /// </summary>
    public static string Type(string? type) => string.IsNullOrWhiteSpace(type)
        ? Empty
        : type.ToUpperInvariant() switch
        {
            "RESTAURANT" => "Restaurante",
            "GROCERY" or "GROCERIES" => "Mercado",
            _ => type
        };

    public static string Status(string? status) => string.IsNullOrWhiteSpace(status)
        ? Empty
        : status.ToUpperInvariant() switch
        {
            "AVAILABLE" => "Disponível",
            "UNAVAILABLE" => "Indisponível",
            _ => status
        };

    /// <summary>
    /// Row order here is the display order; a missing Address makes all address rows fall back to
    /// the placeholder through the null-conditional reads.
    /// </summary>
    public static IReadOnlyList<(string Label, string Value)> Fields(IFoodMerchantDetails details)
    {
        var address = details.Address;
        // Coordinates are shown only when both latitude and longitude are present, formatted with
        // the invariant culture so the decimal separator is always a dot, for example "-23.5,
        // -46.6".
        return
        [
            ("ID", Text(details.Id)),
            ("Nome", Text(details.Name)),
            ("Razão social", Text(details.CorporateName)),
            ("Descrição", Text(details.Description)),
            ("Tipo", Type(details.Type)),
            ("Status", Status(details.Status)),
            ("Ticket médio", details.AverageTicket is { } ticket ? ticket.ToString("C", BrazilCulture.Value) : Empty),
            ("Exclusiva", details.Exclusive is { } exclusive ? exclusive ? "Sim" : "Não" : Empty),
            ("Criada em", Date(details.CreatedAt)),
            ("Rua", Text(address?.Street)),
            ("Número", Text(address?.Number)),
            ("Bairro", Text(address?.District)),
            ("Cidade", Text(address?.City)),
            ("UF", Text(address?.State)),
            ("CEP", Text(address?.PostalCode)),
            ("País", Text(address?.Country)),
            ("Coordenadas", address is { Latitude: { } latitude, Longitude: { } longitude }
                ? $"{latitude.ToString(CultureInfo.InvariantCulture)}, {longitude.ToString(CultureInfo.InvariantCulture)}"
                : Empty)
        ];
    }

    public static string? AddressLine(IFoodMerchantAddress? address)
    {
        if (address is null) return null;
        // Blank parts are dropped before joining, so a street "Rua A" with no number and city "X"
        // gives "Rua A, X" with no empty slots.
        var parts = new[] { address.Street, address.Number, address.District, address.City, address.State }
            .Where(p => !string.IsNullOrWhiteSpace(p));
        var line = string.Join(", ", parts);
        // An address whose five parts are all blank yields null, not an empty string.
        return line.Length == 0 ? null : line;
    }

    private static string Text(string? value) => string.IsNullOrWhiteSpace(value) ? Empty : value;

    private static string Date(string? value)
    {
        if (string.IsNullOrWhiteSpace(value)) return Empty;
        // Text is parsed with the invariant culture, keeping any zone marker. Values with no zone
        // are shown as written, and values with a zone go to UTC and then through
        // StoreRules.ToBrazil. Text that does not parse is returned as is.
        return DateTime.TryParse(value, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out var date)
            ? (date.Kind == DateTimeKind.Unspecified ? date : StoreRules.ToBrazil(date.ToUniversalTime())).ToString("dd/MM/yyyy HH:mm", BrazilCulture.Value)
            : value;
    }
}
