using RalriVan.Shared.Models.Auth;

namespace RalriVan.Services.Offline;

/// <summary>
/// Guarda (cifrado no dispositivo) o verificador da senha do usuário e o último token válido,
/// para permitir entrar offline com o login habitual.
/// </summary>
public interface IOfflineCredentialStore
{
    /// <summary>
    /// Called after a successful online login, so that an offline login checks against the last
    /// password that worked online.
    /// </summary>
    Task SaveAsync(string userName, string password, TokenResult token);

    /// <summary>
    /// Se a senha confere com a do último login online, devolve o token guardado. Caso contrário, null.
    /// </summary>
    Task<TokenResult?> TryAuthenticateAsync(string userName, string password);

    /// <summary>
    /// Lets the login screen tell whether offline login is possible at all before asking for
    /// credentials.
    /// </summary>
    Task<bool> HasCredentialAsync();
    /// <summary>
    /// A null userName clears every stored credential, not just one user's.
    /// </summary>
    Task ClearAsync(string? userName = null);
}
