/*
 * Reads typed values from a loosely typed parameter dictionary in which each value may arrive
 * already typed or as text; every reader returns null when the dictionary, the key or a readable
 * value is missing.
 */
using RalriVan.Utilities;

namespace RalriVan.Components.Shared;

public static class GridParams
{
    // Leitura tolerante dos parâmetros: o valor pode chegar como texto ou já tipado.
    // Enums são lidos com IgnoreCase.
    private static object? Raw(IDictionary<string, object?>? p, string key)
        => p is not null && p.TryGetValue(key, out var v) ? v : null;

    /// <summary>
    /// Blank text becomes null and other text is trimmed, so "  abc " gives "abc".
    /// </summary>
    public static string? Str(IDictionary<string, object?>? p, string key)
        => Raw(p, key)?.ToString() is { } s && !string.IsNullOrWhiteSpace(s) ? s.Trim() : null;

    /// <summary>
    /// Text goes through bool.TryParse, so "True" or "false" in any case is accepted; anything else
    /// gives null.
    /// </summary>
    public static bool? Bool(IDictionary<string, object?>? p, string key)
        => Raw(p, key) is bool b ? b : bool.TryParse(Raw(p, key)?.ToString(), out var r) ? r : null;

    /// <summary>
    /// Parsing uses the invariant culture, so "42" gives 42 while "1,5" gives null.
    /// </summary>
    public static int? Int(IDictionary<string, object?>? p, string key)
        => Raw(p, key) is int i ? i
            : int.TryParse(Raw(p, key)?.ToString(), System.Globalization.NumberStyles.Integer,
                System.Globalization.CultureInfo.InvariantCulture, out var r) ? r : null;

    public static Guid? Guid(IDictionary<string, object?>? p, string key)
        => Raw(p, key) is Guid g ? g
            : System.Guid.TryParse(Raw(p, key)?.ToString(), out var r) ? r : null;

    /// <summary>
    /// A DateTime is turned into a DateTimeOffset by the constructor, which takes the offset from
    /// its Kind; text is parsed with the invariant culture.
    /// </summary>
    public static DateTimeOffset? Date(IDictionary<string, object?>? p, string key)
        => Raw(p, key) is DateTimeOffset d ? d
            : Raw(p, key) is DateTime n ? new DateTimeOffset(n)
            : DateTimeOffset.TryParse(Raw(p, key)?.ToString(),
                System.Globalization.CultureInfo.InvariantCulture,
                System.Globalization.DateTimeStyles.None, out var r) ? r : null;

    /// <summary>
    /// A boxed int is accepted only when it is a defined member; text is matched ignoring case, so
    /// "active" reads as Active.
    /// </summary>
    public static T? Enum<T>(IDictionary<string, object?>? p, string key) where T : struct, System.Enum
        => Raw(p, key) is T t ? t
            : Raw(p, key) is int i && System.Enum.IsDefined(typeof(T), i) ? (T)(object)i
            : System.Enum.TryParse<T>(Raw(p, key)?.ToString(), true, out var r) ? r : null;
}
