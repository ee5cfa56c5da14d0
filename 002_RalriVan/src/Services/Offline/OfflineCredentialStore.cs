using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using RalriVan.Services.Connection;
using RalriVan.Shared.Models.Auth;
using RalriVan.Utilities;

namespace RalriVan.Services.Offline;

/// <summary>
/// Guarda o último login bem-sucedido para permitir entrar sem internet.
/// A senha nunca é guardada em claro: o armazenamento seguro guarda um sal, um hash
/// (PBKDF2-SHA256) e o token, o bastante para conferir a senha digitada na próxima vez.
///
/// Chave de cache ligada ao ENDPOINT (StorageKey): senha/token de um servidor nunca são
/// aplicados a outro — a chave antiga e fixa ("offline_credential") é apagada na próxima escrita.
/// </summary>
public class OfflineCredentialStore : IOfflineCredentialStore
{
    private readonly IServerEndpoint _endpoint;
    private const string LegacyKey = "offline_credential";
    /// <summary>
    /// Used both when saving and when checking, so changing it invalidates every stored hash.
    /// </summary>
    private const int Iterations = 100_000;

    public OfflineCredentialStore(IServerEndpoint endpoint)
    {
        _endpoint = endpoint;
    }

    /// <summary>
    /// Different servers get different keys, so a credential saved for one server is never read for
    /// another.
    /// </summary>
    private string Key => "offline_credential_" + _endpoint.StorageKey;

    public async Task SaveAsync(string userName, string password, TokenResult token)
    {
        try
        {
            // A fresh 16-byte salt on each save gives a different hash even for the same password.
            var salt = RandomNumberGenerator.GetBytes(16);
            var hash = Hash(password, salt);
            // The name is stored trimmed and lowercased; the check compares it case-insensitively
            // against the trimmed input.
            var blob = new Blob(userName.Trim().ToLowerInvariant(), Convert.ToBase64String(salt), Convert.ToBase64String(hash), token);
            await SecureStorage.Default.SetAsync(Key, JsonSerializer.Serialize(blob, JsonConfiguration.DefaultOptions));
            // The legacy key is removed only after the new one is written successfully.
            SecureStorage.Default.Remove(LegacyKey);
        }
        catch
        {
            // Sem armazenamento seguro (SecureStorage indisponível/corrompido), simplesmente não habilitamos login offline.
        }
    }

    public async Task<TokenResult?> TryAuthenticateAsync(string userName, string password)
    {
        try
        {
            var raw = await SecureStorage.Default.GetAsync(Key);
            if (string.IsNullOrWhiteSpace(raw))
                return null;
            var blob = JsonSerializer.Deserialize<Blob>(raw, JsonConfiguration.DefaultOptions);
            if (blob is null)
                return null;
            if (!string.Equals(blob.UserName, userName.Trim(), StringComparison.OrdinalIgnoreCase))
                return null;
            var salt = Convert.FromBase64String(blob.Salt);
            var expected = Convert.FromBase64String(blob.Hash);
            var actual = Hash(password, salt);
            // Constant-time comparison keeps response timing independent of how many hash bytes
            // match.
            return CryptographicOperations.FixedTimeEquals(expected, actual) ? blob.Token : null;
        }
        catch
        {
            // Any failure, whether unreadable storage, bad JSON or bad Base64, counts as a failed
            // offline login rather than an error.
            return null;
        }
    }

    public async Task<bool> HasCredentialAsync()
    {
        try
        {
            var raw = await SecureStorage.Default.GetAsync(Key);
            return !string.IsNullOrWhiteSpace(raw);
        }
        catch
        {
            return false;
        }
    }

    public async Task ClearAsync(string? userName = null)
    {
        try
        {
            // With a user name, the entry is cleared only if it belongs to that user; with null,
            // it is always cleared.
            if (userName is not null)
            {
                var raw = await SecureStorage.Default.GetAsync(Key);
                var blob = string.IsNullOrWhiteSpace(raw) ? null : JsonSerializer.Deserialize<Blob>(raw, JsonConfiguration.DefaultOptions);
                if (blob is null || !string.Equals(blob.UserName, userName.Trim(), StringComparison.OrdinalIgnoreCase))
                    return;
            }
            SecureStorage.Default.Remove(Key);
        }
        catch
        {
        }
    }

    /// <summary>
    /// Produces 32 bytes of PBKDF2-SHA256 output from the UTF-8 bytes of the password.
    /// </summary>
    private static byte[] Hash(string password, byte[] salt)
        => Rfc2898DeriveBytes.Pbkdf2(Encoding.UTF8.GetBytes(password), salt, Iterations, HashAlgorithmName.SHA256, 32);

    private sealed record Blob(string UserName, string Salt, string Hash, TokenResult Token);
}
