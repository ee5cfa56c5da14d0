/*
 * Small string checks on URLs and paths: scheme tests through Uri.TryCreate, host comparison,
 * domain-suffix matching by whole labels, and splitting of slash-separated paths.
 */
using System;
using System.Linq;

namespace RalriVan.Shared.Rules;

public static class UrlRules
{
    public static bool IsAbsoluteHttp(string? value) =>
        Uri.TryCreate(value, UriKind.Absolute, out var uri)
        && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps);

    public static bool IsAbsoluteHttps(string? value) =>
        Uri.TryCreate(value, UriKind.Absolute, out var uri)
        && uri.Scheme == Uri.UriSchemeHttps;

    /// <summary>
    /// url must pass IsAbsoluteHttp before new Uri(url) runs, so that constructor cannot throw
    /// here. baseUrl may use any absolute scheme, and ports are ignored because only Host is
    /// compared.
    /// </summary>
    public static bool IsSameHost(string url, string baseUrl) =>
        IsAbsoluteHttp(url)
        && Uri.TryCreate(baseUrl, UriKind.Absolute, out var baseUri)
        && string.Equals(new Uri(url).Host, baseUri.Host, StringComparison.OrdinalIgnoreCase);

    public static bool IsHostOrSubdomainOf(string? host, string domain)
    {
        if (string.IsNullOrWhiteSpace(host) || string.IsNullOrWhiteSpace(domain))
            return false;

        var hostLabels = host.Split('.');
        var domainLabels = domain.Split('.');
        if (hostLabels.Length < domainLabels.Length)
            return false;

        // Compares whole dot-separated labels counted from the right, so api.example.com matches
        // example.com but badexample.com does not. A host equal to the domain also matches.
        return hostLabels[^domainLabels.Length..]
            .Zip(domainLabels)
            .All(pair => string.Equals(pair.First, pair.Second, StringComparison.OrdinalIgnoreCase));
    }

    public static string[] Segments(string? path) =>
        (path ?? string.Empty).Split('/', StringSplitOptions.RemoveEmptyEntries);

    public static bool HasFirstSegment(string? path, string segment)
    {
        var first = Segments(path).FirstOrDefault();
        return first is not null && string.Equals(first, segment, StringComparison.OrdinalIgnoreCase);
    }
}
