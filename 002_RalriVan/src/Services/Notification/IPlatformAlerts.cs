using System.Threading.Tasks;

namespace RalriVan.Services.Notification;

/// <summary>
/// Recursos de alerta específicos de cada plataforma (permissão, token de push e
/// manutenção do processo ativo).
/// </summary>
public interface IPlatformAlerts
{
    /// <summary>
    /// Asks the user for notification permission.
    /// </summary>
    Task RequestPermissionAsync();
    /// <summary>
    /// Null when the platform gives no push token.
    /// </summary>
    Task<string?> GetPushTokenAsync();
    Task DeleteTokenAsync();
    /// <summary>
    /// Keeps the process alive so alerts keep arriving; stop it when it is no longer needed.
    /// </summary>
    void StartKeepAlive();
    void StopKeepAlive();

    /// <summary>Indica se a economia de bateria está restringindo o app.</summary>
    bool BatteryRestricted { get; }

    /// <summary>Abre a tela do sistema para tirar o app da otimização de bateria.</summary>
    void OpenBatterySettings();
}
