/*
 * Checks the shared security helpers as pure functions: deriving a client address from proxy
 * headers only when the peer is trusted, signing and verifying addresses and connect tickets,
 * hashing tokens, comparing secrets, redacting JSON for logs, vetting push endpoints and parsing a
 * payment webhook signature header. Every case passes its inputs directly, so no request, clock
 * mock or key store is involved.
 */
using System.Net;
using System.Text;
using RalriVan.Shared.Security;

namespace RalriVan.Tests;

public class SecurityTests
{
    /// <summary>
    /// This is the single configured proxy. Its IPv4-mapped IPv6 form is also treated as this proxy
    /// in the cases below.
    /// </summary>
    static readonly IPAddress[] Proxies = [IPAddress.Parse("10.0.0.1")];

    static IPAddress? Ip(string? value) => value is null ? null : IPAddress.Parse(value);

    [Theory]
    [InlineData("203.0.113.5", "198.51.100.7", "198.51.100.8", "203.0.113.5")]   // untrusted peer: headers ignored
    [InlineData("10.0.0.1", " 198.51.100.7 ", "198.51.100.8", "198.51.100.7")]   // X-Real-IP first
    [InlineData("::ffff:10.0.0.1", null, "6.6.6.6, 198.51.100.8", "198.51.100.8")] // last forwarded hop
    [InlineData("127.0.0.1", null, "garbage", "127.0.0.1")]                       // loopback trusted, bad header
    [InlineData(null, "198.51.100.7", null, "unknown")]
    public void ClientIpResolver_reads_headers_only_from_trusted_proxies(string? remote, string? realIp, string? forwardedFor, string expected)
    {
        // Headers count only behind a trusted peer, and loopback is trusted here even though it is
        // not listed. A trimmed X-Real-IP beats X-Forwarded-For, whose last entry is used. An
        // unparsable header falls back to the peer, and a missing peer gives "unknown".
        Assert.Equal(expected, ClientIpResolver.Resolve(Ip(remote), realIp, forwardedFor, Proxies));
    }

    [Theory]
    [InlineData("10.0.0.1", "6.6.6.6, 198.51.100.8", "198.51.100.8")]
    [InlineData("::ffff:10.0.0.1", "::ffff:198.51.100.8", "198.51.100.8")]
    [InlineData("203.0.113.5", "198.51.100.8", null)]
    [InlineData("127.0.0.1", "198.51.100.8", null)]
    [InlineData("10.0.0.1", "198.51.100.8:443", null)]
    [InlineData("10.0.0.1", null, null)]
    public void TrustedProxyHeaders_takes_the_last_forwarded_address_from_a_known_proxy(string remote, string? forwardedFor, string? expected)
    {
        // Both the peer and the forwarded address are unwrapped from IPv4-mapped form. Unlike the
        // resolver, loopback is not trusted here. An entry carrying a port or a missing header
        // gives null.
        Assert.Equal(Ip(expected), TrustedProxyHeaders.ClientAddress(Ip(remote), Proxies, forwardedFor));
    }

    [Fact]
    public void SignedClientIp_signs_with_hmac_and_rejects_tampering()
    {
        var signature = SignedClientIp.Sign("198.51.100.7", "k1");

        // The expected value is fixed lowercase hex, so any change to key or input encoding breaks
        // this assertion.
        Assert.Equal("1fd2b8bc60beafb4096b6e87a35083888e5996d53ea617cd0c71e842b08ccc90", signature);
        Assert.Equal("198.51.100.7", SignedClientIp.Verify("198.51.100.7", signature, "k1"));
        Assert.Null(SignedClientIp.Verify("198.51.100.8", signature, "k1"));
        Assert.Null(SignedClientIp.Verify("198.51.100.7", signature, "k2"));
        // Verification is case-sensitive on the hex, and an empty key rejects. On success the
        // normalized address is returned, so 2001:DB8::1 comes back lowercased.
        Assert.Null(SignedClientIp.Verify("198.51.100.7", signature.ToUpperInvariant(), "k1"));
        Assert.Null(SignedClientIp.Verify("198.51.100.7", signature, ""));
        Assert.Equal("2001:db8::1", SignedClientIp.Verify("2001:DB8::1", SignedClientIp.Sign("2001:DB8::1", "k1"), "k1"));
    }

