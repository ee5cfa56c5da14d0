/*
 * Declares one action for the enclosing FabMenu, registering itself on initialization and
 * unregistering on disposal; it relies on being placed inside a FabMenu that cascades itself.
 */
using Microsoft.AspNetCore.Components;

namespace RalriVan.Components.Shared;

public class FabMenuItem : ComponentBase, IDisposable
{
    [Parameter, EditorRequired]
    public string Label { get; set; } = string.Empty;

    [Parameter]
    public string Icon { get; set; } = "e-plus";

    [Parameter, EditorRequired]
    public EventCallback OnClick { get; set; }

    [Parameter]
    public bool Secondary { get; set; }

    [CascadingParameter]
    public FabMenu? Menu { get; set; }

    protected override void OnInitialized()
    {
        Menu!.Register(this);
    }

    public void Dispose()
    {
        Menu!.Unregister(this);
    }
}
