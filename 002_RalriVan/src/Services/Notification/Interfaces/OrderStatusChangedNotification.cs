/*
 * Reports an order's new status as a string, with an optional table id and the order's source.
 */
namespace RalriVan.Services.Notification.Interfaces;

public record OrderStatusChangedNotification(long OrderId, long? TableId, string NewStatus, string OrderSource, DateTime Timestamp);