    [Fact]
    public void ConnectTicket_carries_the_host_and_expiry_and_detects_tampering()
    {
        var before = DateTimeOffset.UtcNow;
        var ticket = ConnectTicket.Create("Loja.Example.COM", "key");

        // Creation lower-cases the host, sets expiry about ten minutes ahead, and adds a
        // 32-character uppercase hex nonce.
        Assert.True(ConnectTicket.TryRead(ticket, out var data));
        Assert.Equal("loja.example.com", data.Host);
        Assert.InRange(data.ExpiresAt, before.AddMinutes(10).AddSeconds(-1), DateTimeOffset.UtcNow.AddMinutes(10).AddSeconds(1));
        Assert.Matches("^[0-9A-F]{32}$", data.Nonce);
        Assert.True(ConnectTicket.HasValidSignature(ticket, "key"));
        Assert.False(ConnectTicket.HasValidSignature(ticket, "other"));

        var signature = ticket.Split('.')[1];
        // This rebuilds the payload as base64url of host|unix-seconds|nonce.
        var forged = Convert.ToBase64String(Encoding.UTF8.GetBytes($"evil.example.com|{data.ExpiresAt.ToUnixTimeSeconds()}|{data.Nonce}"))
            .TrimEnd('=').Replace('+', '-').Replace('/', '_');
        // TryRead only parses the payload and accepts a forged one, so callers must also check
        // HasValidSignature.
        Assert.True(ConnectTicket.TryRead($"{forged}.{signature}", out var forgedData));
        Assert.Equal("evil.example.com", forgedData.Host);
        Assert.False(ConnectTicket.HasValidSignature($"{forged}.{signature}", "key"));

        Assert.False(ConnectTicket.TryRead("not-a-ticket", out _));
        Assert.False(ConnectTicket.HasValidSignature("a.b.c", "key"));
    }

    [Fact]
    public void TokenHash_is_lowercase_sha256_hex()
    {
        Assert.Equal("ba7816bf8f01cfea414140de5dae2223b00361a396177a9cb410ff61f20015ad", TokenHash.Of("abc"));
    }

    [Theory]
    [InlineData("s3cret", "s3cret", true)]
    [InlineData("s3cret", "s3creT", false)]
    [InlineData("s3cre", "s3cret", false)]
    [InlineData("", "", false)]
    [InlineData(null, "s3cret", false)]
    [InlineData("s3cret", "", false)]
    public void SecretComparer_matches_only_equal_non_empty_secrets(string? provided, string expected, bool matches)
    {
        // The match is exact and case-sensitive, and an empty value on either side never matches.
        Assert.Equal(matches, SecretComparer.Matches(provided, expected));
    }

    [Fact]
    public void LogRedaction_masks_sensitive_fields_at_any_depth()
    {
        const string body = """
            {"Email":"a@b.c","order":{"items":[{"name":"Pizza","customerPhone":"11999"}],"total":10},"deliveryAddress":{"street":"Rua A"}}
            """;

        // The walk reaches objects inside arrays inside objects. A sensitive key whose value is an
        // object is replaced whole by the marker string, while other fields keep their values.
        Assert.Equal(
            """{"Email":"[REDIGIDO]","order":{"items":[{"name":"Pizza","customerPhone":"[REDIGIDO]"}],"total":10},"deliveryAddress":"[REDIGIDO]"}""",
            LogRedaction.Json(body));
        // Input that is not JSON, including an empty string, is returned unchanged.
        Assert.Equal("password=123", LogRedaction.Json("password=123"));
        Assert.Equal("", LogRedaction.Json(""));
    }

    [Theory]
    [InlineData("https://fcm.googleapis.com/fcm/send/abc", true)]
    [InlineData("https://wns2-by3p.notify.windows.com/w/?token=x", true)]
    [InlineData("https://FCM.googleapis.com./fcm/send/abc", true)]
    [InlineData("https://fcm.googleapis.com:443/x", true)]
    [InlineData("http://fcm.googleapis.com/x", false)]
    [InlineData("https://fcm.googleapis.com:8443/x", false)]
    [InlineData("https://user@fcm.googleapis.com/x", false)]
    [InlineData("https://fcm.googleapis.com.evil.com/x", false)]
    [InlineData("https://evil-notify.windows.com/x", false)]
    [InlineData("not a url", false)]
    public void PushEndpoints_allows_only_plain_https_on_known_push_hosts(string endpoint, bool allowed)
    {
        // Only https is accepted. Host case and a trailing dot are tolerated, and the default port
        // may be explicit. Other ports, user info and hosts that only share a prefix or suffix
        // with a known host are rejected.
        Assert.Equal(allowed, PushEndpoints.IsAllowed(endpoint));
    }

    [Fact]
    public void PushEndpoints_rejects_endpoints_over_1024_characters()
    {
        const string prefix = "https://fcm.googleapis.com/";

        // The prefix is 27 characters, so 997 more reach exactly 1024, which is allowed, and one
        // more is refused.
        Assert.True(PushEndpoints.IsAllowed(prefix + new string('a', 1024 - prefix.Length)));
        Assert.False(PushEndpoints.IsAllowed(prefix + new string('a', 1025 - prefix.Length)));
    }

    [Theory]
    [InlineData("ts=1704908010,v1=618c8534", "1704908010", "618c8534")]
    [InlineData(" v1 = abc , ts = 17 ", "17", "abc")]
    [InlineData("ts=1,,v1=a=b", "1", "a=b")]
    [InlineData("ts=1,ts=2,v1=x", "1", "x")]
    [InlineData("v1=x,garbage", null, "x")]
    [InlineData("", null, null)]
    public void MercadoPagoSignature_parses_ts_and_v1(string header, string? timestamp, string? hash)
    {
        // Pairs are comma-separated and trimmed, and empty segments and segments without '=' are
        // skipped. A value splits at its first '=', so a=b survives. The first ts wins, and a
        // missing key gives null.
        Assert.Equal((timestamp, hash), MercadoPagoSignature.Parse(header));
    }
}
