// Stand-in for the backend API, written for RalriVan: who is seeded (settings section "Seed").
namespace DegustApi.Settings;

/// <summary>
/// The names that go with RalriVan.Shared.AppSettings.Seed (same section): Seed:AdminPassword is
/// that class's, the user names are the stand-in's. Seed:Users adds more users (a Waiter, a Chef)
/// from the settings file or the command line.
/// </summary>
public sealed class SeedSettings
{
    public const string Section = "Seed";

    public string? AdminUserName { get; set; }
    public string? AdminName { get; set; }
    public string? DeveloperUserName { get; set; }
    public string? DeveloperName { get; set; }
    public List<SeedUser> Users { get; set; } = [];
}

/// <summary>Roles by the names of RalriVan.Shared.Enums.Role (Admin, Waiter, Chef, ...).</summary>
public sealed class SeedUser
{
    public string UserName { get; set; } = "";
    public string Name { get; set; } = "";
    public string Password { get; set; } = "";
    public List<string> Roles { get; set; } = [];
}
