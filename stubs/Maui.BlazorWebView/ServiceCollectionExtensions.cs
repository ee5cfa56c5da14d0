// Stand-in for the AddMauiBlazorWebView extension of Microsoft.AspNetCore.Components.WebView.Maui
// (package not served here), written from its caller Extensions/HostingExtensions.cs.

namespace Microsoft.Extensions.DependencyInjection;

public static class BlazorWebViewServiceCollectionExtensions
{
    /// <summary>
    /// Registers the services Razor components need inside a web view (NavigationManager,
    /// IJSRuntime, ...), through AddBlazorWebView of the served package
    /// Microsoft.AspNetCore.Components.WebView.
    /// </summary>
    public static IServiceCollection AddMauiBlazorWebView(this IServiceCollection services)
    {
        ArgumentNullException.ThrowIfNull(services);
        services.AddBlazorWebView();
        return services;
    }
}
