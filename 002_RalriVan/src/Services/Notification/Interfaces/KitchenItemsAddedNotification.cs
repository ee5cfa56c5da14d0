/*
 * Carries an order's added kitchen items, which default to null when not passed.
 */
namespace RalriVan.Services.Notification.Interfaces;

public record KitchenItemsAddedNotification(Guid OrderId, int TableNumber, DateTimeOffset Timestamp, List<string>? Items = null);
