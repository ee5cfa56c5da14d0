/*
 * Marks a waiter call for a table, holding both its id and its number.
 */
namespace RalriVan.Services.Notification.Interfaces;

public record WaiterCalledNotification(long TableId, int TableNumber, DateTimeOffset Timestamp);
