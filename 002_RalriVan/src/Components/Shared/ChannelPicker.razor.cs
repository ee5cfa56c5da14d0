/*
 * Renders a row of toggle buttons, one per entry in Channels, each shown pressed when
 * SaleChannelRules.Sells reports that Value includes that channel. A click does not change Value
 * here; it raises OnToggle with the channel and its requested new state, so the parent must update
 * Value for the button to flip.
 */
using RalriVan.Shared.Enums;
using RalriVan.Shared.Rules;
using RalriVan.Utilities;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace RalriVan.Components.Shared;

public class ChannelPicker : ComponentBase
{
    [Parameter] public SaleChannel Value { get; set; }
    [Parameter] public bool Disabled { get; set; }
    [Parameter] public EventCallback<(SaleChannel Channel, bool Sells)> OnToggle { get; set; }
    [Parameter] public IReadOnlyList<SaleChannel> Channels { get; set; } = SaleChannelRules.Channels;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "cp");
        builder.AddAttribute(2, "b-dqtr8uhz5f");

        foreach (var channel in Channels)
        {
            var sells = SaleChannelRules.Sells(Value, channel);
            var css = sells ? "on " + SaleChannelDisplay.Css(channel) : null;

            builder.OpenElement(3, "button");
            builder.AddAttribute(4, "type", "button");
            builder.AddAttribute(5, "class", "cp-channel " + css);
            builder.AddAttribute(6, "aria-pressed", sells ? "true" : "false");
            // A false Disabled leaves the attribute out of the markup entirely.
            builder.AddAttribute(7, "disabled", Disabled);
            builder.AddAttribute(8, "onclick",
                EventCallback.Factory.Create<MouseEventArgs>(this, () => OnToggle.InvokeAsync((channel, !sells))));
            builder.AddAttribute(9, "b-dqtr8uhz5f");
            builder.AddContent(10, SaleChannelRules.Name(channel));
            builder.CloseElement();
        }

        builder.CloseElement();
    }
}
