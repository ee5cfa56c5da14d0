/*
 * Describes a change to an order by its id, optional table id and source string.
 */
namespace RalriVan.Services.Notification.Interfaces;

public record OrderChangedNotification(long OrderId, long? TableId, string OrderSource, DateTime Timestamp);
