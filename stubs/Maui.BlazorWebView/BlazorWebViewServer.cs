// Stand-in for the WebView2 hosting of Microsoft.AspNetCore.Components.WebView.Maui (package not
// served here): where MAUI would put a WebView2 with the BlazorWebView's page into the window, this
// serves the page on a loopback address to a browser. An ASP.NET Core (Kestrel) server answers GET
// requests through WebViewManager.TryGetResponseContent and gives every page that connects its own
// WebViewManager, built on the app's own IServiceProvider, over a WebSocket.
using System.Collections.Concurrent;
using System.Net;
using System.Text;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;
using Microsoft.AspNetCore.Hosting.StaticWebAssets;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.FileProviders;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;

namespace Microsoft.AspNetCore.Components.WebView.Maui;

public sealed class BlazorWebViewServer : IAsyncDisposable
{
    private readonly WebApplication _web;
    private readonly IServiceProvider _services;
    private readonly IFileProvider _files;
    private readonly string _hostPageRelativePath;
    private readonly IReadOnlyList<RootComponent> _rootComponents;
    private readonly ILogger _logger;
    private readonly CancellationTokenSource _stopping = new();
    private readonly ConcurrentDictionary<string, Lazy<BrowserWebViewManager>> _contentManagers = new();
    private readonly ConcurrentDictionary<BrowserWebViewManager, Task> _pages = new();

    private BlazorWebViewServer(WebApplication web, IServiceProvider services, IFileProvider files, string hostPageRelativePath, IReadOnlyList<RootComponent> rootComponents, ILogger logger)
    {
        _web = web;
        _services = services;
        _files = files;
        _hostPageRelativePath = hostPageRelativePath;
        _rootComponents = rootComponents;
        _logger = logger;
    }

    /// <summary>The address the server listens on (with the real port when 0 was asked for).</summary>
    public Uri Address { get; private set; } = null!;

    internal static async Task<BlazorWebViewServer> StartAsync(BlazorWebView view, IServiceProvider services, string url, string? contentRoot, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(view);
        ArgumentNullException.ThrowIfNull(services);
        ArgumentException.ThrowIfNullOrEmpty(url);
        if (string.IsNullOrEmpty(view.HostPage))
            throw new InvalidOperationException("BlazorWebView.HostPage is not set.");
        if (!Uri.TryCreate(url, UriKind.Absolute, out var listen) || listen.Scheme != Uri.UriSchemeHttp || !IsLoopback(listen.Host))
            throw new ArgumentException($"'{url}' is not an http:// address on the loopback interface (127.0.0.1, localhost).", nameof(url));

        var rootComponents = view.RootComponents.ToList();
        foreach (var component in rootComponents)
        {
            if (component.ComponentType is null || string.IsNullOrEmpty(component.Selector))
                throw new InvalidOperationException("Every RootComponent of the BlazorWebView needs a Selector and a ComponentType.");
        }

        // As MAUI does: the host page's folder is the root the page's files are served from.
        var hostPage = view.HostPage.Replace('\\', '/');
        var contentRootRelative = Path.GetDirectoryName(hostPage) ?? string.Empty;
        var hostPageRelativePath = Path.GetRelativePath(contentRootRelative.Length == 0 ? "." : contentRootRelative, hostPage).Replace('\\', '/');
        var root = Path.GetFullPath(Path.Combine(contentRoot ?? AppContext.BaseDirectory, contentRootRelative));
        var appAssemblies = rootComponents.Select(r => r.ComponentType!.Assembly.GetName().Name!).Distinct().ToList();
        var files = CreateFileProvider(root, appAssemblies);

        var logger = (ILogger?)services.GetService<ILoggerFactory>()?.CreateLogger<BlazorWebView>() ?? NullLogger.Instance;

        var builder = WebApplication.CreateEmptyBuilder(new WebApplicationOptions { ContentRootPath = Directory.Exists(root) ? root : AppContext.BaseDirectory });
        builder.WebHost.UseKestrelCore();
        builder.WebHost.UseUrls(url);
        // The platform head owns the process: Ctrl+C and SIGTERM are its to handle, not this server's.
        builder.Services.AddSingleton<IHostLifetime, HeadOwnedLifetime>();
        var web = builder.Build();

        var server = new BlazorWebViewServer(web, services, files, hostPageRelativePath, rootComponents, logger);
        web.UseWebSockets();
        web.Run(server.HandleAsync);

        await web.StartAsync(cancellationToken);
        var address = web.Services.GetRequiredService<IServer>().Features.Get<IServerAddressesFeature>()?.Addresses.FirstOrDefault() ?? url;
        server.Address = new Uri(address.EndsWith('/') ? address : address + "/");
        logger.LogInformation("BlazorWebView page served at {Address}", server.Address);
        return server;
    }

