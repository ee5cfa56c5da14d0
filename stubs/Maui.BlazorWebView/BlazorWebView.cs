// Stand-in for Microsoft.AspNetCore.Components.WebView.Maui.BlazorWebView (package not served
// here), written from its callers MainPage.xaml/.cs: a MAUI View with HostPage and RootComponents.
// Where MAUI would put a WebView2 into the window, the platform head calls StartAsync/RunAsync and
// the page is served on 127.0.0.1 to a browser (see BlazorWebViewServer).
using System.Collections.ObjectModel;
using Microsoft.Maui.Controls;

namespace Microsoft.AspNetCore.Components.WebView.Maui;

public class BlazorWebView : View
{
    /// <summary>
    /// Path of the host page relative to the app's content root, e.g. "wwwroot/index.html".
    /// Its folder is the root the page's files are served from.
    /// </summary>
    public string? HostPage { get; set; }

    /// <summary>Components rendered into the host page, each at its selector.</summary>
    public ObservableCollection<RootComponent> RootComponents { get; } = new();

    /// <summary>
    /// Starts serving this view's page at <paramref name="url"/> (an http://127.0.0.1:port/ address;
    /// port 0 picks a free one) and returns once the server listens. Each browser connection gets
    /// its own WebViewManager built on <paramref name="services"/>, the app's own service provider.
    /// </summary>
    /// <param name="services">The provider MauiApp built (MauiApp.Services).</param>
    /// <param name="url">Address to listen on, e.g. "http://127.0.0.1:5080".</param>
    /// <param name="contentRoot">
    /// Folder that holds the host page's folder (for HostPage "wwwroot/index.html": the folder that
    /// holds wwwroot). Default: the program's base directory. When that folder has no such
    /// subfolder, the files come from the static web assets of the root components' assembly.
    /// </param>
    public Task<BlazorWebViewServer> StartAsync(IServiceProvider services, string url, string? contentRoot = null, CancellationToken cancellationToken = default)
        => BlazorWebViewServer.StartAsync(this, services, url, contentRoot, cancellationToken);

    /// <summary>Serves the page as <see cref="StartAsync"/> does until <paramref name="cancellationToken"/> is cancelled.</summary>
    public async Task RunAsync(IServiceProvider services, string url, string? contentRoot = null, CancellationToken cancellationToken = default)
    {
        await using var server = await StartAsync(services, url, contentRoot, cancellationToken);
        try
        {
            await Task.Delay(Timeout.Infinite, cancellationToken);
        }
        catch (OperationCanceledException) when (cancellationToken.IsCancellationRequested)
        {
        }
    }
}
