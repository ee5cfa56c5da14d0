/*
 * Modal dialog that lets the user pick one reason from a list and, for some reasons, type a
 * free-text description; the caller awaits the choice as a task. `ChooseAsync` resets the state,
 * shows the dialog and hands back the task of a fresh TaskCompletionSource. The footer buttons and
 * the dialog's Closed event complete that task: with the chosen option, or with null when the user
 * backs out.
 */
using RalriVan.Models;
using Microsoft.AspNetCore.Components;
using System.Collections.Generic;

namespace RalriVan.Components.Shared;

public class ReasonDialog : ComponentBase
{
    string header = "";
    string confirmText = "";
    IReadOnlyList<ReasonOption> reasons = [];
    bool visible;
    ReasonOption selected;
    string detail;
    /// <summary>
    /// Optional predicate deciding which options need a typed description; when it is null, no
    /// option does.
    /// </summary>
    System.Func<ReasonOption, bool> requiresDetail;
    /// <summary>
    /// Pending result of the current `ChooseAsync` call. It is completed only through TrySetResult,
    /// so only its first completion counts.
    /// </summary>
    TaskCompletionSource<ReasonOption> choice;
    /// <summary>
    /// Static and shared by every instance; the browser limits the description box to 300
    /// characters.
    /// </summary>
    static readonly Dictionary<string, object> DetailAttributes = new() { ["maxlength"] = "300" };

    /// <summary>
    /// `?.Invoke` yields null when no predicate was given, and `== true` turns that into false.
    /// </summary>
    bool NeedsDetail => selected is not null && requiresDetail?.Invoke(selected) == true;

    /// <summary>
    /// Confirm stays disabled until an option is picked and, if that option needs a description,
    /// until the text holds more than whitespace. This is also what keeps `detail.Trim()` in
    /// Confirm from running on null.
    /// </summary>
    bool CanConfirm => selected is not null && (!NeedsDetail || !string.IsNullOrWhiteSpace(detail));

    public Task<ReasonOption> ChooseAsync(IReadOnlyList<ReasonOption> options, string title, string confirm, System.Func<ReasonOption, bool> withDetail = null)
    {
        // A caller still awaiting an earlier call gets null, so a reopened dialog never leaves an
        // old task hanging.
        choice?.TrySetResult(null);
        reasons = options;
        selected = null;
        detail = null;
        requiresDetail = withDetail;
        header = title;
        confirmText = confirm;
        choice = new TaskCompletionSource<ReasonOption>();
        visible = true;
        StateHasChanged();
        return choice.Task;
    }

    /// <summary>
    /// When a description is required, the caller receives a `with` copy of the option whose
    /// Description is the trimmed typed text. Otherwise it receives the option as listed.
    /// </summary>
    void Confirm() => Finish(NeedsDetail ? selected with { Description = detail.Trim() } : selected);

