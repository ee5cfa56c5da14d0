/*
 * Drives sign-in end to end: each UI test renders the Login page from the shared fixture, waits
 * for it to show the server address, types into its first two inputs and clicks the submit button,
 * then checks the landing route or the toasts. The session tests skip the page and call
 * IAuthService and ISessionService directly in a fresh DI scope. They check server state through
 * app.Store, which holds the sessions and only a hash of each refresh token. Tests in the
 * collection share one fixture, so every test ends with a logout in DisposeAsync.
 */
using Bunit;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.DependencyInjection;
using RalriVan.Components.Pages.Auth;
using RalriVan.Services.Auth;
using RalriVan.Services.Auth.Interfaces;
using RalriVan.Services.City.Interfaces;
using RalriVan.Services.Notification.Interfaces;
using RalriVan.Shared.Models.Auth;

namespace RalriVan.Tests.Jobs;

/// <summary>Start page and sign-in, through the Login page and the app's AuthService against DegustApi.</summary>
[Collection(AppCollection.Name)]
public class SignInTests(AppFixture app) : IAsyncLifetime
{
    public Task InitializeAsync() => Task.CompletedTask;

    /// <summary>
    /// Runs after every test in this class and logs out, so the next test in the shared collection
    /// never starts with a session left signed in.
    /// </summary>
    public async Task DisposeAsync()
    {
        using var scope = app.Services.CreateScope();
        await scope.ServiceProvider.GetRequiredService<ISessionService>().LogoutAsync();
    }

    /// <summary>
    /// Returns the rendered page, its NavigationManager and a list that collects toast text, so a
    /// test can assert on the landing route or the refusal message. The ten-second wait for
    /// "Servidor: " plus ApiUrl holds back typing until the page has loaded its server data. The
    /// inputs are taken by position: index 0 is the user and index 1 is the password. Empty strings
    /// are still typed and submitted.
    /// </summary>
    private async Task<(IRenderedComponent<Login> Page, NavigationManager Navigation, List<string> Toasts)> SignInAsync(string user, string password)
    {
        var context = app.Render();
        var toasts = new List<string>();
        app.Services.GetRequiredService<IToastService>().OnToast += t => toasts.Add(t.Content);
        var page = context.Render<Login>();
        page.WaitForAssertion(() => Assert.Contains("Servidor: " + app.ApiUrl, page.Markup), TimeSpan.FromSeconds(10));
        var inputs = page.FindAll("input");
        await inputs[0].ChangeAsync(new ChangeEventArgs { Value = user });
        await inputs[1].ChangeAsync(new ChangeEventArgs { Value = password });
        await page.Find("button.login-submit").ClickAsync(new());
        return (page, context.Services.GetRequiredService<NavigationManager>(), toasts);
    }

    [Fact]
    public async Task StartPageShowsTheStoreFromTheServer()
    {
        // Signs in with empty credentials only to get the page rendered and loaded; the title is
        // read after the submit, and the refusal that follows is not checked here.
        var (page, _, _) = await SignInAsync("", "");
        Assert.Equal("Restaurante Exemplo", page.Find(".login-title").TextContent);
    }

    [Theory]
    [InlineData("admin", AppFixture.AdminPassword, "/inicio")]
    [InlineData("garcom", "garcom123", "/waiter")]
    [InlineData("cozinha", "cozinha123", "/kitchen")]
    public async Task SignInLandsByRole(string user, string password, string landing)
    {
        var (page, navigation, _) = await SignInAsync(user, password);
        // Navigation happens after the async sign-in, so the URI is polled until it ends with the
        // role's landing path.
        page.WaitForAssertion(() => Assert.EndsWith(landing, navigation.Uri), TimeSpan.FromSeconds(10));
    }

    [Theory]
    [InlineData("admin", "errada", "Usuário ou senha inválidos.")]
    [InlineData(" ", "admin123", "Informe usuário e senha.")]
    public async Task RefusedSignInShowsWhy(string user, string password, string message)
    {
        // A user of a single space gets the same message as an empty one, so the page refuses
        // whitespace-only input before it calls the server.
        var (page, navigation, toasts) = await SignInAsync(user, password);
        page.WaitForAssertion(() => Assert.Contains(message, toasts), TimeSpan.FromSeconds(10));
        // A new scope checks the client-side auth state apart from the page, so the refusal is
        // seen to have left no session behind.
        Assert.False(await app.Services.CreateScope().ServiceProvider.GetRequiredService<IAuthService>().IsAuthenticatedAsync());
        Assert.DoesNotContain("/inicio", navigation.Uri);
    }

    [Fact]
    public async Task LogoutEndsTheSessionOnBothSides()
    {
        using var scope = app.Services.CreateScope();
        var auth = scope.ServiceProvider.GetRequiredService<IAuthService>();
        var login = await auth.LoginAsync(new LoginRequest("admin", AppFixture.AdminPassword));
        Assert.True(login.Success);

        await scope.ServiceProvider.GetRequiredService<ISessionService>().LogoutAsync();

        Assert.False(await auth.IsAuthenticatedAsync());
        // The store holds only the hash of a refresh token, so the returned token is hashed with
        // TokenHash.Of to show that the server-side session row is gone as well.
        Assert.DoesNotContain(app.Store.Read(s => s.Sessions), s => s.RefreshTokenHash == RalriVan.Shared.Security.TokenHash.Of(login.Data!.RefreshToken));
    }

    [Fact]
    public async Task ExpiredTokenIsRefreshedOnceAndTheCallGoesOn()
    {
        using var scope = app.Services.CreateScope();
        var auth = scope.ServiceProvider.GetRequiredService<IAuthService>();
        Assert.True((await auth.LoginAsync(new LoginRequest("admin", AppFixture.AdminPassword))).Success);
        var token = await auth.GetTokenAsync();
        // Pushes every stored session's access expiry a minute into the past while the refresh
        // token stays valid; the next API call has to refresh, so the token changes and the city
        // call still returns data.
        app.Store.Write(s => s.Sessions.ForEach(x => x.AccessExpiresAt = DateTimeOffset.UtcNow.AddMinutes(-1)));

        var cities = await scope.ServiceProvider.GetRequiredService<ICityService>().GetAllAsync();

        Assert.NotNull(cities);
        Assert.NotEqual(token, await auth.GetTokenAsync());
        Assert.True(await auth.IsAuthenticatedAsync());
    }

    [Fact]
    public async Task RefusedRefreshEndsTheSession()
    {
        using var scope = app.Services.CreateScope();
        var auth = scope.ServiceProvider.GetRequiredService<IAuthService>();
        Assert.True((await auth.LoginAsync(new LoginRequest("admin", AppFixture.AdminPassword))).Success);
        var expired = false;
        // The handler goes on the root provider's ISessionGate; the flag shows whether the app
        // raised Expired when the refresh failed.
        app.Services.GetRequiredService<ISessionGate>().Expired += () => expired = true;
        // Expires both the access and the refresh token, so the refresh the city call triggers is
        // refused and the session must end on the client.
        app.Store.Write(s => s.Sessions.ForEach(x => (x.AccessExpiresAt, x.RefreshExpiresAt) = (DateTimeOffset.UtcNow.AddMinutes(-1), DateTimeOffset.UtcNow.AddMinutes(-1))));

        await scope.ServiceProvider.GetRequiredService<ICityService>().GetAllAsync();

        Assert.True(expired);
        Assert.False(await auth.IsAuthenticatedAsync());
    }
}
