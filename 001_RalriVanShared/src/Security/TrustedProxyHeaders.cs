using System.Net;

namespace RalriVan.Shared.Security;

/// <summary>Extrai o IP real do cliente atrás do gateway: só confia em headers de repasse quando o remetente direto é um proxy conhecido — nunca de outro peer.</summary>
public static class TrustedProxyHeaders
{
    /// <summary>IP de origem validado dos headers de repasse, ou null se o remetente não é proxy confiável ou o valor é inválido.</summary>
    public static IPAddress? ClientAddress(IPAddress? remote, IReadOnlyCollection<IPAddress> proxies, string? forwardedFor)
    {
        // A sender that is not the proxy gets null, not its own address; callers choose the
        // fallback.
        if (remote is null || !IsProxy(remote, proxies)) return null;

        // A ÚLTIMA entrada do XFF é a que o gateway fixou — qualquer valor anterior veio da requisição
        // original do cliente (forjável).
        var value = forwardedFor?.Split(',')[^1].Trim();
        // Anything unparseable in the last entry, including a port suffix, yields null.
        return IPAddress.TryParse(value, out var address) ? Normalize(address) : null;
    }

    /// <summary>O remetente direto é um proxy confiável.</summary>
    public static bool IsProxy(IPAddress remote, IReadOnlyCollection<IPAddress> proxies) =>
        remote is not null && proxies.Contains(Normalize(remote));

    /// <summary>IPv4-mapped em IPv6 (::ffff:a.b.c.d, Kestrel dual-stack) → IPv4 puro, para comparar com o IP-chave.</summary>
    static IPAddress Normalize(IPAddress address) => address.IsIPv4MappedToIPv6 ? address.MapToIPv4() : address;
}
