using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using RalriVan.Services.Auth.Interfaces;
using RalriVan.Shared.Models.Auth;
using Microsoft.Maui.Storage;

namespace RalriVan.Services.Auth;

/// <summary>
/// Not thread-safe: two concurrent first reads may both hit storage, but they load the same value.
/// </summary>
public class TokenStorage : ITokenStorage
{
    private const string TokenKey = "auth_token_data";

    /// <summary>
    /// Memória viva do token. Várias requisições da mesma renderização pedem o token ao
    /// mesmo tempo; cada acesso ao armazenamento cifrado (ProtectedData.Unprotect) pode
    /// ser lento e, disputado, bloqueia o thread de UI na abertura de telas.
    /// Com cache, a leitura em disco ocorre uma única vez por instância; login/logout mantêm
    /// o cache sincronizado.
    /// </summary>
    private TokenResult? _cached;
    private bool _loaded;

    public async Task SaveTokenAsync(TokenResult token)
    {
        var json = JsonSerializer.Serialize(token, JsonSerializerOptions.Default);

        if (OperatingSystem.IsAndroid() || OperatingSystem.IsIOS() || OperatingSystem.IsMacOS())
        {
            // Mobile: keystore/keychain do SO (criptografia nativa).
            await SecureStorage.SetAsync(TokenKey, json);
        }
        else
        {
            // Desktop (Windows): valor cifrado com DPAPI (ProtectedData.Protect) e guardado em Preferences.
            Preferences.Set(TokenKey, Protect(json));
        }

        // Atualiza o cache de imediato.
        _cached = token;
        _loaded = true;
    }

    public async Task<TokenResult?> GetTokenAsync()
    {
        // _loaded separates "not read yet" from "read and empty", so a signed-out state does not
        // hit storage every call.
        if (_loaded)
            return _cached;

        _cached = await ReadFromStorageAsync();
        _loaded = true;
        return _cached;
    }

    private async Task<TokenResult?> ReadFromStorageAsync()
    {
        if (OperatingSystem.IsAndroid() || OperatingSystem.IsIOS() || OperatingSystem.IsMacOS())
        {
            var json = await SecureStorage.GetAsync(TokenKey);
            return string.IsNullOrEmpty(json) ? null : JsonSerializer.Deserialize<TokenResult>(json, JsonSerializerOptions.Default);
        }

        // On desktop, data in Preferences is only readable after Unprotect; a missing key means
        // signed out.
        var stored = Preferences.Get(TokenKey, null);
        if (string.IsNullOrEmpty(stored))
            return null;

        var plaintext = Unprotect(stored);
        if (string.IsNullOrEmpty(plaintext))
            return null; // Damaged/unreadable data → force login.

        return JsonSerializer.Deserialize<TokenResult>(plaintext, JsonSerializerOptions.Default);
    }

    public Task ClearTokenAsync()
    {
        _cached = null;
        // Marked loaded so the next read returns null from cache instead of reading storage again.
        _loaded = true;

        if (OperatingSystem.IsAndroid() || OperatingSystem.IsIOS() || OperatingSystem.IsMacOS())
        {
            SecureStorage.Remove(TokenKey);
            return Task.CompletedTask;
        }

        Preferences.Remove(TokenKey);
        return Task.CompletedTask;
    }


    /// <summary>Cifra o JSON do token com a proteção de dados do SO (vinculada à conta do usuário logado).</summary>
    private static string Protect(string plaintext)
    {
        // No extra entropy: any process of the same Windows user can decrypt this value.
        var bytes = ProtectedData.Protect(Encoding.UTF8.GetBytes(plaintext), null, DataProtectionScope.CurrentUser);
        return Convert.ToBase64String(bytes);
    }


    /// <summary>Decifra o valor guardado. Retorna null se não conseguir (corrompido ou de outro usuário).</summary>
    private static string? Unprotect(string stored)
    {
        try
        {
            var bytes = ProtectedData.Unprotect(Convert.FromBase64String(stored), null, DataProtectionScope.CurrentUser);
            return Encoding.UTF8.GetString(bytes);
        }
        catch
        {
            // Bad base64 or a blob from another user lands here, which forces a fresh login
            // instead of throwing.
            return null;
        }
    }
}
