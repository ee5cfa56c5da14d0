using System.Security.Cryptography;
using System.Text;

namespace RalriVan.Shared.Security;

/// <summary>Comparação de segredos em tempo constante.</summary>
public static class SecretComparer
{
    /// <summary>Igual ao segredo configurado (nunca vazio), comparando em tempo constante.</summary>
    public static bool Matches(string? provided, string expected) =>
        !string.IsNullOrEmpty(provided)
        && !string.IsNullOrEmpty(expected)
        && FixedTimeEquals(provided, expected);

    /// <summary>
    /// Strings are compared as UTF-8 bytes; unequal lengths return false before the constant-time
    /// comparison.
    /// </summary>
    private static bool FixedTimeEquals(string a, string b)
    {
        var left = Encoding.UTF8.GetBytes(a);
        var right = Encoding.UTF8.GetBytes(b);
        return left.Length == right.Length && CryptographicOperations.FixedTimeEquals(left, right);
    }
}
