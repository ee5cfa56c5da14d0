/*
 * Data for one new order, passed from the hub to subscribers.
 */
namespace RalriVan.Services.Notification.Interfaces;

public record NewOrderNotification(long OrderId, long? TableId, string? OrderSource, DateTime Timestamp);
