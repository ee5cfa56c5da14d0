/*
 * Renders the names of the channels that Value sells, in the order of Channels, with a "/"
 * separator span between neighbouring names. When none are sold, only the empty wrapper div is
 * output.
 */
using System.Linq;
using RalriVan.Shared.Enums;
using RalriVan.Shared.Rules;
using RalriVan.Utilities;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace RalriVan.Components.Shared;

public class ChannelTags : ComponentBase
{
    [Parameter] public SaleChannel Value { get; set; }
    [Parameter] public IReadOnlyList<SaleChannel> Channels { get; set; } = SaleChannelRules.Channels;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "ct");
        builder.AddAttribute(2, "b-5gn8vrsyo2");

        // The index is numbered after filtering, so it counts only sold channels. For example, if
        // the first and third of three channels are sold, they get indices 0 and 1, and exactly
        // one separator is written, before the second name.
        var sold = Channels
            .Where(channel => SaleChannelRules.Sells(Value, channel))
            .Select((channel, index) => (channel, index));

        foreach (var (c, index) in sold)
        {
            if (index > 0)
                builder.AddMarkupContent(3, "<span class=\"ct-sep\" b-5gn8vrsyo2>/</span>");

            builder.OpenElement(4, "span");
            builder.AddAttribute(5, "class", "ct-name " + SaleChannelDisplay.Css(c));
            builder.AddAttribute(6, "b-5gn8vrsyo2");
            builder.AddContent(7, SaleChannelRules.Name(c));
            builder.CloseElement();
        }

        builder.CloseElement();
    }
}
