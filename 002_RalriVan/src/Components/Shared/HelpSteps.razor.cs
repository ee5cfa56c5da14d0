/*
 * Renders a help topic's steps as an ordered list. Each item shows its one-based number, a bold
 * title and a paragraph of text.
 */
using RalriVan.Utilities;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace RalriVan.Components.Shared;

/// <summary>
/// Renderiza os passos de um tópico da ajuda como uma lista numerada.
/// </summary>
public class HelpSteps : ComponentBase
{
    /// <summary>
    /// Set as a valueless attribute on every element so the component's isolated CSS applies.
    /// </summary>
    private const string ScopeId = "b-kwevhh6op1";

    /// <summary>Tópico cujos passos serão renderizados.</summary>
    [Parameter, EditorRequired] public HelpTopic Topic { get; set; } = null!;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "ol");
        builder.AddAttribute(1, "class", "hp-steps");
        builder.AddAttribute(2, ScopeId);

        // Each pass reuses sequence numbers 3–20, so Blazor matches list items by position. An
        // empty Steps list renders an empty ol.
        for (var index = 0; index < Topic.Steps.Count; index++)
        {
            var step = Topic.Steps[index];

            builder.OpenElement(3, "li");
            builder.AddAttribute(4, "class", "hp-step");
            builder.AddAttribute(5, ScopeId);

            builder.OpenElement(6, "span");
            builder.AddAttribute(7, "class", "hp-number");
            builder.AddAttribute(8, ScopeId);
            // The badge shows index + 1, so the first step reads 1 and the third reads 3.
            builder.AddContent(9, index + 1);
            builder.CloseElement();
            builder.AddMarkupContent(10, "\n");

            builder.OpenElement(11, "div");
            builder.AddAttribute(12, "class", "hp-body");
            builder.AddAttribute(13, ScopeId);

            builder.OpenElement(14, "strong");
            builder.AddAttribute(15, ScopeId);
            builder.AddContent(16, step.Title);
            builder.CloseElement();
            builder.AddMarkupContent(17, "\n");

            builder.OpenElement(18, "p");
            builder.AddAttribute(19, ScopeId);
            builder.AddContent(20, step.Text);
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();
        }

        builder.CloseElement();
    }
}
