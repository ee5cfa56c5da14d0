// Stand-in for the backend API, written for RalriVan: GET /healthz.
namespace DegustApi.Endpoints;

/// <summary>
/// The app only looks at whether an answer came (and that it is not 502-504); ASP.NET Core's
/// health checks answer it, without a token.
/// </summary>
public static class HealthEndpoints
{
    public static IEndpointRouteBuilder MapHealthEndpoints(this IEndpointRouteBuilder app)
    {
        app.MapHealthChecks("/healthz").AllowAnonymous();
        return app;
    }
}
