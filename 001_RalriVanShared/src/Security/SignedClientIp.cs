using System.Net;
using System.Security.Cryptography;
using System.Text;

namespace RalriVan.Shared.Security;

/// <summary>Propaga o IP do cliente internamente — edge → gateway → Identity. Decisões de segurança não podem confiar no header solto/forjável (auth-less): o Identity só aceita o IP se o valor bate com a assinatura HMAC e o repasse partiu do gateway.</summary>
public static class SignedClientIp
{
    public const string IpHeader = "X-Client-IP";
    public const string SignatureHeader = "X-Client-IP-Signature";

    /// <summary>
    /// The "client-ip|" prefix ties this HMAC to the IP purpose, so a digest computed over the bare
    /// IP or with another prefix does not match.
    /// </summary>
    public static string Sign(string ip, string key)
    {
        var hash = HMACSHA256.HashData(Encoding.UTF8.GetBytes(key), Encoding.UTF8.GetBytes("client-ip|" + ip));
        // Lowercase hex, 64 characters; Verify compares against this exact form, so an uppercase
        // signature fails.
        return Convert.ToHexStringLower(hash);
    }

    /// <summary>IP normalizado confiável, ou null se ausente/forjado/sem repasse assinado.</summary>
    public static string? Verify(string? ip, string? signature, string key)
    {
        // Without a key nothing is trusted, so a missing configuration yields null, not an
        // unchecked IP.
        if (string.IsNullOrEmpty(key) || string.IsNullOrEmpty(ip)) return null;
        if (!IPAddress.TryParse(ip, out var address)) return null;
        return SecretComparer.Matches(signature, Sign(ip, key)) ? address.ToString() : null;
    }
}
