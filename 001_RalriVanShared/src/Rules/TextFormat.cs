/*
 * Checks string formats for hex colors, identifiers, DNS labels and fixed-length hex; null always
 * fails.
 */
namespace RalriVan.Shared.Rules;

public static class TextFormat
{
    private const int HexColorLength = 7;

    /// <summary>
    /// Accepts "#" followed by six hex digits of either case.
    /// </summary>
    public static bool IsHexColor(string? value) =>
        value is not null && value.Length == HexColorLength && value[0] == '#' &&
        value.Skip(1).All(char.IsAsciiHexDigit);

    public static bool IsIdentifier(string? value) =>
        !string.IsNullOrEmpty(value) && (char.IsAsciiLetter(value[0]) || value[0] == '_') &&
        value.All(c => char.IsAsciiLetterOrDigit(c) || c == '_');

    /// <summary>
    /// Accepts lowercase letters, digits and hyphens, from 1 to maxLength characters, with no
    /// hyphen at either end.
    /// </summary>
    public static bool IsDnsLabel(string? value, int maxLength) =>
        value is { Length: > 0 } label && label.Length <= maxLength && label[0] != '-' && label[^1] != '-' &&
        label.All(c => char.IsAsciiLetterLower(c) || char.IsAsciiDigit(c) || c == '-');

    /// <summary>
    /// Unlike IsHexColor, this accepts only lowercase hex digits, and the string must have exactly
    /// the given length.
    /// </summary>
    public static bool IsHex(string? value, int length) =>
        value is not null && value.Length == length && value.All(char.IsAsciiHexDigitLower);
}
