// Stand-in for the backend API, written for RalriVan: sign-in, token refresh, logout, and the
// check of the access token on every other call.
using System.Buffers.Text;
using System.Security.Cryptography;
using DegustApi.Settings;
using DegustApi.Store;
using Microsoft.Extensions.Options;
using RalriVan.Shared.Constants;
using RalriVan.Shared.Exceptions;
using RalriVan.Shared.Models.Auth;
using RalriVan.Shared.Models.Errors;
using RalriVan.Shared.Security;

namespace DegustApi.Security;

/// <summary>
/// Tokens are opaque random strings; only their <see cref="TokenHash"/> is kept. The access token
/// lives Auth:AccessTokenMinutes, the refresh token Auth:RefreshTokenDays, both measured with the
/// registered <see cref="TimeProvider"/>. A wrong user or password is a 400 (AuthException), never a
/// 401: a 401 would make the app try a refresh and wipe its offline credentials.
/// </summary>
public sealed class SessionService(DataStore store, IOptions<AuthSettings> settings, TimeProvider clock)
{
    private const string Required = "Obrigatório.";
    private const string MissingCredentials = "Informe usuário e senha.";

    public TokenResult Login(LoginRequest request)
    {
        var errors = new List<ErrorDetail>();
        if (string.IsNullOrWhiteSpace(request.UserName))
            errors.Add(new(nameof(LoginRequest.UserName), Required));
        if (string.IsNullOrWhiteSpace(request.Password))
            errors.Add(new(nameof(LoginRequest.Password), Required));
        if (errors.Count > 0)
            throw new ValidationException(new ErrorResponse(MissingCredentials, ErrorRespondCode.BAD_REQUEST, errors));

        var user = store.Read(s => s.FindUser(request.UserName.Trim()));
        if (user is null || !PasswordHasher.Verify(request.Password, user.PasswordHash))
            AuthException.ThrowLoginUnsuccessful();
        if (!user.Active)
            AuthException.ThrowAccountDisabled();

        return store.Write(s =>
        {
            var (access, refresh) = (NewToken(), NewToken());
            var now = clock.GetUtcNow();
            s.Sessions.Add(new SessionRecord
            {
                UserId = user.Id,
                AccessTokenHash = TokenHash.Of(access),
                AccessExpiresAt = now.AddMinutes(settings.Value.AccessTokenMinutes),
                RefreshTokenHash = TokenHash.Of(refresh),
                RefreshExpiresAt = now.AddDays(settings.Value.RefreshTokenDays),
            });
            return ResultFor(user, access, refresh);
        });
    }

    /// <summary>
    /// A refresh token works once: both tokens are replaced. An unknown, used, expired or revoked
    /// one, or one whose user was disabled, is a 400 so the app ends the session.
    /// </summary>
    public TokenResult Refresh(RefreshTokenRequest request)
    {
        var hash = string.IsNullOrWhiteSpace(request.RefreshToken) ? null : TokenHash.Of(request.RefreshToken);
        return store.Write(s =>
        {
            var now = clock.GetUtcNow();
            var session = s.Sessions.FirstOrDefault(x => x.RefreshTokenHash == hash);
            var user = session is null ? null : s.FindUser(session.UserId);
            if (session is null || user is null || !user.Active || session.RefreshExpiresAt <= now)
            {
                if (session is not null)
                    s.Sessions.Remove(session);
                AuthException.ThrowTokenNotActive();
            }

            var (access, refresh) = (NewToken(), NewToken());
            session.AccessTokenHash = TokenHash.Of(access);
            session.AccessExpiresAt = now.AddMinutes(settings.Value.AccessTokenMinutes);
            session.RefreshTokenHash = TokenHash.Of(refresh);
            session.RefreshExpiresAt = now.AddDays(settings.Value.RefreshTokenDays);
            return ResultFor(user, access, refresh);
        });
    }

    /// <summary>Ends the session the refresh token belongs to; its access token dies with it.</summary>
    public void Logout(RefreshTokenRequest request)
    {
        if (string.IsNullOrWhiteSpace(request.RefreshToken))
            return;
        var hash = TokenHash.Of(request.RefreshToken);
        store.Write(s => s.Sessions.RemoveAll(x => x.RefreshTokenHash == hash));
    }

    /// <summary>The active user an unexpired access token belongs to, or null.</summary>
    public UserRecord? Authenticate(string accessToken)
    {
        var hash = TokenHash.Of(accessToken);
        return store.Read(s =>
        {
            var session = s.Sessions.FirstOrDefault(x => x.AccessTokenHash == hash);
            if (session is null || session.AccessExpiresAt <= clock.GetUtcNow())
                return null;
            var user = s.FindUser(session.UserId);
            return user is { Active: true } ? user : null;
        });
    }

    private static TokenResult ResultFor(UserRecord user, string access, string refresh) =>
        new(access, refresh, user.UserName, user.Name, [.. user.Roles.Select(r => r.ToString())]);

    private static string NewToken() => Base64Url.EncodeToString(RandomNumberGenerator.GetBytes(32));
}
