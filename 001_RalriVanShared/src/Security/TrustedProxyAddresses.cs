/*
 * Keeps the resolved addresses of one host. Reading Current returns the last known set at once
 * and, after the deadline passes, starts a background refresh that replaces it; a failed lookup
 * keeps the previous set.
 */
using System.Net;
using System.Net.Sockets;

namespace RalriVan.Shared.Security;

/// <summary>IP-chave do gateway fixada por host, com re-resolução em background a cada 30 s — DNS nunca trava request.</summary>
public sealed class TrustedProxyAddresses(string host)
{
    static readonly long RefreshEveryMs = (long)TimeSpan.FromSeconds(30).TotalMilliseconds;

    volatile IReadOnlyCollection<IPAddress> _current = [];
    long _nextRefresh;
    int _refreshing;

    public string Host { get; } = host;

    public IReadOnlyCollection<IPAddress> Current
    {
        get
        {
            // _nextRefresh starts at zero, so the first read starts a lookup and returns the empty
            // set until that lookup finishes.
            if (Environment.TickCount64 >= Interlocked.Read(ref _nextRefresh))
                _ = RefreshAsync();
            return _current;
        }
    }

    public async Task RefreshAsync()
    {
        // Only one refresh runs at a time; an overlapping call returns at once without waiting.
        if (Interlocked.Exchange(ref _refreshing, 1) == 1) return;
        try
        {
            var addresses = await Dns.GetHostAddressesAsync(Host);
            _current = addresses
                .Select(a => a.IsIPv4MappedToIPv6 ? a.MapToIPv4() : a)
                .ToHashSet();
        }
        catch (Exception ex) when (ex is SocketException or ArgumentException)
        {
            // mantém o último IP-chave conhecido
        }
        finally
        {
            Interlocked.Exchange(ref _nextRefresh, Environment.TickCount64 + RefreshEveryMs);
            Volatile.Write(ref _refreshing, 0);
        }
    }
}
