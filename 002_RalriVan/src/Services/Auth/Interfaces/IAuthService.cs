/*
 * Declares login, logout, token lookup, authentication check and role lookup, plus an
 * OnAuthStateChanged event. Login results come wrapped in ApiResult<TokenResult>.
 */
using RalriVan.Models;
using RalriVan.Shared.Models.Auth;

namespace RalriVan.Services.Auth.Interfaces;

public interface IAuthService
{
    Task<ApiResult<TokenResult>> LoginAsync(LoginRequest request);
    Task LogoutAsync();
    Task<string?> GetTokenAsync();
    Task<bool> IsAuthenticatedAsync();
    Task<IReadOnlyList<string>> GetRolesAsync();
    event Action OnAuthStateChanged;
}
