/*
 * Lets services ask for on-screen toasts and confirmation dialogs by raising events that a UI
 * component subscribes to. Each helper fills in a Portuguese default title when none is given, and
 * only Error also writes a log warning.
 */
using RalriVan.Services.Notification.Interfaces;
using Microsoft.Extensions.Logging;

namespace RalriVan.Services.Notification;

public class ToastService : IToastService
{
    private readonly ILogger<ToastService> logger;

    public ToastService(ILogger<ToastService> logger)
    {
        this.logger = logger;
    }

    /// <summary>
    /// Raised synchronously on the caller's thread. With no subscriber, the message is silently
    /// dropped.
    /// </summary>
    public event Action<ToastMessage>? OnToast;
    public event Action<ConfirmRequest>? OnConfirm;

    public void Success(string message, string? title = null) => OnToast?.Invoke(new ToastMessage(ToastLevel.Success, title ?? "Sucesso", message));
    public void Error(string message, string? title = null)
    {
        logger.LogWarning("Aviso de erro na tela: {Message}", message);
        OnToast?.Invoke(new ToastMessage(ToastLevel.Error, title ?? "Erro", message));
    }
    public void Info(string message, string? title = null) => OnToast?.Invoke(new ToastMessage(ToastLevel.Info, title ?? "Informação", message));
    public void Warning(string message, string? title = null) => OnToast?.Invoke(new ToastMessage(ToastLevel.Warning, title ?? "Atenção", message));

    /// <summary>
    /// The action is passed along with the message and is not run here. Running it is left to the
    /// subscriber.
    /// </summary>
    public void SuccessWithAction(string message, string actionText, Func<Task> action, string? title = null)
        => OnToast?.Invoke(new ToastMessage(ToastLevel.Success, title ?? "Sucesso", message, actionText, action));

    /// <summary>
    /// Returns false at once when nothing listens to OnConfirm. Otherwise the returned task
    /// completes only when the subscriber completes the request's Completion, so it stays pending
    /// if the subscriber never answers.
    /// </summary>
    public Task<bool> ConfirmAsync(string message, string? title = null, string okText = "Confirmar", string cancelText = "Cancelar")
    {
        if (OnConfirm is null)
        {
            return Task.FromResult(false);
        }

        var request = new ConfirmRequest(title ?? "Confirmação", message, okText, cancelText);
        OnConfirm(request);
        return request.Completion.Task;
    }
}
