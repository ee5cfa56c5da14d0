using System;
using System.Threading.Tasks;

namespace RalriVan.Services.Notification.Interfaces;

/// <summary>
/// Real-time hub for orders, catalogue, couriers and alerts.
/// </summary>
public interface INotificationHubService
{
    Task StartAsync();
    Task StopAsync();
    /// <summary>
    /// Resume reconnects after the app returns; OnResumed fires when it succeeds.
    /// </summary>
    Task ResumeAsync();
    /// <summary>
    /// Fires on the first successful connection.
    /// </summary>
    event Action OnConnected;

    /// <summary>Disparado depois de uma reconexão bem-sucedida.</summary>
    event Action OnResumed;
    event Action<NewOrderNotification> OnNewOrder;
    event Action<OrderChangedNotification> OnOrderChanged;
    event Action<OrderStatusChangedNotification> OnOrderStatusChanged;
    event Action<PaymentStatusChangedNotification> OnPaymentStatusChanged;
    event Action<WaiterCalledNotification> OnWaiterCalled;
    event Action<KitchenItemsAddedNotification> OnKitchenItemsAdded;
    event Action<WaiterItemsAddedNotification> OnWaiterItemsAdded;
    event Action<OrderReadyNotification> OnOrderReady;
    event Action<OrderItemsUnavailableNotification> OnOrderItemsUnavailable;
    /// <summary>
    /// Raised when an iFood catalogue sync fails.
    /// </summary>
    event Action<IFoodSyncFailedNotification> OnIFoodSyncFailed;

    /// <summary>
    /// Algo no cadastro (produto, categoria, item) mudou.
    /// </summary>
    event Action OnCatalogChanged;

    /// <summary>Corrida de entrega com status novo.</summary>
    event Action<CourierUpdatedNotification> OnCourierUpdated;

    /// <summary>
    /// Alerta do sistema para a loja.
    /// </summary>
    event Action<PlatformAlertNotification> OnPlatformAlert;
}
