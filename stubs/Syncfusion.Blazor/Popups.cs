// Stand-in for Syncfusion Blazor, written for RalriVan (not the vendor's code): SfDialog as a
// modal div over an overlay, rendered only while Visible. The close icon, Escape and a click on
// the overlay ask the parent to hide it through VisibleChanged(false); Opened and Closed fire
// after the dialog has appeared or gone, whatever caused it.
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

#nullable disable
namespace Syncfusion.Blazor.Popups;

public enum DialogEffect { None }

public class CloseEventArgs { }

public class OpenEventArgs { }

public class SfDialog : ComponentBase
{
    [Parameter] public string Width { get; set; }
    [Parameter] public bool IsModal { get; set; }
    [Parameter] public bool ShowCloseIcon { get; set; }
    [Parameter] public string Header { get; set; }
    [Parameter] public bool Visible { get; set; } = true;
    [Parameter] public EventCallback<bool> VisibleChanged { get; set; }
    [Parameter] public RenderFragment ChildContent { get; set; }
    [Parameter] public string CssClass { get; set; }

    internal DialogEvents Events { get; set; }
    private ElementReference _box;
    private bool _shown;
    // Like Syncfusion's, a dialog opened later stacks above the ones already open (a confirmation
    // asked from inside a dialog shows on top of it), whatever their order in the page.
    private static int _openCount;
    private int _layer;

    protected override void OnParametersSet() =>
        _layer = !Visible ? 0 : _layer == 0 ? Interlocked.Increment(ref _openCount) : _layer;

    private Task Hide() => VisibleChanged.InvokeAsync(false);

    protected override void BuildRenderTree(RenderTreeBuilder b)
    {
        if (!Visible) return;
        b.OpenElement(0, "div");
        b.AddAttribute(1, "class", "e-dlg-container");
        b.AddAttribute(1, "style", $"z-index:{1000 + _layer}");
        if (IsModal)
        {
            b.OpenElement(2, "div");
            b.AddAttribute(3, "class", "e-dlg-overlay");
            b.AddAttribute(4, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Hide));
            b.CloseElement();
        }
        b.OpenElement(5, "div");
        b.AddAttribute(6, "class", Sf.Css("e-control e-dialog e-popup", CssClass));
        b.AddAttribute(7, "role", "dialog");
        b.AddAttribute(8, "aria-modal", IsModal ? "true" : null);
        b.AddAttribute(9, "tabindex", "-1");
        b.AddAttribute(10, "style", Width is null ? null : $"width:{Sf.Size(Width)}");
        b.AddAttribute(11, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, e => e.Key == "Escape" ? Hide() : Task.CompletedTask));
        b.AddElementReferenceCapture(12, r => _box = r);

        b.OpenElement(13, "div");
        b.AddAttribute(14, "class", "e-dlg-header-content");
        b.OpenElement(15, "div");
        b.AddAttribute(16, "class", "e-dlg-header");
        b.AddContent(17, Header);
        b.CloseElement();
        if (ShowCloseIcon)
        {
            b.OpenElement(18, "button");
            b.AddAttribute(19, "type", "button");
            b.AddAttribute(20, "class", "e-dlg-closeicon-btn e-btn e-flat e-icon-btn");
            b.AddAttribute(21, "title", "Fechar");
            b.AddAttribute(22, "aria-label", "Fechar");
            b.AddAttribute(23, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Hide));
            b.AddMarkupContent(24, "<span class=\"e-btn-icon e-icons e-close\"></span>");
            b.CloseElement();
        }
        b.CloseElement();

        // DialogTemplates renders the content and footer here; DialogEvents registers itself.
        Sf.Cascade(b, 30, this, ChildContent);
        b.CloseElement();
        b.CloseElement();
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (_shown == Visible) return;
        _shown = Visible;
        if (Visible)
        {
            try { await _box.FocusAsync(true); } // so that Escape reaches the dialog
            catch (Exception) { /* no JS runtime (prerender or test renderer) */ }
            if (Events is not null) await Events.Opened.InvokeAsync(new OpenEventArgs());
        }
        else if (Events is not null)
        {
            await Events.Closed.InvokeAsync(new CloseEventArgs());
        }
    }
}

/// <summary>Renders the dialog's body and footer in place (it is only rendered while the dialog is shown).</summary>
public class DialogTemplates : ComponentBase
{
    [Parameter] public RenderFragment Content { get; set; }
    [Parameter] public RenderFragment FooterTemplate { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder b)
    {
        if (Content is not null)
        {
            b.OpenElement(0, "div");
            b.AddAttribute(1, "class", "e-dlg-content");
            b.AddContent(2, Content);
            b.CloseElement();
        }
        if (FooterTemplate is not null)
        {
            b.OpenElement(3, "div");
            b.AddAttribute(4, "class", "e-footer-content");
            b.AddContent(5, FooterTemplate);
            b.CloseElement();
        }
    }
}

/// <summary>The stand-in has no animation; the setting is accepted and ignored.</summary>
public class DialogAnimationSettings : ComponentBase
{
    [Parameter] public DialogEffect Effect { get; set; }
}

public class DialogEvents : ComponentBase
{
    [Parameter] public EventCallback<CloseEventArgs> Closed { get; set; }
    [Parameter] public EventCallback<OpenEventArgs> Opened { get; set; }
    [CascadingParameter] internal SfDialog Dialog { get; set; }

    protected override void OnParametersSet()
    {
        if (Dialog is not null) Dialog.Events = this;
    }
}
