/*
 * Shows the message stored under the For key of an Errors dictionary as a span, and draws nothing
 * when the dictionary is null, lacks the key or holds a blank value.
 */
using Microsoft.AspNetCore.Components;

namespace RalriVan.Components.Shared;

public class FieldError : ComponentBase
{
    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
    {
        // Renders nothing when the operation has no error for this field
        // (or when there is no operation at all).
        if (Errors is not null && TryGet(out var message))
        {
            __builder.OpenElement(0, "span");
            __builder.AddAttribute(1, "class", "field-error-msg");
            __builder.AddContent(2, message);
            __builder.CloseElement();
        }
    }

    [Parameter] public Dictionary<string, string>? Errors { get; set; }

    [Parameter, EditorRequired] public string For { get; set; } = string.Empty;

    private bool TryGet(out string message)
    {
        message = string.Empty;
        if (Errors is null) return false;
        // The lookup uses the dictionary's own key comparer; a message of only spaces counts as no
        // error.
        if (Errors.TryGetValue(For, out var value) && !string.IsNullOrWhiteSpace(value))
        {
            message = value!;
            return true;
        }
        return false;
    }
}
