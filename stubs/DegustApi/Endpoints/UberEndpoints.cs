// Stand-in for the backend API, written for RalriVan: /api/v1/uber (the Uber Direct account and its
// delivery settings).
using DegustApi.Errors;
using DegustApi.Store;
using RalriVan.Shared.Constants;
using RalriVan.Shared.Exceptions;
using RalriVan.Shared.Models.Errors;
using RalriVan.Shared.Models.Uber;

namespace DegustApi.Endpoints;

/// <summary>
/// Keeps what the Uber page sends; Uber is never called, so the keys are taken as typed. A blank
/// secret keeps the stored one (the page never gets them back). The webhook address is the one Uber
/// would call on this server. Delivery settings need a saved account.
/// </summary>
public static class UberEndpoints
{
    public static IEndpointRouteBuilder MapUberEndpoints(this IEndpointRouteBuilder app)
    {
        var uber = app.MapGroup("/api/v1/uber");

        uber.MapGet("/status", (HttpRequest http, DataStore store) =>
            store.Read(s => s.Uber.ToResponse(WebhookUrl(http))));

        uber.MapPut("/credentials", (UberCredentialsRequest request, HttpRequest http, DataStore store) => store.Write(s =>
        {
            var secret = Text(request.ClientSecret) ?? s.Uber.ClientSecret;
            List<ErrorDetail> errors = [];
            if (Text(request.CustomerId) is null) errors.Add(new("CustomerId", "Informe o Customer ID."));
            if (Text(request.ClientId) is null) errors.Add(new("ClientId", "Informe o Client ID."));
            if (secret is null) errors.Add(new("ClientSecret", UberErrorMessage.MissingSecretMessage));
            if (errors.Count > 0)
                return ApiErrors.BadRequest(errors[0].Message, [.. errors]);
            s.Uber.CustomerId = Text(request.CustomerId)!;
            s.Uber.ClientId = Text(request.ClientId)!;
            s.Uber.ClientSecret = secret;
            s.Uber.WebhookSigningKey = Text(request.WebhookSigningKey) ?? s.Uber.WebhookSigningKey;
            return Results.Ok(s.Uber.ToResponse(WebhookUrl(http)));
        }));

        uber.MapDelete("/credentials", (DataStore store) =>
        {
            store.Write(s => s.Uber = new UberRecord());
            return Results.NoContent();
        });

        uber.MapPut("/settings", (UberSettingsRequest request, HttpRequest http, DataStore store) => store.Write(s =>
        {
            if (!s.Uber.Configured)
                throw UberException.ThrowNotConfigured();
            s.Uber.Pincode = request.Pincode;
            s.Uber.ProofPhoto = request.ProofPhoto;
            return s.Uber.ToResponse(WebhookUrl(http));
        }));

        return app;
    }

    private static string WebhookUrl(HttpRequest http) => $"{http.Scheme}://{http.Host}/api/v1/uber/webhook";

    private static string? Text(string? value) => string.IsNullOrWhiteSpace(value) ? null : value.Trim();
}
