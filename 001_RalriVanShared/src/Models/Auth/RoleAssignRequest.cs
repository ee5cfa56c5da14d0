/*
 * Pairs a user name with SelectItem roles, each marked selected or not.
 */
namespace RalriVan.Shared.Models.Auth;

public record RoleAssignRequest(string UserName, List<SelectItem> Roles);
