/*
 * Shows live courier tracking for one order and keeps it current: it loads when it first gets
 * parameters and whenever the order id changes, polls every 30 seconds while mounted, and reloads
 * when the user presses Atualizar. All three paths go through RefreshAsync, which skips a request
 * already running for the same order, reports offline state without calling the service, and drops
 * results that arrive after the order changed. The render shows an error, a loading text or the
 * tracking data with ETA lines and link buttons. Disposing cancels the shared token that ends
 * polling.
 */
using RalriVan.Services.IFood.Interfaces;
using RalriVan.Services.Offline;
using RalriVan.Shared.Models.IFood;
using RalriVan.Shared.Models.Order;
using RalriVan.Shared.Rules;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Maui.ApplicationModel;
using Syncfusion.Blazor.Buttons;

namespace RalriVan.Components.Shared;

/// <summary>
/// Live courier panel on the customer's order.
/// </summary>
public class IFoodTrackingPanel : ComponentBase, IAsyncDisposable
{
    [Inject] private IIFoodApiService IFoodService { get; set; } = null!;
    [Inject] private IConnectivityService Connectivity { get; set; } = null!;

    /// <summary>
    /// The first poll fires one interval after initialization; the initial load comes from
    /// OnParametersSetAsync instead.
    /// </summary>
    private static readonly TimeSpan Interval = TimeSpan.FromSeconds(30);

    /// <summary>
    /// Its token ends the polling loop; cancelled and disposed in DisposeAsync.
    /// </summary>
    private readonly CancellationTokenSource stop = new();
    /// <summary>
    /// Last successful response for the current order; null renders "Consultando..." until a load
    /// succeeds.
    /// </summary>
    private IFoodTrackingResponse? tracking;
    /// <summary>
    /// Takes priority over tracking in the render, so a failed refresh hides the previous position
    /// until a later success clears it.
    /// </summary>
    private string? error;
    /// <summary>
    /// Id of the order with a request in flight, or null; it disables Atualizar and blocks
    /// duplicate requests for that order.
    /// </summary>
    private Guid? loadingFor;
    /// <summary>
    /// Order id that the current tracking and error belong to, compared in OnParametersSetAsync to
    /// spot a different order.
    /// </summary>
    private Guid loadedFor;

