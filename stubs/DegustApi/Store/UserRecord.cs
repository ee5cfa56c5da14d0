// Stand-in for the backend API, written for RalriVan: a user who can sign in.
using RalriVan.Shared.Enums;

namespace DegustApi.Store;

/// <summary>The password is kept only as a <see cref="Security.PasswordHasher"/> hash.</summary>
public sealed class UserRecord
{
    public Guid Id { get; init; } = Guid.NewGuid();
    public required string UserName { get; set; }
    public required string Name { get; set; }
    public required string PasswordHash { get; set; }
    public List<Role> Roles { get; set; } = [];
    public bool Active { get; set; } = true;
    public string? TaxId { get; set; }
    public string? Address { get; set; }
    public DateTimeOffset CreatedAt { get; init; }
}
