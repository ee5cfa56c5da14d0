using System.Net.Http.Json;

namespace RalriVan.Services.Auth;

/// <summary>
/// Signs in online and falls back to credentials saved on this device when the server is
/// unreachable or answers 503. Raises OnAuthStateChanged after every successful login or logout.
/// </summary>
public class AuthService : BaseService, RalriVan.Services.Auth.Interfaces.IAuthService
{
    private readonly IHttpClientFactory _httpClientFactory;
    private readonly RalriVan.Services.Auth.Interfaces.ITokenStorage _tokenStorage;
    private readonly RalriVan.Services.Offline.IOfflineCredentialStore _offlineCreds;
    private readonly RalriVan.Services.Notification.IDevicePushRegistration _devicePush;
    private const string BaseUrl = "/api/v1/auth";

    public AuthService(
        IHttpClientFactory httpClientFactory,
        RalriVan.Services.Auth.Interfaces.ITokenStorage tokenStorage,
        RalriVan.Services.Offline.IOfflineCredentialStore offlineCreds,
        RalriVan.Services.Notification.IDevicePushRegistration devicePush)
    {
        _devicePush = devicePush;
        _httpClientFactory = httpClientFactory;
        _tokenStorage = tokenStorage;
        _offlineCreds = offlineCreds;
    }


    public event Action? OnAuthStateChanged;

    public async Task<RalriVan.Models.ApiResult<RalriVan.Shared.Models.Auth.TokenResult>> LoginAsync(RalriVan.Shared.Models.Auth.LoginRequest request)
    {
        try
        {
            // Disposing the client from IHttpClientFactory does not close the pooled handler, so a
            // fresh client per call is fine.
            using var client = _httpClientFactory.CreateClient(ClientName);
            var response = await client.PostAsJsonAsync($"{BaseUrl}/login", request, Utilities.JsonConfiguration.DefaultOptions);

            // 503 = o servidor não conseguiu autenticar agora.
            // Nesse caso, tenta o login offline usando as credenciais salvas neste aparelho.
            if (response.StatusCode == System.Net.HttpStatusCode.ServiceUnavailable)
                return await TryOfflineLoginAsync(request);

            if (!response.IsSuccessStatusCode) {
                var error = await ExtractErrorAsync(response);
                // Conta desativada no cadastro → apaga as credenciais offline deste usuário.
                // Se ele for reativado online, o login volta a funcionar por aí e salva tudo de novo; sem isso
                // a tentativa offline ressuscitaria o usuário com um token novo.
                if (error.Code == "conta_desativada")
                    await _offlineCreds.ClearAsync(request.UserName);
                return RalriVan.Models.ApiResult<RalriVan.Shared.Models.Auth.TokenResult>.From(error);
            }

            // Token is saved before the offline credentials so a failure saving those still leaves
            // a usable session.
            var result = await response.Content.ReadFromJsonAsync<RalriVan.Shared.Models.Auth.TokenResult>(Utilities.JsonConfiguration.DefaultOptions);
            if (result != null) {
                await _tokenStorage.SaveTokenAsync(result);
                // Renova as credenciais offline: são usadas quando o servidor não estiver acessível.
                await _offlineCreds.SaveAsync(request.UserName, request.Password, result);
                OnAuthStateChanged?.Invoke();
                return RalriVan.Models.ApiResult<RalriVan.Shared.Models.Auth.TokenResult>.Ok(result);
            }

            // 200 mas sem body legível (proxy/CDN que reescreve corpo, content-type trocado): não deixar morrer sem dizer nada.
            return RalriVan.Models.ApiResult<RalriVan.Shared.Models.Auth.TokenResult>.Fail("O servidor respondeu de um jeito inesperado. Tente de novo.");
        }
        catch (Exception ex)
        {
            // Rede caiu / servidor inacessível → cai no login offline.
            var offline = await TryOfflineLoginAsync(request);
            // When offline login also fails, the message reports the original network error rather
            // than the offline one.
            return offline.Success ? offline : RalriVan.Models.ApiResult<RalriVan.Shared.Models.Auth.TokenResult>.Fail($"Erro ao fazer login. {Utilities.ErrorText.Of(ex)}");
        }
    }

    /// <summary>
    /// Offline success only restores the token saved with the last online login for this user and
    /// password; no new token is issued.
    /// </summary>
    private async Task<RalriVan.Models.ApiResult<RalriVan.Shared.Models.Auth.TokenResult>> TryOfflineLoginAsync(RalriVan.Shared.Models.Auth.LoginRequest request)
    {
        var token = await _offlineCreds.TryAuthenticateAsync(request.UserName, request.Password);
        if (token == null)
            return RalriVan.Models.ApiResult<RalriVan.Shared.Models.Auth.TokenResult>.Fail(
                "Sem conexão com o servidor. Só é possível entrar offline com o MESMO usuário e senha do último acesso feito online neste aparelho.");

        await _tokenStorage.SaveTokenAsync(token);
        OnAuthStateChanged?.Invoke();
        return RalriVan.Models.ApiResult<RalriVan.Shared.Models.Auth.TokenResult>.Ok(token);
    }

    public async Task LogoutAsync()
    {
        // Antes do tokenStorage.ClearTokenAsync(): esse clear zera o TokenResult inteiro —
        // desregistrar depois falharia e o dispositivo continuaria recebendo notificações de push desta conta.
        await _devicePush.UnregisterAsync();

        // Avisa o servidor para revogar o refresh token.
        // Melhor-esforço: se a rede falhar, o logout local segue de qualquer forma.
        try {
            var token = await _tokenStorage.GetTokenAsync();
            // Without a refresh token there is nothing to revoke on the server, so the call is
            // skipped and only local state is cleared.
            if (!string.IsNullOrWhiteSpace(token?.RefreshToken)) {
                using var client = _httpClientFactory.CreateClient(ClientName);
                await client.PostAsJsonAsync($"{BaseUrl}/logout",
                    new RalriVan.Shared.Models.Auth.RefreshTokenRequest(token.RefreshToken),
                    Utilities.JsonConfiguration.DefaultOptions);
            }
        } catch { /* ignora: o logout local é o que garante o estado seguro */ }

        // Runs even when the server call failed, so the device always ends up signed out.
        await _tokenStorage.ClearTokenAsync();
        OnAuthStateChanged?.Invoke();
    }

    public async Task<string?> GetTokenAsync()
    {
        var token = await _tokenStorage.GetTokenAsync();
        return token?.Token;
    }

    public async Task<bool> IsAuthenticatedAsync()
    {
        var token = await GetTokenAsync();
        // A whitespace-only token still counts as authenticated here; only null or empty means
        // signed out.
        return !string.IsNullOrEmpty(token);
    }

    public async Task<IReadOnlyList<string>> GetRolesAsync()
    {
        var token = await _tokenStorage.GetTokenAsync();
        // Returns an empty list rather than null when signed out, so callers can enumerate without
        // checks.
        return token?.Roles ?? new List<string>();
    }
}
