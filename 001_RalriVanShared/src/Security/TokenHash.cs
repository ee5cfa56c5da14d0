/*
 * Hashes a token as SHA-256 over its UTF-8 bytes and returns 64 lowercase hex characters.
 */
using System.Security.Cryptography;
using System.Text;

namespace RalriVan.Shared.Security;

public static class TokenHash
{
    public static string Of(string token)
    {
        var hash = SHA256.HashData(Encoding.UTF8.GetBytes(token));
        return Convert.ToHexStringLower(hash);
    }
}
