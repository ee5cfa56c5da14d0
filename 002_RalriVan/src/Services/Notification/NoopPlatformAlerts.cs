using RalriVan.Services.Notification.Interfaces;

namespace RalriVan.Services.Notification;

/// <summary>
/// Implementação neutra de <see cref="IPlatformAlerts"/> para plataformas sem
/// push, keep-alive ou diagnóstico de bateria nativos.
/// </summary>
public sealed class NoopPlatformAlerts : IPlatformAlerts
{
    public Task RequestPermissionAsync() => Task.CompletedTask;
    /// <summary>
    /// A null token makes EnsureStartedAsync return without contacting the server, so nothing is
    /// ever registered.
    /// </summary>
    public Task<string?> GetPushTokenAsync() => Task.FromResult<string?>(null);
    public Task DeleteTokenAsync() => Task.CompletedTask;
    public void StartKeepAlive() { }
    public void StopKeepAlive() { }
    /// <summary>
    /// Reporting false keeps callers from prompting for battery settings that do nothing here.
    /// </summary>
    public bool BatteryRestricted => false;
    public void OpenBatterySettings() { }
}
