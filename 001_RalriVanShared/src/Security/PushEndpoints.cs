using RalriVan.Shared.Rules;

namespace RalriVan.Shared.Security;

/// <summary>Endpoints de push que o app aceita registrar (web push de provedores conhecidos + FCM nativo).</summary>
public static class PushEndpoints
{
    /// <summary>
    /// Longer values are rejected before any URI parsing.
    /// </summary>
    public const int MaxLength = 1024;

    private static readonly string[] Hosts =
    [
        "fcm.googleapis.com",
        "android.googleapis.com",
        "updates.push.services.mozilla.com",
        "push.services.mozilla.com",
        "notify.windows.com",
        "push.apple.com",
    ];

    /// <summary>HTTPS puro (sem porta/usuário) num host de push conhecido — evita armazenar lixo arbitrário.</summary>
    public static bool IsAllowed(string? endpoint)
    {
        // The length limit is checked first, so oversized input never reaches Uri.TryCreate.
        if (string.IsNullOrWhiteSpace(endpoint) || endpoint.Length > MaxLength) return false;
        if (!Uri.TryCreate(endpoint, UriKind.Absolute, out var uri)) return false;
        // A non-default port or embedded user info is rejected even on an allowed host.
        if (uri.Scheme != Uri.UriSchemeHttps || !uri.IsDefaultPort || !string.IsNullOrEmpty(uri.UserInfo)) return false;
        // IdnHost gives the ASCII form and the trailing dot is removed, so "FCM.googleapis.com."
        // compares equal to the listed host.
        var host = uri.IdnHost.TrimEnd('.').ToLowerInvariant();
        // Subdomains also pass, e.g. "wns2.notify.windows.com" under "notify.windows.com".
        return Hosts.Any(h => UrlRules.IsHostOrSubdomainOf(host, h));
    }
}
