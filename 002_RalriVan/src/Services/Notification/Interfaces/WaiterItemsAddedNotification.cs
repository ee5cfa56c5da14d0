/*
 * Carries items added for a table number; the items default to null when not passed.
 */
namespace RalriVan.Services.Notification.Interfaces;

public record WaiterItemsAddedNotification(int TableNumber, DateTimeOffset Timestamp, List<string>? Items = null);
