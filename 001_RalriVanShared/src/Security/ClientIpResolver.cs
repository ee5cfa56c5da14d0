using System.Net;

namespace RalriVan.Shared.Security;

/// <summary>
/// Resolve o IP que um proxy encaminhou. Os headers são ignorados a menos que o peer
/// seja uma fonte confiável, para que um cliente não consiga falsificar o próprio IP.
/// </summary>
public static class ClientIpResolver
{
  public static string Resolve(
    IPAddress? remote,
    string? realIp,
    string? forwardedFor,
    IReadOnlyCollection<IPAddress> trustedProxies)
  {
    remote = remote?.IsIPv4MappedToIPv6 == true ? remote.MapToIPv4() : remote;

    if (remote == null)
    {
      return "unknown";
    }

    var trusted = IPAddress.IsLoopback(remote)
        || trustedProxies.Contains(remote);

    if (!trusted)
    {
      return remote.ToString();
    }

    if (IPAddress.TryParse(realIp?.Trim(), out var direct))
    {
      return direct.ToString();
    }

    var hop = forwardedFor?.Split(',').LastOrDefault()?.Trim();

    if (IPAddress.TryParse(hop, out var forwarded))
    {
      return forwarded.ToString();
    }

    return remote.ToString();
  }
}
