using System.Net.Http;
using System.Net.Http.Json;
using System.Text;
using System.Text.Json;
using RalriVan.Services.Connection;
using RalriVan.Services.Notification.Interfaces;
using RalriVan.Shared.Models.Push;
using RalriVan.Utilities;
using Microsoft.Extensions.Logging;
using Microsoft.Maui.Storage;

namespace RalriVan.Services.Notification;

/// <summary>
/// Registra/desregistra o aparelho para notificações push por cima do
/// <see cref="IPlatformAlerts"/>.
/// </summary>
/// <remarks>
/// O token e o endereço do servidor em que foi registrado ficam guardados
/// localmente; ao desregistrar, o token também é apagado na plataforma.
/// </remarks>
public sealed class DevicePushRegistration : BaseService, IDevicePushRegistration
{
    private const string TokenKey = "push_token";
    private const string EndpointKey = "push_endpoint";

    private readonly IHttpClientFactory httpClientFactory;
    private readonly IPlatformAlerts platform;
    private readonly IServerEndpoint endpoint;
    private readonly ILogger<DevicePushRegistration> logger;

    public DevicePushRegistration(
        IHttpClientFactory httpClientFactory,
        IPlatformAlerts platform,
        IServerEndpoint endpoint,
        ILogger<DevicePushRegistration> logger)
    {
        this.httpClientFactory = httpClientFactory;
        this.platform = platform;
        this.endpoint = endpoint;
        this.logger = logger;
    }

    /// <summary>
    /// Registra o aparelho. <paramref name="token"/> pode vir já resolvido; sem
    /// ele, pede a permissão e lê o token da plataforma.
    /// </summary>
    public async Task EnsureStartedAsync(string? token = null)
    {
        try
        {
            if (token is null)
            {
                await platform.RequestPermissionAsync();

                // Token registrado em outra loja não pode valer aqui.
                await ForgetOtherStoreAsync();
            }
            // A token passed in skips the permission request and the store check above.
            token ??= await platform.GetPushTokenAsync();
            // No token means no registration and no local record, so a later call will try again.
            if (string.IsNullOrWhiteSpace(token))
            {
                return;
            }

            var client = httpClientFactory.CreateClient(ClientName);
            // The second field is a fixed client-kind tag sent with every registration.
            var body = JsonSerializer.Serialize(new RegisterDeviceRequest(token, "pdv"), JsonConfiguration.DefaultOptions);
            using var response = await client.PostAsync("/api/v1/device/push", new StringContent(body, Encoding.UTF8, "application/json"));

            // Só marca como registrado quando o servidor confirmou.
            if (!response.IsSuccessStatusCode)
            {
                return;
            }

            // The server base URL is stored next to the token so that ForgetOtherStoreAsync can
            // later tell whether the token belongs to another server.
            Preferences.Default.Set(TokenKey, token);
            Preferences.Default.Set(EndpointKey, endpoint.BaseUrl);
        }
        catch (Exception ex)
        {
            // Any failure is only logged, never thrown, so startup never breaks over push.
            logger.LogWarning(ex, "[Push] Não foi possível registrar o aparelho para notificações.");
        }
    }

    public async Task UnregisterAsync()
    {
        // Without a stored token there is nothing to remove on the server, but local and platform
        // cleanup still run.
        var token = Preferences.Default.Get<string?>(TokenKey, null);
        if (!string.IsNullOrWhiteSpace(token))
        {
            try
            {
                var client = httpClientFactory.CreateClient(ClientName);
                var body = JsonSerializer.Serialize(new UnregisterDeviceRequest(token), JsonConfiguration.DefaultOptions);
                using var _ = await client.PostAsync("/api/v1/device/push/remove", new StringContent(body, Encoding.UTF8, "application/json"));
            }
            catch
            {
                // Limpeza local abaixo vale mais do que confirmar a rede.
            }
        }

        // Removed even when the server call failed, so the device never keeps believing it is
        // registered.
        Preferences.Default.Remove(TokenKey);
        Preferences.Default.Remove(EndpointKey);

        try
        {
            // The platform token is deleted last, because the server removal above still needs the
            // stored value.
            await platform.DeleteTokenAsync();
        }
        catch (Exception ex)
        {
            logger.LogWarning(ex, "[Push] Não foi possível apagar o registro de notificações do aparelho.");
        }
    }

    /// <summary>
    /// Descarta o token de uma loja deixada para trás, antes de registrar na loja atual.
    /// </summary>
    private async Task ForgetOtherStoreAsync()
    {
        // Returns when there is no stored token, or when it was registered against the current
        // base URL; it only discards when the URL differs.
        if (!Preferences.Default.ContainsKey(TokenKey)
            || Preferences.Default.Get<string?>(EndpointKey, null) == endpoint.BaseUrl)
        {
            return;
        }

        Preferences.Default.Remove(TokenKey);
        Preferences.Default.Remove(EndpointKey);
        // Deleting the platform token should make the next GetPushTokenAsync read a fresh token
        // rather than the old store's one.
        await platform.DeleteTokenAsync();
    }
}