    private static bool IsLoopback(string host)
        => string.Equals(host, "localhost", StringComparison.OrdinalIgnoreCase)
           || (IPAddress.TryParse(host.Trim('[', ']'), out var ip) && IPAddress.IsLoopback(ip));

    /// <summary>
    /// The page's files: the host page's folder on disk, then the static web assets listed in the
    /// runtime manifests the build put beside the program for the entry assembly and for the root
    /// components' assembly (the app's own wwwroot when it is there, blazor.webview.js under
    /// _framework/, Razor class libraries under _content/&lt;library&gt;/).
    /// </summary>
    private static IFileProvider CreateFileProvider(string root, IEnumerable<string> appAssemblies)
    {
        var providers = new List<IFileProvider>();
        if (Directory.Exists(root))
            providers.Add(new PhysicalFileProvider(root));

        var names = new[] { System.Reflection.Assembly.GetEntryAssembly()?.GetName().Name }.Concat(appAssemblies).OfType<string>().Distinct();
        foreach (var name in names)
        {
            var manifest = Path.Combine(AppContext.BaseDirectory, name + ".staticwebassets.runtime.json");
            if (!File.Exists(manifest))
                continue;
            var environment = new ManifestEnvironment(name);
            var settings = new ConfigurationBuilder().AddInMemoryCollection([new(WebHostDefaults.StaticWebAssetsKey, manifest)]).Build();
            StaticWebAssetsLoader.UseStaticWebAssets(environment, settings);
            providers.Add(environment.WebRootFileProvider);
        }

        return new CompositeFileProvider(providers);
    }

    private async Task HandleAsync(HttpContext context)
    {
        var request = context.Request;
        // Like a WebView2, the page is only the app's own: asked for by a loopback name (no other
        // host name pointed at 127.0.0.1), and its socket opened only by a page of the same origin.
        if (!IsLoopback(request.Host.Host))
        {
            context.Response.StatusCode = StatusCodes.Status403Forbidden;
            return;
        }

        // The page's base URI is the origin the browser used (127.0.0.1:port or localhost:port).
        var appBaseUri = new Uri($"{request.Scheme}://{request.Host}/");

        if (request.Path == BridgeScript.SocketPath)
        {
            if (!context.WebSockets.IsWebSocketRequest)
            {
                context.Response.StatusCode = StatusCodes.Status400BadRequest;
                return;
            }
            if (!Uri.TryCreate(request.Headers.Origin, UriKind.Absolute, out var origin) || !Uri.Equals(new Uri(origin.GetLeftPart(UriPartial.Authority) + "/"), appBaseUri))
            {
                context.Response.StatusCode = StatusCodes.Status403Forbidden;
                return;
            }
            await ServePageAsync(context, appBaseUri);
            return;
        }

        if (!HttpMethods.IsGet(request.Method) && !HttpMethods.IsHead(request.Method))
        {
            context.Response.StatusCode = StatusCodes.Status405MethodNotAllowed;
            return;
        }

        var manager = _contentManagers.GetOrAdd(appBaseUri.AbsoluteUri, _ => new(() => CreateManager(appBaseUri))).Value;
        // As a web view does: the query string is not part of the file asked for, and a path with no
        // file extension is a page of the app (a client-side route), answered with the host page.
        var uri = new Uri(appBaseUri, request.Path.ToUriComponent()).AbsoluteUri;
        var allowFallbackOnHostPage = !Path.HasExtension(request.Path.Value);
        if (!manager.TryGetContent(uri, allowFallbackOnHostPage, out var statusCode, out _, out var content, out var headers))
        {
            context.Response.StatusCode = StatusCodes.Status404NotFound;
            return;
        }

        await using (content)
        {
            context.Response.StatusCode = statusCode;
            foreach (var (name, value) in headers)
                context.Response.Headers[name] = value;

            var isHtml = headers.TryGetValue("Content-Type", out var type) && type.StartsWith("text/html", StringComparison.OrdinalIgnoreCase);
            if (!isHtml)
            {
                if (!HttpMethods.IsHead(request.Method))
                    await content.CopyToAsync(context.Response.Body, context.RequestAborted);
                return;
            }

            using var reader = new StreamReader(content, Encoding.UTF8);
            var html = InjectBridge(await reader.ReadToEndAsync(context.RequestAborted));
            var bytes = Encoding.UTF8.GetBytes(html);
            context.Response.ContentLength = bytes.Length;
            if (!HttpMethods.IsHead(request.Method))
                await context.Response.Body.WriteAsync(bytes, context.RequestAborted);
        }
    }