    /// <summary>
    /// Shared by Confirm, Voltar and Closed. After Confirm hides the dialog, a later Closed event
    /// calls Finish(null), but TrySetResult ignores it because the task already holds the chosen
    /// reason.
    /// </summary>
    void Finish(ReasonOption reason)
    {
        visible = false;
        choice?.TrySetResult(reason);
    }

    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
    {
        #pragma warning disable 1998
        __builder.OpenComponent<Syncfusion.Blazor.Popups.SfDialog>(0);
        __builder.AddComponentParameter(1, "Header", header);
        __builder.AddComponentParameter(2, "IsModal", true);
        __builder.AddComponentParameter(3, "ShowCloseIcon", true);
        __builder.AddComponentParameter(4, "Width", "380px");
        __builder.AddComponentParameter(5, "Visible", visible);
        // Two-way binding keeps `visible` in step when the dialog closes itself, for example
        // through its close icon.
        __builder.AddComponentParameter(6, "VisibleChanged", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<global::System.Boolean>(this, global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredEventCallback(this, __value => visible = __value, visible)));
        __builder.AddAttribute(7, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder2) => {
            __builder2.OpenComponent<Syncfusion.Blazor.Popups.DialogAnimationSettings>(8);
            __builder2.AddComponentParameter(9, "Effect", Syncfusion.Blazor.Popups.DialogEffect.None);
            __builder2.CloseComponent();
            __builder2.AddMarkupContent(10, "\n    ");
            __builder2.OpenComponent<Syncfusion.Blazor.Popups.DialogTemplates>(11);
            __builder2.AddAttribute(12, "Content", (Microsoft.AspNetCore.Components.RenderFragment)((__builder3) => {
                __builder3.OpenElement(13, "div");
                __builder3.AddAttribute(14, "class", "cg-option-list");
                foreach (var reason in reasons)
                {
                    __builder3.OpenElement(15, "button");
                    __builder3.AddAttribute(16, "type", "button");
                    // The option equal to `selected` gets the extra "selected" class. Clicking a
                    // button re-renders the list, so the highlight moves.
                    __builder3.AddAttribute(17, "class", "cg-option " + (selected == reason ? "selected" : ""));
                    __builder3.AddAttribute(18, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, () => selected = reason));
                    __builder3.AddContent(19, reason.Description);
                    __builder3.CloseElement();
                }
                __builder3.CloseElement();
                // The text box only appears while the selected option needs a description.
                // Switching to another option hides it, but whatever was typed stays in `detail`.
                if (NeedsDetail)
                {
                    __builder3.OpenElement(20, "div");
                    __builder3.AddAttribute(21, "class", "cg-field");
                    __builder3.AddMarkupContent(22, "<label>Descrição</label>\n                    ");
                    __builder3.OpenComponent<Syncfusion.Blazor.Inputs.SfTextBox>(23);
                    __builder3.AddComponentParameter(24, "Multiline", true);
                    __builder3.AddComponentParameter(25, "Value", detail);
                    // Input fires on each keystroke, so `detail` and the Confirm button's Disabled
                    // state track the text as it is typed.
                    __builder3.AddComponentParameter(26, "Input", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Syncfusion.Blazor.Inputs.InputEventArgs>(this, e => detail = e.Value));
                    __builder3.AddComponentParameter(27, "HtmlAttributes", DetailAttributes);
                    __builder3.CloseComponent();
                    __builder3.CloseElement();
                }
            }));
            __builder2.AddAttribute(28, "FooterTemplate", (Microsoft.AspNetCore.Components.RenderFragment)((__builder3) => {
                __builder3.OpenComponent<Syncfusion.Blazor.Buttons.SfButton>(29);
                __builder3.AddComponentParameter(30, "CssClass", "e-flat");
                // Voltar resolves the pending task with null but does not clear the selection.
                __builder3.AddComponentParameter(31, "OnClick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, () => Finish(null)));
                __builder3.AddAttribute(32, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder4) => {
                    __builder4.AddContent(33, "Voltar");
                }));
                __builder3.CloseComponent();
                __builder3.AddMarkupContent(34, "\n            ");
                __builder3.OpenComponent<Syncfusion.Blazor.Buttons.SfButton>(35);
                __builder3.AddComponentParameter(36, "CssClass", "e-danger");
                __builder3.AddComponentParameter(37, "Disabled", !CanConfirm);
                __builder3.AddComponentParameter(38, "OnClick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, Confirm));
                __builder3.AddAttribute(39, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder4) => {
                    __builder4.AddContent(40, confirmText);
                }));
                __builder3.CloseComponent();
            }));
            __builder2.CloseComponent();
            __builder2.AddMarkupContent(41, "\n    ");
            __builder2.OpenComponent<Syncfusion.Blazor.Popups.DialogEvents>(42);
            // Closing by any other route, such as the close icon, also resolves the task with
            // null.
            __builder2.AddComponentParameter(43, "Closed", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Syncfusion.Blazor.Popups.CloseEventArgs>(this, () => Finish(null)));
            __builder2.CloseComponent();
        }));
        __builder.CloseComponent();
        #pragma warning restore 1998
    }
    #nullable enable
}
