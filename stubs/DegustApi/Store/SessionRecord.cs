// Stand-in for the backend API, written for RalriVan: one sign-in and its two tokens.
namespace DegustApi.Store;

/// <summary>
/// Tokens are kept only as RalriVan.Shared.Security.TokenHash hashes. A refresh replaces both
/// hashes (the refresh token rotates); logout removes the session.
/// </summary>
public sealed class SessionRecord
{
    public Guid Id { get; init; } = Guid.NewGuid();
    public required Guid UserId { get; init; }
    public required string AccessTokenHash { get; set; }
    public required DateTimeOffset AccessExpiresAt { get; set; }
    public required string RefreshTokenHash { get; set; }
    public required DateTimeOffset RefreshExpiresAt { get; set; }
}
