/*
 * Renders the marketing section as a nested tab strip with a Promoções tab and a Cupons tab, each
 * hosting its own component, and passes Section to the strip as its starting tab.
 */
namespace RalriVan.Components.Pages.MenuPanel;

using RalriVan.Components.Shared;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

public class MenuPanelMarketing : ComponentBase
{
    /// <summary>
    /// MenuPanel sets this from the secao query value. When it is null, PageTabs gets a null
    /// starting tab.
    /// </summary>
    [Parameter]
    public string? Section { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageTabs>(0);
        builder.AddComponentParameter(1, "Initial", Section);
        builder.AddAttribute(2, "ChildContent", (RenderFragment)(tabs =>
        {
            tabs.OpenComponent<PageTab>(0);
            tabs.AddComponentParameter(1, "Title", "Promoções");
            tabs.AddAttribute(2, "ChildContent", (RenderFragment)(content =>
            {
                content.OpenComponent<MenuPanelPromotions>(0);
                content.CloseComponent();
            }));
            tabs.CloseComponent();

            // Sequence numbers continue from 3 so the two tab frames in this fragment stay
            // distinct.
            tabs.OpenComponent<PageTab>(3);
            tabs.AddComponentParameter(4, "Title", "Cupons");
            tabs.AddAttribute(5, "ChildContent", (RenderFragment)(content =>
            {
                content.OpenComponent<MenuPanelCoupons>(0);
                content.CloseComponent();
            }));
            tabs.CloseComponent();
        }));
        builder.CloseComponent();
    }
}