    /// <summary>Puts the bridge script before the page's blazor.webview.js (or at the end of its body).</summary>
    private static string InjectBridge(string html)
    {
        var blazorScript = html.IndexOf("blazor.webview.js", StringComparison.OrdinalIgnoreCase);
        var at = blazorScript >= 0 ? html.LastIndexOf("<script", blazorScript, StringComparison.OrdinalIgnoreCase) : -1;
        if (at < 0)
            at = html.LastIndexOf("</body>", StringComparison.OrdinalIgnoreCase);
        return at < 0 ? html + BridgeScript.Element : html.Insert(at, BridgeScript.Element);
    }

    /// <summary>One browser page: its own WebViewManager for as long as its WebSocket stays open.</summary>
    private async Task ServePageAsync(HttpContext context, Uri appBaseUri)
    {
        var page = Uri.TryCreate(context.Request.Query["page"], UriKind.Absolute, out var pageUri) ? pageUri : appBaseUri;
        using var socket = await context.WebSockets.AcceptWebSocketAsync();
        await using var manager = CreateManager(appBaseUri);
        using var aborted = CancellationTokenSource.CreateLinkedTokenSource(context.RequestAborted, _stopping.Token);
        _logger.LogDebug("BlazorWebView page {Page} connected", page);
        var run = RunPageAsync(manager, socket, page, aborted.Token);
        _pages[manager] = run;
        try
        {
            await run;
        }
        finally
        {
            _pages.TryRemove(manager, out _);
            _logger.LogDebug("BlazorWebView page {Page} closed", page);
        }
    }

    private async Task RunPageAsync(BrowserWebViewManager manager, System.Net.WebSockets.WebSocket socket, Uri page, CancellationToken cancellationToken)
    {
        try
        {
            foreach (var root in _rootComponents)
                await manager.AddRootComponentAsync(root.ComponentType!, root.Selector!, ParameterView.Empty);
            await manager.RunAsync(socket, page, cancellationToken);
        }
        catch (Exception e) when (e is not OperationCanceledException)
        {
            _logger.LogError(e, "BlazorWebView page {Page} failed", page);
        }
    }

    private BrowserWebViewManager CreateManager(Uri appBaseUri)
        => new(_services, Dispatcher.CreateDefault(), appBaseUri, _files, new JSComponentConfigurationStore(), _hostPageRelativePath);

    /// <summary>Stops the server and closes every page's WebViewManager.</summary>
    public async ValueTask DisposeAsync()
    {
        if (_stopping.IsCancellationRequested)
            return;
        _stopping.Cancel();
        try
        {
            await Task.WhenAll(_pages.Values);
            await _web.StopAsync();
        }
        finally
        {
            foreach (var manager in _contentManagers.Values.Where(m => m.IsValueCreated))
                await manager.Value.DisposeAsync();
            await _web.DisposeAsync();
        }
    }

    private sealed class HeadOwnedLifetime : IHostLifetime
    {
        public Task WaitForStartAsync(CancellationToken cancellationToken) => Task.CompletedTask;

        public Task StopAsync(CancellationToken cancellationToken) => Task.CompletedTask;
    }

    /// <summary>What StaticWebAssetsLoader needs to read one runtime manifest (&lt;name&gt;.staticwebassets.runtime.json).</summary>
    private sealed class ManifestEnvironment(string applicationName) : IWebHostEnvironment
    {
        public string ApplicationName { get; set; } = applicationName;
        public string EnvironmentName { get; set; } = "Production";
        public string WebRootPath { get; set; } = string.Empty;
        public IFileProvider WebRootFileProvider { get; set; } = new NullFileProvider();
        public string ContentRootPath { get; set; } = AppContext.BaseDirectory;
        public IFileProvider ContentRootFileProvider { get; set; } = new NullFileProvider();
    }
}
