// Stand-in for Syncfusion Blazor, written for RalriVan (not the vendor's code): SfToast shows each
// ToastModel given to ShowAsync in a fixed corner and hides it after Timeout ms, on its close
// button, or on a click whose handler sets ClickToClose.
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

#nullable disable
namespace Syncfusion.Blazor.Notifications;

public class ToastModel
{
    public string Title { get; set; }
    public string Content { get; set; }
    public string CssClass { get; set; }
    public string Icon { get; set; }
}

public class ToastClickEventArgs
{
    public bool ClickToClose { get; set; }
}

public class SfToast : ComponentBase, IDisposable
{
    [Parameter] public bool ShowCloseButton { get; set; }
    [Parameter] public int Timeout { get; set; } = 5000;
    [Parameter] public RenderFragment ChildContent { get; set; }

    internal ToastEvents Events { get; set; }
    private string _x = "Left", _y = "Top";
    private readonly List<ToastModel> _toasts = new();
    private readonly CancellationTokenSource _disposed = new();

    internal void SetPosition(string x, string y)
    {
        if (x == _x && y == _y) return;
        (_x, _y) = (x ?? "Left", y ?? "Top");
        StateHasChanged();
    }

    public Task ShowAsync(ToastModel model)
    {
        _toasts.Add(model);
        StateHasChanged();
        if (Timeout > 0) _ = HideLater(model);
        return Task.CompletedTask;
    }

    private async Task HideLater(ToastModel model)
    {
        // The wait runs the full Timeout even while the pointer is over the toast; Syncfusion's
        // toast stays open while hovered and hides ExtendedTimeout ms after the pointer leaves,
        // which this stub lacks.
        try { await Task.Delay(Timeout, _disposed.Token); }
        catch (OperationCanceledException) { return; }
        await InvokeAsync(() => Hide(model));
    }

    private void Hide(ToastModel model)
    {
        if (_toasts.Remove(model)) StateHasChanged();
    }

    private async Task Click(ToastModel model)
    {
        var args = new ToastClickEventArgs();
        if (Events is not null) await Events.OnClick.InvokeAsync(args);
        if (args.ClickToClose) Hide(model);
    }

    protected override void BuildRenderTree(RenderTreeBuilder b)
    {
        Sf.Cascade(b, 0, this, ChildContent);
        if (_toasts.Count == 0) return;
        b.OpenElement(10, "div");
        b.AddAttribute(11, "class", $"e-toast-container e-toast-{_y.ToLowerInvariant()}-{_x.ToLowerInvariant()}");
        foreach (var toast in _toasts)
        {
            b.OpenElement(12, "div");
            b.SetKey(toast);
            b.AddAttribute(13, "class", Sf.Css("e-toast", toast.CssClass));
            b.AddAttribute(14, "role", "alert");
            b.AddAttribute(15, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Click(toast)));
            if (!string.IsNullOrEmpty(toast.Icon))
            {
                b.OpenElement(16, "div");
                b.AddAttribute(17, "class", Sf.Css("e-toast-icon", toast.Icon));
                b.CloseElement();
            }
            b.OpenElement(18, "div");
            b.AddAttribute(19, "class", "e-toast-message");
            if (!string.IsNullOrEmpty(toast.Title))
            {
                b.OpenElement(20, "div");
                b.AddAttribute(21, "class", "e-toast-title");
                b.AddContent(22, toast.Title);
                b.CloseElement();
            }
            b.OpenElement(23, "div");
            b.AddAttribute(24, "class", "e-toast-content");
            b.AddContent(25, toast.Content);
            b.CloseElement();
            b.CloseElement();
            if (ShowCloseButton)
            {
                b.OpenElement(26, "button");
                b.AddAttribute(27, "type", "button");
                b.AddAttribute(28, "class", "e-toast-close-icon e-icons e-close");
                b.AddAttribute(29, "title", "Fechar");
                b.AddAttribute(30, "aria-label", "Fechar");
                b.AddAttribute(31, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Hide(toast)));
                b.AddEventStopPropagationAttribute(32, "onclick", true);
                b.CloseElement();
            }
            b.CloseElement();
        }
        b.CloseElement();
    }

    public void Dispose() => _disposed.Cancel();
}

public class ToastPosition : ComponentBase
{
    [Parameter] public string X { get; set; }
    [Parameter] public string Y { get; set; }
    [CascadingParameter] internal SfToast Toast { get; set; }

    protected override void OnParametersSet() => Toast?.SetPosition(X, Y);
}

public class ToastEvents : ComponentBase
{
    [Parameter] public EventCallback<ToastClickEventArgs> OnClick { get; set; }
    [CascadingParameter] internal SfToast Toast { get; set; }

    protected override void OnParametersSet()
    {
        if (Toast is not null) Toast.Events = this;
    }
}
