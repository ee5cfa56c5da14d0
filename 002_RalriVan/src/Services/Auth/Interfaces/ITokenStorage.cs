/*
 * Declares save, read and clear operations for a TokenResult. A read may return null.
 */
using RalriVan.Shared.Models.Auth;

namespace RalriVan.Services.Auth.Interfaces;

public interface ITokenStorage
{
    Task SaveTokenAsync(TokenResult token);
    Task<TokenResult?> GetTokenAsync();
    Task ClearTokenAsync();
}
