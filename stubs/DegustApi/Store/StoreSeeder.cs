// Stand-in for the backend API, written for RalriVan: the first data, taken only from settings.
using DegustApi.Security;
using DegustApi.Settings;
using RalriVan.Shared;
using RalriVan.Shared.Enums;

namespace DegustApi.Store;

/// <summary>
/// Fills the empty store at start: the company from the "Company" section, the admin from
/// Seed:AdminUserName/AdminName/AdminPassword (the password is RalriVan.Shared.AppSettings.Seed's),
/// a developer when Seed:DeveloperPassword is set, and the users listed in Seed:Users.
/// </summary>
public static class StoreSeeder
{
    public static void Run(DataStore store, IConfiguration configuration, TimeProvider clock)
    {
        var now = clock.GetUtcNow();
        var passwords = configuration.GetSection(nameof(AppSettings.Seed)).Get<RalriVan.Shared.Seed>() ?? new RalriVan.Shared.Seed();
        var seed = configuration.GetSection(SeedSettings.Section).Get<SeedSettings>() ?? new SeedSettings();
        var company = configuration.GetSection(CompanyRecord.Section).Get<CompanyRecord>() ?? new CompanyRecord();
        company.CreatedAt = now;

        if (string.IsNullOrWhiteSpace(seed.AdminUserName) || string.IsNullOrWhiteSpace(passwords.AdminPassword))
            throw new InvalidOperationException("Configure Seed:AdminUserName e Seed:AdminPassword para criar o primeiro usuário.");

        List<SeedUser> users =
        [
            new() { UserName = seed.AdminUserName, Name = seed.AdminName ?? seed.AdminUserName, Password = passwords.AdminPassword, Roles = [nameof(Role.Admin)] },
        ];
        if (!string.IsNullOrWhiteSpace(seed.DeveloperUserName) && !string.IsNullOrWhiteSpace(passwords.DeveloperPassword))
            users.Add(new() { UserName = seed.DeveloperUserName, Name = seed.DeveloperName ?? seed.DeveloperUserName, Password = passwords.DeveloperPassword, Roles = [nameof(Role.Developer)] });
        users.AddRange(seed.Users);

        store.Write(s =>
        {
            s.Company = company;
            foreach (var user in users)
            {
                if (s.FindUser(user.UserName) is not null)
                    throw new InvalidOperationException($"Usuário repetido em Seed: {user.UserName}.");
                s.Users.Add(new UserRecord
                {
                    UserName = user.UserName,
                    Name = string.IsNullOrWhiteSpace(user.Name) ? user.UserName : user.Name,
                    PasswordHash = PasswordHasher.Hash(user.Password),
                    Roles = [.. user.Roles.Select(r => Enum.Parse<Role>(r, ignoreCase: true))],
                    CreatedAt = now,
                });
            }
        });
    }
}
