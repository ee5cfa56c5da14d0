// Stand-in for the backend API, written for RalriVan: /api/v1/auth (login, refreshToken, logout).
using DegustApi.Security;
using RalriVan.Shared.Models.Auth;

namespace DegustApi.Endpoints;

/// <summary>
/// No token needed here: login and refresh hand tokens out, logout ends the session its refresh
/// token names. Failures are thrown by <see cref="SessionService"/> and written by ErrorHandling.
/// </summary>
public static class AuthEndpoints
{
    public static IEndpointRouteBuilder MapAuthEndpoints(this IEndpointRouteBuilder app)
    {
        var auth = app.MapGroup("/api/v1/auth").AllowAnonymous();

        auth.MapPost("/login", (LoginRequest request, SessionService sessions) =>
            sessions.Login(request));

        auth.MapPost("/refreshToken", (RefreshTokenRequest request, SessionService sessions) =>
            sessions.Refresh(request));

        auth.MapPost("/logout", (RefreshTokenRequest request, SessionService sessions) =>
        {
            sessions.Logout(request);
            return Results.NoContent();
        });

        return app;
    }
}
