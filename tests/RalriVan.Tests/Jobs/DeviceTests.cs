/*
 * Exercises device-level services on the shared app fixture: push token registration, the update
 * check and its prompt, and exporting the log for sharing. The push and log tests sign in, or fail
 * to sign in, through IAuthService in a scope of their own. DisposeAsync logs out after every
 * test, so no session carries over to the next one.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.Storage;
using RalriVan.Components.Shared;
using RalriVan.Services.Auth.Interfaces;
using RalriVan.Services.Diagnostics.Interfaces;
using RalriVan.Services.Notification;
using RalriVan.Services.Notification.Interfaces;
using RalriVan.Services.Update.Interfaces;
using RalriVan.Shared.Models.Auth;

namespace RalriVan.Tests.Jobs;

/// <summary>Push registration, updates and log sharing, through the app's own services.</summary>
[Collection(AppCollection.Name)]
public class DeviceTests(AppFixture app) : IAsyncLifetime
{
    public Task InitializeAsync() => Task.CompletedTask;

    /// <summary>
    /// Runs after every test in this class, pass or fail, so the next test starts signed out.
    /// </summary>
    public async Task DisposeAsync()
    {
        using var scope = app.Services.CreateScope();
        await scope.ServiceProvider.GetRequiredService<ISessionService>().LogoutAsync();
    }

    private async Task SignInAsync(IServiceProvider services) =>
        Assert.True((await services.GetRequiredService<IAuthService>().LoginAsync(new LoginRequest("admin", AppFixture.AdminPassword))).Success);

    [Fact]
    public async Task PushRegistersOnlyATokenThePlatformGives()
    {
        using var scope = app.Services.CreateScope();
        await SignInAsync(scope.ServiceProvider);
        var push = app.Services.GetRequiredService<IDevicePushRegistration>();

        // As the layout does on sign-in: NoopPlatformAlerts gives no token, so nothing is sent.
        await push.EnsureStartedAsync();
        Assert.Empty(app.Store.Read(s => s.PushDevices.ToList()));

        // A token handed in is registered for the signed-in user and removed on logout.
        var token = "fcm-" + Guid.NewGuid();
        // With a token passed in, registration goes ahead for the admin signed in above, tagged
        // with the app "pdv".
        await push.EnsureStartedAsync(token);
        var device = Assert.Single(app.Store.Read(s => s.PushDevices.Where(d => d.Token == token).ToList()));
        Assert.Equal("pdv", device.App);
        Assert.Equal(app.Store.Read(s => s.FindUser("admin")!.Id), device.UserId);

        // Logging out through IAuthService removes this device's row and the stored "push_token"
        // preference.
        await scope.ServiceProvider.GetRequiredService<IAuthService>().LogoutAsync();
        Assert.DoesNotContain(app.Store.Read(s => s.PushDevices.ToList()), d => d.Token == token);
        Assert.False(Preferences.Default.ContainsKey("push_token"));
    }

    [Fact]
    public async Task UpdatePromptStaysHiddenWhenNotInstalledByVelopack()
    {
        // CheckForUpdateAsync returns null here, and the prompt rendered afterwards shows no
        // update notice.
        Assert.Null(await app.Services.GetRequiredService<IUpdateService>().CheckForUpdateAsync());

        using var context = app.Render();
        var prompt = context.Render<UpdatePrompt>();
        Assert.DoesNotContain("Atualização disponível", prompt.Markup);
    }

    [Fact]
    public async Task EnviarLogExportsTheLogWithTheFailedCall()
    {
        var toasts = new List<string>();
        // Keep is a named local function, so the same handler can be unsubscribed after
        // ShareAsync.
        void Keep(ToastMessage t) => toasts.Add(t.Content);
        var toast = app.Services.GetRequiredService<IToastService>();
        toast.OnToast += Keep;
        using var scope = app.Services.CreateScope();
        // A random user name that should not exist makes the login fail with a 400, which the log
        // must record.
        var user = "naoexiste" + Random.Shared.Next(100000);
        Assert.False((await scope.ServiceProvider.GetRequiredService<IAuthService>().LoginAsync(new LoginRequest(user, "x"))).Success);

        await app.Services.GetRequiredService<ILogShareService>().ShareAsync();
        toast.OnToast -= Keep;

        // ShareAsync writes the log to ralrivan-log.txt in the cache directory, and the log starts
        // by naming the store's address.
        var log = await File.ReadAllTextAsync(Path.Combine(FileSystem.CacheDirectory, "ralrivan-log.txt"));
        Assert.StartsWith("Loja: 127.0.0.1", log);
        Assert.Contains("POST /api/v1/auth/login respondeu 400.", log);
        // Explorer does not exist here: the code reports the failed open as a toast.
        Assert.Contains(toasts, t => t.StartsWith("Não foi possível gerar o log."));
    }
}
