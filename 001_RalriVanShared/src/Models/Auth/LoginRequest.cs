/*
 * Carries the user name and password sent for a login.
 */
namespace RalriVan.Shared.Models.Auth;

public record LoginRequest(
    string UserName,
    string Password);
