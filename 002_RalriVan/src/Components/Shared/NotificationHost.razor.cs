/*
 * Renders the app-wide notification surface: a Syncfusion toast stack, a custom single action
 * toast with a button, and a modal confirmation dialog. On initialization it subscribes to the
 * injected service's OnToast and OnConfirm events, and Dispose unsubscribes them. Plain messages
 * go to the SfToast with level-based styling. Messages carrying an Action replace the current
 * action toast, which hides itself after 8 seconds. Confirmation requests are queued and shown one
 * at a time, and the next one opens only after the dialog's Closed event.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using RalriVan.Services.Notification.Interfaces;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Syncfusion.Blazor.Buttons;
using Syncfusion.Blazor.Notifications;
using Syncfusion.Blazor.Popups;

namespace RalriVan.Components.Shared;

public class NotificationHost : ComponentBase, IDisposable
{
    /// <summary>
    /// Scoped-style attribute added to each element rendered here; the raw icon markup carries the
    /// same attribute literally, so scoped CSS rules match it too.
    /// </summary>
    private const string Scope = "b-78p2qnb4jx";

    [Inject] private IToastService Toast { get; set; } = null!;

    /// <summary>
    /// Assigned by the reference capture during rendering; HandleToast calls ShowAsync on it, so
    /// plain toasts depend on the component having rendered first.
    /// </summary>
    private SfToast toast = null!;
    /// <summary>
    /// The request now on screen; together with confirmVisible and confirmClosing it decides
    /// whether an incoming request may open immediately or must wait in the queue.
    /// </summary>
    private ConfirmRequest? confirm;
    private bool confirmVisible;
    /// <summary>
    /// True from OK or Cancel until the dialog's Closed event, covering the gap where the dialog is
    /// hidden but has not finished closing.
    /// </summary>
    private bool confirmClosing;
    private ToastMessage? actionToast;
    /// <summary>
    /// Lets a newer action toast, the close button or disposal stop the pending 8-second hide of
    /// the current one.
    /// </summary>
    private CancellationTokenSource? actionToastCts;

    //
    // Pedidos de confirmação que chegam enquanto um diálogo já está aberto.
    //
    private readonly System.Collections.Generic.Queue<ConfirmRequest> pendingConfirms = new();

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Sequence numbers are fixed literals so the renderer's diff can match each frame across
        // renders; gaps between them are harmless.
        builder.OpenComponent<SfToast>(0);
        builder.AddComponentParameter(1, "ShowCloseButton", true);
        // Plain toasts hide themselves after 5000 ms.
        builder.AddComponentParameter(2, "Timeout", 5000);
        builder.AddAttribute(3, "ChildContent", (RenderFragment)(toastContent =>
        {
            toastContent.OpenComponent<ToastPosition>(4);
            toastContent.AddComponentParameter(5, "X", "Right");
            toastContent.AddComponentParameter(6, "Y", "Bottom");
            toastContent.CloseComponent();
            toastContent.OpenComponent<ToastEvents>(8);
            toastContent.AddComponentParameter(9, "OnClick",
                EventCallback.Factory.Create<ToastClickEventArgs>(this, CloseOnClick));
            toastContent.CloseComponent();
        }));
        builder.AddComponentReferenceCapture(10, value => toast = (SfToast)value);
        builder.CloseComponent();

        // Rendered only while an action toast is set; the re-render after it becomes null removes
        // the block.
        if (actionToast != null)
        {
            builder.OpenElement(11, "div");
            builder.AddAttribute(12, "class", "action-toast");
            builder.AddAttribute(13, "role", "status");
            builder.AddAttribute(14, Scope);
            builder.AddMarkupContent(15, "<span class=\"e-icons e-circle-check action-toast-icon\" b-78p2qnb4jx></span>");

            builder.OpenElement(16, "div");
            builder.AddAttribute(17, "class", "action-toast-body");
            builder.AddAttribute(18, Scope);

            builder.OpenElement(19, "div");
            builder.AddAttribute(20, "class", "action-toast-title");
            builder.AddAttribute(21, Scope);
            builder.AddContent(22, actionToast.Title);
            builder.CloseElement();

            builder.OpenElement(24, "div");
            builder.AddAttribute(25, "class", "action-toast-text");
            builder.AddAttribute(26, Scope);
            builder.AddContent(27, actionToast.Content);
            builder.CloseElement();

            builder.CloseElement();

            builder.OpenElement(29, "button");
            builder.AddAttribute(30, "type", "button");
            builder.AddAttribute(31, "class", "action-toast-btn");
            // The EventCallback re-renders this component after the handler finishes, which is why
            // RunAction and CloseAction do not call StateHasChanged themselves.
            builder.AddAttribute(32, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, RunAction));
            builder.AddAttribute(33, Scope);
            builder.AddContent(34, actionToast.ActionText);
            builder.CloseElement();

            builder.OpenElement(36, "button");
            builder.AddAttribute(37, "type", "button");
            builder.AddAttribute(38, "class", "action-toast-close");
            builder.AddAttribute(39, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CloseAction));
            builder.AddAttribute(40, "aria-label", "Fechar");
            builder.AddAttribute(41, Scope);
            builder.AddMarkupContent(42, "✕");
            builder.CloseElement();

            builder.CloseElement();
        }

        builder.OpenComponent<SfDialog>(43);
        builder.AddComponentParameter(44, "Width", "400px");
        builder.AddComponentParameter(45, "IsModal", true);
        builder.AddComponentParameter(46, "ShowCloseIcon", true);
        builder.AddComponentParameter(47, "Header", confirm?.Title);
        // VisibleChanged keeps confirmVisible in step when the dialog hides itself, for example
        // through the close icon, so a later render does not reopen it.
        builder.AddComponentParameter(49, "Visible", confirmVisible);
        builder.AddComponentParameter(50, "VisibleChanged",
            EventCallback.Factory.Create<bool>(this, value => { confirmVisible = value; }));
        builder.AddAttribute(51, "ChildContent", (RenderFragment)(dialogContent =>
        {
            dialogContent.OpenComponent<DialogTemplates>(52);
            dialogContent.AddAttribute(53, "Content", (RenderFragment)(content =>
            {
                content.OpenElement(54, "p");
                content.AddAttribute(55, "class", "confirm-text");
                content.AddAttribute(56, Scope);
                content.AddContent(57, confirm?.Message);
                content.CloseElement();
            }));
            dialogContent.AddAttribute(58, "FooterTemplate", (RenderFragment)(footer =>
            {
                footer.OpenComponent<SfButton>(59);
                footer.AddComponentParameter(60, "CssClass", "e-flat");
                footer.AddComponentParameter(61, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Cancel));
                footer.AddAttribute(62, "ChildContent", (RenderFragment)(text =>
                {
                    text.AddContent(63, confirm?.CancelText ?? "Cancelar");
                }));
                footer.CloseComponent();

                footer.OpenComponent<SfButton>(65);
                footer.AddComponentParameter(66, "CssClass", "e-primary");
                footer.AddComponentParameter(67, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Ok));
                footer.AddAttribute(68, "ChildContent", (RenderFragment)(text =>
                {
                    text.AddContent(69, confirm?.OkText ?? "Confirmar");
                }));
                footer.CloseComponent();
            }));
            dialogContent.CloseComponent();

            // Closed fires once the dialog has finished closing, and its handler is what moves the
            // queue forward.
            dialogContent.OpenComponent<DialogEvents>(70);
            dialogContent.AddComponentParameter(71, "Closed",
                EventCallback.Factory.Create<CloseEventArgs>(this, OnDialogClosed));
            dialogContent.CloseComponent();
        }));
        builder.CloseComponent();
    }

    protected override void OnInitialized()
    {
        Toast.OnToast += HandleToast;
        Toast.OnConfirm += HandleConfirm;
    }

    private void HandleToast(ToastMessage message)
    {
        // Service events may be raised off the renderer's dispatcher; InvokeAsync runs the body on
        // it, so field updates and StateHasChanged happen there.
        InvokeAsync(async () =>
        {
            if (message.Action != null)
            {
                await ShowActionToastAsync(message);
                return;
            }

            (string cssClass, string icon) = StyleFor(message.Level);

            await toast.ShowAsync(new ToastModel
            {
                Title = message.Title,
                Content = message.Content,
                CssClass = cssClass,
                Icon = icon
            });
        });
    }

    //
    // Toast com botão de ação ("Desfazer"), que desaparece sozinho ao fim de
    // 8 segundos. Um novo toast de ação substitui o anterior.
    //
    private async Task ShowActionToastAsync(ToastMessage message)
    {
        // Example: toast A appears at 0 s and toast B at 3 s; B cancels A's delay, so A's
        // continuation returns without touching B, and B clears itself at 11 s.
        actionToastCts?.Cancel();
        actionToastCts = new CancellationTokenSource();
        CancellationToken token = actionToastCts.Token;

        actionToast = message;
        StateHasChanged();

        try
        {
            await Task.Delay(8000, token);
        }
        catch (TaskCanceledException)
        {
            // Whoever cancelled has already replaced or cleared actionToast, so clearing here
            // would wipe out a newer toast.
            return;
        }

        actionToast = null;
        StateHasChanged();
    }

    private async Task RunAction()
    {
        // Captured before CloseAction nulls actionToast; afterwards the action would no longer be
        // reachable.
        Func<Task>? action = actionToast?.Action;
        CloseAction();

        if (action != null)
            await action();
    }

    private void CloseAction()
    {
        actionToastCts?.Cancel();
        actionToast = null;
    }

    /// <summary>
    /// Lets a click anywhere on a plain toast dismiss it.
    /// </summary>
    private static void CloseOnClick(ToastClickEventArgs args) => args.ClickToClose = true;

    private void HandleConfirm(ConfirmRequest request)
    {
        InvokeAsync(() =>
        {
            pendingConfirms.Enqueue(request);

            //
            // Mostra o seguinte só se não há diálogo em curso. Caso contrário é
            // `OnDialogClosed` que chama `ShowNextConfirm` quando o atual
            // termina — assim a fila drena-se sem sobrepor diálogos.
            //
            if (confirm == null && !confirmVisible && !confirmClosing)
                ShowNextConfirm();
        });
    }

    private void ShowNextConfirm()
    {
        // With an empty queue the dialog simply stays hidden and idle.
        if (!pendingConfirms.TryDequeue(out var next))
            return;

        confirm = next;
        confirmVisible = true;
        StateHasChanged();
    }

    private void Ok()
    {
        confirmVisible = false;
        // Without this flag, a request arriving during the close would open at once, and the old
        // dialog's Closed event would then resolve that new request as false.
        confirmClosing = true;
        // TrySetResult ignores any later attempt, so a request can be completed only once.
        confirm?.Completion.TrySetResult(true);
        confirm = null;
    }

    private void Cancel()
    {
        confirmVisible = false;
        // Same sequence as Ok, but the caller receives false.
        confirmClosing = true;
        confirm?.Completion.TrySetResult(false);
        confirm = null;
    }

    /// <summary>
    /// When the close icon is used, VisibleChanged has already hidden the dialog while confirm is
    /// still set, so the request resolves false here. After OK or Cancel, confirm is already null
    /// and nothing is resolved twice.
    /// </summary>
    private void OnDialogClosed(CloseEventArgs _)
    {
        // Fechar pelo X resolve como cancelamento.
        confirm?.Completion.TrySetResult(false);
        confirm = null;
        // Ends the closing gap, so ShowNextConfirm and later HandleConfirm calls can open a dialog
        // again.
        confirmClosing = false;
        ShowNextConfirm();
    }

    /// <summary>
    /// The default arm covers Info and any other level value.
    /// </summary>
    private static (string cssClass, string icon) StyleFor(ToastLevel level) => level switch
    {
        ToastLevel.Success => ("e-toast-success", "e-icons e-circle-check"),
        ToastLevel.Error => ("e-toast-danger", "e-icons e-circle-close"),
        ToastLevel.Warning => ("e-toast-warning", "e-icons e-warning"),
        _ => ("e-toast-info", "e-icons e-circle-info"),
    };

    public void Dispose()
    {
        Toast.OnToast -= HandleToast;
        Toast.OnConfirm -= HandleConfirm;
        // Stops a pending hide delay, so its continuation returns instead of calling
        // StateHasChanged on a disposed component.
        actionToastCts?.Cancel();

        // Não deixa pedidos pendurados se o host desaparecer com diálogos abertos.
        confirm?.Completion.TrySetResult(false);
        // Every queued request is resolved as false, so callers awaiting them do not wait forever.
        while (pendingConfirms.TryDequeue(out var pending))
            pending.Completion.TrySetResult(false);
    }
}