    [Parameter, EditorRequired]
    public OrderResponse Order { get; set; } = null!;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "tracking");

        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "tracking-head");
        builder.AddMarkupContent(4, "<strong>Rastreio do entregador</strong>\n");
        builder.OpenComponent<SfButton>(5);
        builder.AddComponentParameter(6, "CssClass", "e-flat e-small");
        builder.AddComponentParameter(7, "Disabled", loadingFor == Order.Id);
        builder.AddComponentParameter(8, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, RefreshAsync));
        builder.AddAttribute(9, "ChildContent", (RenderFragment)(content => content.AddContent(10, "Atualizar")));
        builder.CloseComponent();
        builder.CloseElement();

        if (error != null)
        {
            builder.OpenElement(11, "span");
            builder.AddAttribute(12, "class", "tracking-muted");
            builder.AddContent(13, error);
            builder.CloseElement();
        }
        else if (tracking == null)
        {
            builder.AddMarkupContent(14, "<span class=\"tracking-muted\">Consultando...</span>");
        }
        else
        {
            // An unavailable position only adds this notice; any ETAs and links the response
            // carries are still shown below it.
            if (!tracking.Available)
                builder.AddMarkupContent(15, "<span class=\"tracking-muted\">Posição ainda não disponível.</span>");

            if (tracking.PickupEtaSeconds is int pickupEta)
            {
                builder.OpenElement(16, "span");
                builder.AddContent(17, EtaText("Coleta", pickupEta));
                builder.CloseElement();
            }

            if (tracking.DeliveryEtaSeconds is int deliveryEta)
            {
                builder.OpenElement(18, "span");
                builder.AddContent(19, EtaText("Entrega", deliveryEta));
                builder.CloseElement();
            }

            if (tracking.ExpectedDelivery is DateTimeOffset expected)
            {
                builder.OpenElement(20, "span");
                builder.AddMarkupContent(21, "Previsão de entrega: ");
                builder.AddContent(22, expected.ToLocalTime().ToString("HH:mm"));
                builder.CloseElement();
            }

            builder.OpenElement(23, "div");
            builder.AddAttribute(24, "class", "tracking-links");

            // Both coordinates are needed for the map button; the lambda captures this render's
            // values, so a later response does not move an already rendered target.
            if (tracking.Latitude is double lat && tracking.Longitude is double lng)
            {
                builder.OpenComponent<SfButton>(25);
                builder.AddComponentParameter(26, "CssClass", "e-outline e-small");
                builder.AddComponentParameter(27, "OnClick",
                    EventCallback.Factory.Create<MouseEventArgs>(this, () => OpenAsync(MapLinks.Search(lat, lng))));
                builder.AddAttribute(28, "ChildContent", (RenderFragment)(content => content.AddContent(29, "Ver no mapa")));
                builder.CloseComponent();
            }

            // Copied to a local so the click handler keeps this render's URL even if tracking is
            // replaced later.
            var trackingUrl = tracking.TrackingUrl;
            if (!string.IsNullOrWhiteSpace(trackingUrl))
            {
                builder.OpenComponent<SfButton>(30);
                builder.AddComponentParameter(31, "CssClass", "e-outline e-small");
                builder.AddComponentParameter(32, "OnClick",
                    EventCallback.Factory.Create<MouseEventArgs>(this, () => OpenAsync(trackingUrl)));
                builder.AddAttribute(33, "ChildContent", (RenderFragment)(content => content.AddContent(34, "Acompanhar")));
                builder.CloseComponent();
            }

            builder.CloseElement();

            if (tracking.TrackedAt is DateTimeOffset trackedAt)
            {
                builder.OpenElement(35, "span");
                builder.AddAttribute(36, "class", "tracking-muted");
                builder.AddMarkupContent(37, "Atualizado às ");
                builder.AddContent(38, trackedAt.ToLocalTime().ToString("HH:mm:ss"));
                builder.CloseElement();
            }
        }

        builder.CloseElement();
    }

    protected override async Task OnParametersSetAsync()
    {
        // Parameter sets for the same order return at once, so parent re-renders trigger no extra
        // requests.
        if (loadedFor == Order.Id) return;

        // Another order reuses this component instance, so never leave the
        // previous one's position on screen.
        loadedFor = Order.Id;
        tracking = null;
        error = null;
        await RefreshAsync();
    }

    /// <summary>
    /// Starts the polling loop without awaiting it, so initialization is not held up; the loop
    /// lives until the stop token is cancelled.
    /// </summary>
    protected override void OnInitialized() => PollAsync();

    private async Task PollAsync()
    {
        var token = stop.Token;
        // The timer is disposed when the loop exits, however it ends.
        using var timer = new PeriodicTimer(Interval);
        try
        {
            // InvokeAsync runs each refresh on the renderer's dispatcher, which StateHasChanged
            // needs; cancellation surfaces as OperationCanceledException and is swallowed as the
            // normal exit.
            while (await timer.WaitForNextTickAsync(token))
                // OnParametersSetAsync may be loading the same order now; the
                // in-flight guard below keeps one request per order.
                await InvokeAsync(RefreshAsync);
        }
        catch (OperationCanceledException)
        {
        }
    }

    private async Task RefreshAsync()
    {
        var orderId = Order.Id;
        // Only a request for this same order blocks; a request for another order can still start
        // and take over loadingFor.
        if (loadingFor == orderId) return;

        // Offline sets only the message and re-renders; tracking is kept in memory, but the error
        // hides it.
        if (!Connectivity.IsOnline)
        {
            error = "Sem conexão com o servidor.";
            StateHasChanged();
            return;
        }

        loadingFor = orderId;
        try
        {
            var result = await IFoodService.GetTrackingAsync(orderId);
            // If the order switches from A to B while A's request runs, A's result is dropped
            // here, and since loadingFor now holds B, the finally block leaves B's marker in
            // place.
            if (orderId != Order.Id) return; // navigated away mid-flight

            if (result.Success)
            {
                tracking = result.Data;
                error = null;
            }
            else
            {
                error = result.ErrorMessage ?? "Rastreio indisponível.";
            }
        }
        finally
        {
            if (loadingFor == orderId) loadingFor = null;
            // Re-renders after every attempt, dropped ones included, so the button's disabled
            // state follows loadingFor.
            StateHasChanged();
        }
    }

    /// <summary>
    /// Takes the ETA in seconds and reports it in whole minutes, with a late wording for negative
    /// values.
    /// </summary>
    private static string EtaText(string label, int seconds)
    {
        // Late estimates go negative; saying "0 min" while the courier is
        // already minutes away would oversell it.
        if (seconds < 0) return $"{label}: atrasada {Minutes(-seconds)} min";
        return $"{label} em {Minutes(seconds)} min";
    }

    /// <summary>
    /// Rounds up: 61 s gives 2 min, 60 s gives 1, 0 gives 0; for -90 s EtaText passes 90 and shows
    /// "atrasada 2 min".
    /// </summary>
    private static int Minutes(int seconds) => (int)Math.Ceiling(seconds / 60d);

    private static async Task OpenAsync(string url)
    {
        // Only absolute https URIs are opened, for both the map link and the tracking URL;
        // anything else does nothing.
        if (Uri.TryCreate(url, UriKind.Absolute, out var uri)
            && uri.Scheme == Uri.UriSchemeHttps)
            await Browser.Default.OpenAsync(uri, BrowserLaunchMode.SystemPreferred);
    }

    public ValueTask DisposeAsync()
    {
        // Cancelling ends the polling loop at its next wait; a service call already running takes
        // no token and finishes on its own.
        stop.Cancel();
        stop.Dispose();
        return ValueTask.CompletedTask;
    }
}
