// Stand-in for the backend API, written for RalriVan: /api/v1/device/push (staff device
// registration for push notifications).
using DegustApi.Errors;
using DegustApi.Security;
using DegustApi.Store;
using RalriVan.Shared.Models.Push;

namespace DegustApi.Endpoints;

/// <summary>
/// Keeps the tokens the app registers; nothing is pushed from here (the app gets its events from
/// the hub). The app reads only the status of both calls.
/// </summary>
public static class DeviceEndpoints
{
    public static IEndpointRouteBuilder MapDeviceEndpoints(this IEndpointRouteBuilder app)
    {
        var push = app.MapGroup("/api/v1/device/push");

        push.MapPost("", (RegisterDeviceRequest request, HttpContext http, DataStore store, TimeProvider clock) =>
        {
            if (string.IsNullOrWhiteSpace(request.Token))
                return ApiErrors.BadRequest("Informe o token do aparelho.");
            store.Write(s =>
            {
                var user = CurrentUser.Of(http.User, s);
                s.PushDevices.RemoveAll(d => d.Token == request.Token);
                s.PushDevices.Add(new PushDeviceRecord
                {
                    Token = request.Token,
                    App = request.App,
                    UserId = user.Id,
                    RegisteredAt = clock.GetUtcNow(),
                });
            });
            return Results.NoContent();
        });

        push.MapPost("/remove", (UnregisterDeviceRequest request, DataStore store) =>
        {
            store.Write(s => s.PushDevices.RemoveAll(d => d.Token == request.Token));
            return Results.NoContent();
        });

        return app;
    }
}
