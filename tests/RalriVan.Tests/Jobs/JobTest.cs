using System.Net.Http.Json;
using Bunit;
using Bunit.Rendering;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.DependencyInjection;
using RalriVan.Services.Auth.Interfaces;
using RalriVan.Services.Notification.Interfaces;
using RalriVan.Services.Offline;
using RalriVan.Shared.Models.Auth;
using IElement = AngleSharp.Dom.IElement;

namespace RalriVan.Tests.Jobs;

/// <summary>
/// What a job test does around its facts on the shared app: signs in as admin, keeps the toasts
/// the app shows and says yes to its confirmations while it runs, and signs out after. The
/// platforms' events come through DegustApi's /stub calls.
/// </summary>
public abstract class JobTest(AppFixture fixture) : IAsyncLifetime
{
    internal static readonly TimeSpan Wait = TimeSpan.FromSeconds(10);

    protected readonly AppFixture app = fixture;
    protected readonly List<string> _toasts = [];
    protected readonly string _tag = Guid.NewGuid().ToString("N")[..6];

    private IToastService Toast => app.Services.GetRequiredService<IToastService>();

    public virtual async Task InitializeAsync()
    {
        Toast.OnToast += OnToast;
        Toast.OnConfirm += Yes;
        Assert.True((await app.Services.GetRequiredService<IAuthService>().LoginAsync(new LoginRequest("admin", AppFixture.AdminPassword))).Success);
    }

    public virtual async Task DisposeAsync()
    {
        Toast.OnToast -= OnToast;
        Toast.OnConfirm -= Yes;
        using var scope = app.Services.CreateScope();
        await scope.ServiceProvider.GetRequiredService<ISessionService>().LogoutAsync();
    }

    private void OnToast(ToastMessage t) => _toasts.Add(t.Content);
    private static void Yes(ConfirmRequest r) => r.Completion.TrySetResult(true);

    /// <summary>A /stub call of DegustApi: what an outside platform sends.</summary>
    protected async Task<HttpResponseMessage> StubAsync(string path, object? body = null)
    {
        using var http = new HttpClient { BaseAddress = new Uri(app.ApiUrl) };
        return await http.PostAsJsonAsync(path, body);
    }

    internal static IElement Button(IRenderedComponent<IComponent> page, string text) =>
        page.FindAll("button").Last(b => b.TextContent.Trim() == text);

    protected static Task TypeAsync(IElement input, object text) =>
        input.ChangeAsync(new ChangeEventArgs { Value = text.ToString() });

    /// <summary>A click on what <paramref name="find"/> finds now; a hub reload may redraw it between finding and clicking.</summary>
    internal static async Task Click(Func<IElement> find)
    {
        for (var i = 0; ; i++)
            try
            {
                await find().ClickAsync(new());
                return;
            }
            catch (UnknownEventHandlerIdException) when (i < 5)
            {
                await Task.Delay(200);
            }
    }

    /// <summary>The server reached: a job test must not start while the app still counts itself offline after another test.</summary>
    protected Task OnlineAsync() =>
        Eventually(() => Assert.True(app.Services.GetRequiredService<IConnectivityService>().IsOnline));

    /// <summary>Waits for what another render tree or the hub brings (a toast): no render of the page tells when.</summary>
    internal static async Task Eventually(Action assertion)
    {
        for (var waited = TimeSpan.Zero; ; waited += TimeSpan.FromMilliseconds(100))
            try
            {
                assertion();
                return;
            }
            catch (Exception) when (waited < Wait)
            {
                await Task.Delay(100);
            }
    }
}
