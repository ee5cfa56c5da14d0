/*
 * Ties a payment's numeric id and Guid id to its order and new status.
 */
namespace RalriVan.Services.Notification.Interfaces;

public record PaymentStatusChangedNotification(long PaymentId, Guid PaymentExternalId, long OrderId, string NewStatus, DateTime Timestamp);
