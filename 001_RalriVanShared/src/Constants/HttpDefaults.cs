/*
 * Sets the HTTP identification and timeouts for external calls, where each iFood and 99Food
 * timeout adds a margin to the one before it so each later limit is larger. For iFood the values
 * are 30s for the call, 35s for the gateway, 40s for the inbound budget and 50s for the route; for
 * 99Food they are 20, 25, 30 and 40 seconds.
 */
namespace RalriVan.Shared.Constants;

public static class HttpDefaults
{
    public const string UserAgent = "RalriVan/1.0 (+https://app.example)";

    public const string IFoodUserAgent = "RalriVan/1.0";

    public static readonly TimeSpan IFoodTimeout = TimeSpan.FromSeconds(30);

    public static readonly TimeSpan IFoodGatewayTimeout = IFoodTimeout + TimeSpan.FromSeconds(5);

    public static readonly TimeSpan IFoodInboundBudget = IFoodGatewayTimeout + TimeSpan.FromSeconds(5);

    public static readonly TimeSpan IFoodInboundRouteTimeout = IFoodInboundBudget + TimeSpan.FromSeconds(10);

    public static readonly TimeSpan Food99Timeout = TimeSpan.FromSeconds(20);

    public static readonly TimeSpan Food99GatewayTimeout = Food99Timeout + TimeSpan.FromSeconds(5);

    public static readonly TimeSpan Food99InboundBudget = Food99GatewayTimeout + TimeSpan.FromSeconds(5);

    public static readonly TimeSpan Food99InboundRouteTimeout = Food99InboundBudget + TimeSpan.FromSeconds(10);

    public static readonly TimeSpan UberTimeout = TimeSpan.FromSeconds(20);
}
