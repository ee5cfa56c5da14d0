namespace RalriVan.Components.Pages.MenuPanel;

using System.Collections.Generic;
using System.Linq;

using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

using Syncfusion.Blazor.Inputs;

/// <summary>
/// Campo da margem de contribuição com preview ao vivo do derivado. Usado no
/// dialog de margem (<see cref="AppMarginDialog"/>); sobe o valor bindado via
/// <see cref="MarginChanged"/>.
/// </summary>
public class AppMarginFields : ComponentBase
{
    /// <summary>Margem editada, em percentual.</summary>
    [Parameter] public decimal Margin { get; set; }

    /// <summary>Callback do binding da margem.</summary>
    [Parameter] public EventCallback<decimal> MarginChanged { get; set; }

    /// <summary>Preview do valor derivado da margem.</summary>
    [Parameter] public string? Preview { get; set; }

    /// <summary>Observações sob o campo; as vazias não são exibidas.</summary>
    [Parameter] public IReadOnlyList<string> Notes { get; set; } = [];

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "am");

        builder.OpenElement(3, "div");
        builder.AddAttribute(4, "class", "cg-field");
        builder.AddMarkupContent(6, "<label>Margem</label>");

        builder.OpenElement(7, "div");
        builder.AddAttribute(8, "class", "am-pct");
        builder.OpenComponent<SfNumericTextBox<decimal>>(10);
        builder.AddComponentParameter(11, "Value", Margin);
        // Passes the parent's callback along, so the typed value goes straight up with no local
        // copy; Margin only changes when the parent re-renders.
        builder.AddComponentParameter(12, "ValueChanged", EventCallback.Factory.Create<decimal>(this, MarginChanged));
        // Limits the margin to 0–200%; the box keeps typed values inside this range.
        builder.AddComponentParameter(13, "Min", 0m);
        builder.AddComponentParameter(14, "Max", RalriVan.Shared.Rules.MarketplacePriceRules.MaxMarginPercent);
        // Up to two decimal places, with no trailing zeros: 12.5 shows as "12.5", and 12 shows as
        // "12".
        builder.AddComponentParameter(15, "Format", "0.##");
        builder.AddComponentParameter(16, "ShowSpinButton", false);
        builder.CloseComponent();
        builder.AddMarkupContent(18, "<span>%</span>");
        builder.CloseElement();

        builder.CloseElement();

        // A blank preview leaves no empty paragraph behind.
        if (!string.IsNullOrWhiteSpace(Preview))
        {
            builder.OpenElement(19, "p");
            builder.AddAttribute(20, "class", "am-preview");
            builder.AddContent(22, Preview);
            builder.CloseElement();
        }

        // Every note uses sequence 23, so there is no key and the diff goes by position; blank
        // notes are skipped.
        foreach (var note in Notes.Where(n => !string.IsNullOrWhiteSpace(n)))
        {
            builder.OpenElement(23, "p");
            builder.AddAttribute(24, "class", "am-note");
            builder.AddContent(26, note);
            builder.CloseElement();
        }

        builder.CloseElement();
    }
}
