// Stand-in for the backend API, written for RalriVan: POST /stub/... calls, for tests and tries
// only.
namespace DegustApi.Endpoints;

/// <summary>
/// What the outside platforms (iFood, 99Food, Uber, Mercado Pago, the public web menu, the
/// courier app) would send the real backend, played by a test or a try: each platform's calls are
/// in this group (an iFood order arriving, a review, a dispute, a Pix paid, a courier
/// update), changes the store and raises the hub events through HubNotifier. No token, like a
/// platform's webhook; the stand-in only listens on 127.0.0.1.
/// </summary>
public static class StubEndpoints
{
    public static RouteGroupBuilder MapStubEndpoints(this IEndpointRouteBuilder app) =>
        app.MapGroup("/stub").AllowAnonymous();
}
