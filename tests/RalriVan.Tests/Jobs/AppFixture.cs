using System.Security.Cryptography;
using Bunit;
using DegustApi;
using DegustApi.Store;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui;
using Microsoft.Maui.Hosting;
using RalriVan.Host;
using RalriVan.Services.Connection;

namespace RalriVan.Tests.Jobs;

/// <summary>
/// The program as it is joined on this machine: DegustApi on 127.0.0.1 (a free port), the platform
/// head's Essentials in a temporary data folder, and the app's own MauiProgram.CreateMauiApp()
/// pointed at the server through IServerEndpoint, as /setup does.
/// </summary>
public sealed class AppFixture : IAsyncLifetime
{
    public const string AdminPassword = "admin123";

    private readonly string _data = Directory.CreateTempSubdirectory("ralrivan-tests-").FullName;

    public WebApplication Api { get; private set; } = null!;
    public string ApiUrl { get; private set; } = "";
    public MauiApp App { get; private set; } = null!;
    public IServiceProvider Services => App.Services;
    public DataStore Store => Api.Services.GetRequiredService<DataStore>();

    public async Task InitializeAsync()
    {
        Api = DegustApiApp.Create([
            "--urls", "http://127.0.0.1:0",
            "--Seed:Users:0:UserName=garcom", "--Seed:Users:0:Name=Garçom", "--Seed:Users:0:Password=garcom123", "--Seed:Users:0:Roles:0=Waiter",
            "--Seed:Users:1:UserName=cozinha", "--Seed:Users:1:Name=Cozinha", "--Seed:Users:1:Password=cozinha123", "--Seed:Users:1:Roles:0=Chef",
        ]);
        await Api.StartAsync();
        ApiUrl = Api.Urls.First();

        ProtectedData.KeyDirectory = Path.Combine(_data, "keys");
        HostPlatform.Install(_data, new MainLoop());
        App = RalriVan.MauiProgram.CreateMauiApp();
        IPlatformApplication.Current = new HostPlatform(App.Services);
        App.Services.GetRequiredService<IServerEndpoint>().Save(ApiUrl);
    }

    /// <summary>A bunit context whose services fall back to the app's own.</summary>
    public BunitContext Render()
    {
        var context = new BunitContext();
        context.JSInterop.Mode = JSRuntimeMode.Loose;
        context.Services.AddFallbackServiceProvider(Services);
        return context;
    }

    public async Task DisposeAsync()
    {
        await Api.DisposeAsync();
        Directory.Delete(_data, recursive: true);
    }
}

/// <summary>The Essentials and the server address are process-wide, so the job tests run one at a time.</summary>
[CollectionDefinition(Name)]
public sealed class AppCollection : ICollectionFixture<AppFixture>
{
    public const string Name = "App";
}
