// Stand-in for the backend API, written for RalriVan: raises the hub events when the stand-in's
// own data changes.
using Microsoft.AspNetCore.SignalR;

namespace DegustApi.Hubs;

/// <summary>
/// Endpoints call this after they change what an event is about; every connected user gets it
/// (one store; the app itself decides which roles toast). Event names are the ones the app's
/// NotificationHubService listens for.
/// </summary>
public sealed class HubNotifier(IHubContext<NotificationHub> hub)
{
    public Task NewOrderAsync(NewOrderNotification n) => Send("NewOrder", n);
    public Task OrderChangedAsync(OrderChangedNotification n) => Send("OrderChanged", n);
    public Task OrderStatusChangedAsync(OrderStatusChangedNotification n) => Send("OrderStatusChanged", n);
    public Task PaymentStatusChangedAsync(PaymentStatusChangedNotification n) => Send("PaymentStatusChanged", n);
    public Task WaiterCalledAsync(WaiterCalledNotification n) => Send("WaiterCalled", n);
    public Task KitchenItemsAddedAsync(KitchenItemsAddedNotification n) => Send("KitchenItemsAdded", n);
    public Task WaiterItemsAddedAsync(WaiterItemsAddedNotification n) => Send("WaiterItemsAdded", n);
    public Task OrderReadyAsync(OrderReadyNotification n) => Send("OrderReady", n);
    public Task OrderItemsUnavailableAsync(OrderItemsUnavailableNotification n) => Send("OrderItemsUnavailable", n);
    public Task CourierUpdatedAsync(CourierUpdatedNotification n) => Send("CourierUpdated", n);
    public Task PlatformAlertAsync(PlatformAlertNotification n) => Send("PlatformAlert", n);
    public Task IFoodSyncFailedAsync(IFoodSyncFailedNotification n) => Send("IFoodSyncFailed", n);

    /// <summary>Products, categories, options, promotions, tables, neighborhoods or the company changed.</summary>
    public Task CatalogChangedAsync() => hub.Clients.All.SendAsync("CatalogChanged");

    private Task Send(string name, object payload) => hub.Clients.All.SendAsync(name, payload);
}
