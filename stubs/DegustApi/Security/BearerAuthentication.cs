// Stand-in for the backend API, written for RalriVan: the bearer token on every call but sign-in.
using System.Security.Claims;
using System.Text.Encodings.Web;
using DegustApi.Errors;
using Microsoft.AspNetCore.Authentication;
using Microsoft.Extensions.Options;
using RalriVan.Shared.Constants;

namespace DegustApi.Security;

/// <summary>
/// Reads "Authorization: Bearer …", or ?access_token=… on the hub (browsers cannot set headers on
/// a WebSocket), and signs the request in as the token's user with its roles. A missing, unknown
/// or expired token gets a 401 with the error body, which is what makes the app refresh once.
/// </summary>
public sealed class BearerAuthentication(
    IOptionsMonitor<AuthenticationSchemeOptions> options,
    ILoggerFactory logger,
    UrlEncoder encoder,
    SessionService sessions)
    : AuthenticationHandler<AuthenticationSchemeOptions>(options, logger, encoder)
{
    public const string SchemeName = "Bearer";
    public const string HubsPath = "/hubs";

    protected override Task<AuthenticateResult> HandleAuthenticateAsync()
    {
        var token = ReadToken();
        if (string.IsNullOrEmpty(token))
            return Task.FromResult(AuthenticateResult.NoResult());

        var user = sessions.Authenticate(token);
        if (user is null)
            return Task.FromResult(AuthenticateResult.Fail(AuthErrorMessage.TokenNotActiveMessage));

        List<Claim> claims =
        [
            new(ClaimTypes.NameIdentifier, user.Id.ToString()),
            new(ClaimTypes.Name, user.UserName),
            new(ClaimTypes.GivenName, user.Name),
            .. user.Roles.Select(r => new Claim(ClaimTypes.Role, r.ToString())),
        ];
        var principal = new ClaimsPrincipal(new ClaimsIdentity(claims, SchemeName));
        return Task.FromResult(AuthenticateResult.Success(new AuthenticationTicket(principal, SchemeName)));
    }

    private string? ReadToken()
    {
        var header = Request.Headers.Authorization.ToString();
        if (header.StartsWith(SchemeName + " ", StringComparison.OrdinalIgnoreCase))
            return header[(SchemeName.Length + 1)..].Trim();
        return Request.Path.StartsWithSegments(HubsPath) ? Request.Query["access_token"].ToString() : null;
    }

    protected override Task HandleChallengeAsync(AuthenticationProperties properties) =>
        ApiErrors.Of(StatusCodes.Status401Unauthorized, AuthErrorMessage.TokenNotActiveMessage, ErrorRespondCode.UNAUTHORIZED)
            .ExecuteAsync(Context);

    protected override Task HandleForbiddenAsync(AuthenticationProperties properties) =>
        ApiErrors.Of(StatusCodes.Status403Forbidden, ApiErrors.ForbiddenMessage, ErrorRespondCode.UNAUTHORIZED)
            .ExecuteAsync(Context);
}
