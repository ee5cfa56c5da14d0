// Stand-in platform head for this machine: does what WinUI/App.xaml.cs and MAUI's Windows platform
// do on Windows. It installs the Essentials, starts the app through MauiProgram.CreateMauiApp(),
// lets App create its window and serves the window's BlazorWebView to a browser.
using Microsoft.AspNetCore.Components.WebView.Maui;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Dispatching;
using System.Globalization;
using System.Security.Cryptography;
using RalriVan.Host;

string Option(string name, string fallback)
    => args.SkipWhile(a => a != name).Skip(1).FirstOrDefault() ?? fallback;

var data = Directory.CreateDirectory(Option("--data",
    Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".ralrivan"))).FullName;
var url = Option("--urls", "http://127.0.0.1:5080");

// The app is written for a Brazilian Windows, whose culture formats money and dates; a machine
// with no locale set runs with the invariant culture.
if (CultureInfo.CurrentCulture.Equals(CultureInfo.InvariantCulture))
    CultureInfo.DefaultThreadCurrentCulture = CultureInfo.DefaultThreadCurrentUICulture = CultureInfo.CurrentCulture = new CultureInfo("pt-BR");

ProtectedData.KeyDirectory = Path.Combine(data, "keys");
var loop = new MainLoop();
HostPlatform.Install(data, loop);

var mauiApp = RalriVan.MauiProgram.CreateMauiApp();
var platform = new HostPlatform(mauiApp.Services);
IPlatformApplication.Current = platform;

// App builds its window on the main thread, as the platform does at launch.
var window = await loop.DispatchAsync(() => platform.Application.CreateWindow(null));
var page = (ContentPage)((Window)window).Page!;
var webView = (BlazorWebView)page.Content;

Console.WriteLine($"RalriVan em {url} (dados em {data})");
await webView.RunAsync(mauiApp.Services, url);
