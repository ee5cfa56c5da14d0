// Stand-in for the backend API, written for RalriVan: token lifetimes (settings section "Auth").
namespace DegustApi.Settings;

/// <summary>
/// Fractions are allowed, so a test can start the stand-in with e.g. --Auth:AccessTokenMinutes=0.05
/// (3 s) and see an access token die while its refresh token lives on.
/// </summary>
public sealed class AuthSettings
{
    public const string Section = "Auth";

    public double AccessTokenMinutes { get; set; } = 10;
    public double RefreshTokenDays { get; set; } = 7;
}
