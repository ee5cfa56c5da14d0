using System.Threading.Tasks;

namespace RalriVan.Services.Notification;

/// <summary>
/// Cadastra o dispositivo para receber push dos pedidos.
/// </summary>
public interface IDevicePushRegistration
{
    /// <summary>
    /// A null token lets the implementation obtain the token itself.
    /// </summary>
    Task EnsureStartedAsync(string? token = null);
    /// <summary>
    /// Removes this device from order pushes.
    /// </summary>
    Task UnregisterAsync();
}
