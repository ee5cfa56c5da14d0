/*
 * Carries a user name and the new password to set for it.
 */
namespace RalriVan.Shared.Models.Auth;

public record SetUserPasswordRequest(string UserName, string NewPassword);
