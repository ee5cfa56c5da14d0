/*
 * Splits a Mercado Pago x-signature header into comma-separated key=value pairs and returns the ts
 * and v1 values, each null when missing or when the header is blank.
 */
namespace RalriVan.Shared.Security;

/// <summary>Extrai os campos do header <c>x-signature</c> do Mercado Pago (<c>ts=...,v1=...</c>) para montar o manifest.</summary>
public static class MercadoPagoSignature
{
    private const string TimestampKey = "ts";
    private const string HashKey = "v1";

    public static (string? Timestamp, string? Hash) Parse(string? header)
    {
        if (string.IsNullOrWhiteSpace(header)) return (null, null);
        var parts = header.Split(',', StringSplitOptions.TrimEntries | StringSplitOptions.RemoveEmptyEntries);
        // Each pair splits on the first '=' only, so values may contain '='. Pairs without '=' are
        // dropped, and a repeated key keeps its first value, e.g. "ts=1,ts=2" gives "1".
        var values = parts
            .Select(part => part.Split('=', 2, StringSplitOptions.TrimEntries))
            .Where(pair => pair.Length == 2)
            .GroupBy(pair => pair[0], StringComparer.Ordinal)
            .ToDictionary(g => g.Key, g => g.First()[1], StringComparer.Ordinal);
        return (values.GetValueOrDefault(TimestampKey), values.GetValueOrDefault(HashKey));
    }
}
