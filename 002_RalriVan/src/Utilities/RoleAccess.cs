namespace RalriVan.Utilities;

using RalriVan.Services.Auth.Interfaces;

using Microsoft.AspNetCore.Components;

/// <summary>
/// Where a signed-in user may go, and where they are sent when they may not be there.
///
/// The route attributes decide which pages exist; this decides who can open them.
/// </summary>
public static class RoleAccess
{
    public const string Admin = "Admin";
    public const string Developer = "Developer";
    public const string Waiter = "Waiter";
    public const string Chef = "Chef";

    /// <summary>
    /// Developer gets the same reach as Admin; both pass every page check.
    /// </summary>
    public static bool IsAdmin(IEnumerable<string> roles) =>
        roles.Any(r => string.Equals(r, Admin, StringComparison.OrdinalIgnoreCase)
                    || string.Equals(r, Developer, StringComparison.OrdinalIgnoreCase));

    public static bool Has(IEnumerable<string> roles, string role)
        => roles.Any(r => string.Equals(r, role, StringComparison.OrdinalIgnoreCase));

    /// <summary>Where a user with these roles belongs, when a page refuses them.</summary>
    public static string LandingRoute(IEnumerable<string> roles) =>
        IsAdmin(roles) ? "/inicio"
        : Has(roles, Chef) ? "/kitchen"
        : Has(roles, Waiter) ? "/waiter"
        : "/unathorized";

    /// <summary>
    /// True when the user may be on this page — otherwise they have already been sent somewhere
    /// they may be, and the caller must not go on and load data into a screen they will not see.
    /// </summary>
    public static async Task<bool> EnsureAsync(IAuthService auth, NavigationManager nav, params string[] allowedRoles)
    {
        // Sign-in is checked before roles, so an anonymous visitor goes to login rather than to a
        // landing route.
        if (!await auth.IsAuthenticatedAsync())
        {
            nav.NavigateTo("/login");
            return false;
        }
        var roles = await auth.GetRolesAsync();
        // Admins pass regardless of the allowed list, so pages need not name them; role matching
        // ignores case.
        if (IsAdmin(roles) || allowedRoles.Any(r => Has(roles, r)))
            return true;
        nav.NavigateTo(LandingRoute(roles));
        return false;
    }
}
