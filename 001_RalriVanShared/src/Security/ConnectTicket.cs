/*
 * Builds and checks tickets of the form base64url(payload) + "." + base64url(HMAC-SHA256 of
 * payload), where the payload is the lowercased host, the expiry in Unix seconds and a random hex
 * nonce joined by '|'. TryRead only parses the payload and never checks the signature or the
 * expiry. HasValidSignature recomputes the HMAC over the decoded payload. Accepting a ticket
 * therefore needs both calls plus the caller's own host and expiry comparison.
 */
using System.Security.Cryptography;
using System.Text;

namespace RalriVan.Shared.Security;

/// <summary>
/// Ticket assinado, atrelado a um único host de loja e com prazo curto, para que um
/// ticket interceptado sirva para pouco. Stateless: não existe tabela de sessão.
/// </summary>
public static class ConnectTicket
{
    public static readonly TimeSpan Lifetime = TimeSpan.FromMinutes(10);

    public static string Create(string storeHost, string key)
    {
        var expiresAt = DateTimeOffset.UtcNow.Add(Lifetime).ToUnixTimeSeconds();
        // Sixteen random bytes give 32 hex characters, so two tickets for the same host in the
        // same second still differ.
        var nonce = Convert.ToHexString(RandomNumberGenerator.GetBytes(16));

        // Lowercasing makes "Shop.Example" and "shop.example" sign identically. A host containing
        // '|' would yield more than three fields, and TryRead would reject it.
        var payload = $"{storeHost.ToLowerInvariant()}|{expiresAt}|{nonce}";

        return ToBase64Url(Encoding.UTF8.GetBytes(payload)) + "." + Sign(payload, key);
    }

    public static bool TryRead(string ticket, out ConnectTicketData data)
    {
        // Null on every false return.
        data = null!;

        // A null ticket yields null parts and a false result instead of an exception.
        var parts = ticket?.Split('.');

        if (parts == null || parts.Length != 2)
        {
            return false;
        }

        string payload;

        try
        {
            payload = Encoding.UTF8.GetString(FromBase64Url(parts[0]));
        }
        catch (FormatException)
        {
            return false;
        }

        var fields = payload.Split('|');

        if (fields.Length != 3 || !long.TryParse(fields[1], out var expiresAt))
        {
            return false;
        }

        data = new ConnectTicketData(fields[0], DateTimeOffset.FromUnixTimeSeconds(expiresAt), fields[2]);

        return true;
    }

    /// <summary>
    /// Só a assinatura, sem olhar o prazo nem o host.
    /// </summary>
    public static bool HasValidSignature(string ticket, string key)
    {
        // Unlike TryRead, this method needs a non-null ticket.
        var parts = ticket.Split('.');

        if (parts.Length != 2)
        {
            return false;
        }

        string payload;

        try
        {
            payload = Encoding.UTF8.GetString(FromBase64Url(parts[0]));
        }
        catch (FormatException)
        {
            return false;
        }

        // A length mismatch returns false at once. Equal-length inputs are compared in time that
        // does not depend on where they differ.
        return CryptographicOperations.FixedTimeEquals(
            Encoding.ASCII.GetBytes(Sign(payload, key)),
            Encoding.ASCII.GetBytes(parts[1]));
    }

    private static string Sign(string payload, string key)
    {
        return ToBase64Url(HMACSHA256.HashData(Encoding.UTF8.GetBytes(key), Encoding.UTF8.GetBytes(payload)));
    }

    private static string ToBase64Url(byte[] bytes)
    {
        return Convert.ToBase64String(bytes).TrimEnd('=').Replace('+', '-').Replace('/', '_');
    }

    private static byte[] FromBase64Url(string value)
    {
        var base64 = value.Replace('-', '+').Replace('_', '/');
        // Padding restores the removed '=' characters. For example, length 22 gives (4 - 2) % 4 =
        // 2 '=' characters, and length 24 gives 0.
        var padded = base64.PadRight(base64.Length + (4 - base64.Length % 4) % 4, '=');

        return Convert.FromBase64String(padded);
    }
}

public record ConnectTicketData(string Host, DateTimeOffset ExpiresAt, string Nonce);
