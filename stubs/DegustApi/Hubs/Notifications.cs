// Stand-in for the backend API, written for RalriVan: the hub payloads, shaped as the app's
// records in Services/Notification/Interfaces (the app binds them by name, in any case).
namespace DegustApi.Hubs;

/// <summary>OrderId is a number here; the app binds it to a long.</summary>
public record NewOrderNotification(long OrderId, long? TableId, string? OrderSource, DateTime Timestamp);
public record OrderChangedNotification(long OrderId, long? TableId, string OrderSource, DateTime Timestamp);
/// <summary>NewStatus "DISPUTE" makes the app reload the iFood disputes.</summary>
public record OrderStatusChangedNotification(long OrderId, long? TableId, string NewStatus, string OrderSource, DateTime Timestamp);
/// <summary>PaymentExternalId is PaymentProviderResponse.paymentId; NewStatus a PaymentStatus name.</summary>
public record PaymentStatusChangedNotification(long PaymentId, Guid PaymentExternalId, long OrderId, string NewStatus, DateTime Timestamp);
public record WaiterCalledNotification(long TableId, int TableNumber, DateTimeOffset Timestamp);
public record KitchenItemsAddedNotification(Guid OrderId, int TableNumber, DateTimeOffset Timestamp, List<string>? Items = null);
public record WaiterItemsAddedNotification(int TableNumber, DateTimeOffset Timestamp, List<string>? Items = null);
public record OrderReadyNotification(Guid OrderId, int OrderNumber, int? TableNumber, string OrderSource, DateTimeOffset Timestamp);
public record OrderItemsUnavailableNotification(Guid OrderId, int OrderNumber, int? TableNumber, List<string> Items, DateTimeOffset Timestamp);
public record CourierUpdatedNotification(Guid OrderId, int OrderNumber, string CourierName, string Status, string? Detail = null);
public record PlatformAlertNotification(Guid OrderId, int OrderNumber, string Alert, string? Detail = null);
public record IFoodSyncFailedNotification(string Message, DateTimeOffset Timestamp);
