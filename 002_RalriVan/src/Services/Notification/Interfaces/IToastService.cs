/*
 * Defines the four toast levels and the toast contract. It has one method per level plus an action
 * toast, the OnToast and OnConfirm events for the display side, and ConfirmAsync, which yields a
 * bool.
 */
using System;
using System.Threading.Tasks;

namespace RalriVan.Services.Notification.Interfaces;

public enum ToastLevel
{
    Success,
    Error,
    Info,
    Warning
}

public interface IToastService
{
    event Action<ToastMessage> OnToast;
    event Action<ConfirmRequest> OnConfirm;
    void Success(string message, string? title = null);
    void Error(string message, string? title = null);
    void Info(string message, string? title = null);
    void Warning(string message, string? title = null);

    /// <summary>
    /// Toast de sucesso com um botão que executa <paramref name="action"/>.
    /// </summary>
    void SuccessWithAction(string message, string actionText, Func<Task> action, string? title = null);

    /// <summary>
    /// The button texts default to the Portuguese "Confirmar" and "Cancelar", and callers can
    /// override them.
    /// </summary>
    Task<bool> ConfirmAsync(string message, string? title = null, string okText = "Confirmar", string cancelText = "Cancelar");
}
