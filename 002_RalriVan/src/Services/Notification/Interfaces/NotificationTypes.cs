/*
 * Data shapes for UI notifications: the records carry order, courier, platform and sync events,
 * ToastMessage describes a toast with an optional async action, and ConfirmRequest pairs dialog
 * text with a TaskCompletionSource whose Task a caller can await for a true or false answer.
 */
using Syncfusion.Blazor.Notifications;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace RalriVan.Services.Notification.Interfaces;

public record CourierUpdatedNotification(Guid OrderId, int OrderNumber, string CourierName, string Status, string? Detail = null);
public record PlatformAlertNotification(Guid OrderId, int OrderNumber, string Alert, string? Detail = null);
public record OrderReadyNotification(Guid OrderId, int OrderNumber, int? TableNumber, string OrderSource, DateTimeOffset Timestamp);
/// <summary>
/// Record equality compares Items by list reference, not by its contents.
/// </summary>
public record OrderItemsUnavailableNotification(Guid OrderId, int OrderNumber, int? TableNumber, List<string> Items, DateTimeOffset Timestamp);
public record IFoodSyncFailedNotification(string Message, DateTimeOffset Timestamp);

public record ToastMessage(
    ToastLevel Level,
    string Title,
    string Content,
    string? ActionText = null,
    Func<Task>? Action = null
);

public class ConfirmRequest
{
    public ConfirmRequest(string title, string message, string okText, string cancelText)
    {
        Title = title;
        Message = message;
        OkText = okText;
        CancelText = cancelText;
        // Created without options, so continuations awaiting Completion.Task may run inline on the
        // thread that sets the result.
        Completion = new TaskCompletionSource<bool>();
    }

    public string Title { get; }
    public string Message { get; }
    public string OkText { get; }
    public string CancelText { get; }
    public TaskCompletionSource<bool> Completion { get; }
}
