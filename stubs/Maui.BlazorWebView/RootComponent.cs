// Stand-in for Microsoft.AspNetCore.Components.WebView.Maui.RootComponent (package not served
// here), written from its caller MainPage.xaml: a component type and the CSS selector of the
// element of the host page it renders into.
namespace Microsoft.AspNetCore.Components.WebView.Maui;

public class RootComponent
{
    /// <summary>CSS selector of the element the component is rendered into, e.g. "#app".</summary>
    public string? Selector { get; set; }

    /// <summary>Type of the component; must implement <see cref="IComponent"/>.</summary>
    public Type? ComponentType { get; set; }
}
