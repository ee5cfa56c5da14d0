using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace RalriVan.Components.Pages.Orders;

/// <summary>
/// Contagem regressiva "Aceitar até X" até o prazo para o garçom aceitar o pedido.
///
/// Atualiza a própria exibição a cada segundo via Timer.
/// </summary>
public class AcceptCountdown : ComponentBase, IDisposable
{
    private const string CssScope = "b-p9tp8luwau";

    [Parameter, EditorRequired] public DateTimeOffset Deadline { get; set; }

    private string _text = "";
    private string _css = "";
    private System.Threading.Timer? _timer;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "span");
        builder.AddAttribute(1, "class", "accept-countdown " + _css);
        builder.AddAttribute(2, "title", "Prazo para aceitar o pedido");
        builder.AddAttribute(3, CssScope);
        builder.AddContent(4, _text);
        builder.CloseElement();
    }

    protected override void OnInitialized()
    {
        Recalculate();
        // The first Recalculate runs before the timer exists, so the initial render already has
        // text. Ticks start after 1 s and repeat every 1 s.
        _timer = new System.Threading.Timer(_ =>
        {
            // Timer dispara em thread de threadpool: marshal de volta para o
            // synchronization context do Blazor antes de chamar StateHasChanged.
            _ = InvokeAsync(() =>
            {
                Recalculate();
                StateHasChanged();
            });
        }, null, 1000, 1000);
    }

    private void Recalculate()
    {
        var remaining = Deadline - DateTimeOffset.Now;

        if (remaining <= TimeSpan.Zero)
        {
            _text = "Aceitar: expirado";
            _css = "cd-late";
            // This stops further ticks once the deadline has passed, so the "expirado" state is
            // final. On the first call `_timer` is still null and nothing is stopped.
            _timer?.Change(Timeout.Infinite, Timeout.Infinite);
            return;
        }

        // At one hour or more left, an absolute time is shown instead of a countdown. The date is
        // added only when the deadline falls on another local day.
        if (remaining.TotalHours >= 1)
        {
            var local = Deadline.ToLocalTime();
            _text = local.Date == DateTimeOffset.Now.Date
                ? $"Aceitar até {local:HH:mm}"
                : $"Aceitar até {local:dd/MM HH:mm}";
            _css = "cd-ok";
            return;
        }

        // Minutes are truncated, not rounded. For example, 59 min 30 s left shows "Aceitar em
        // 59:30", and 1 min 59 s shows "1:59" with cd-warn because it is under 2 minutes.
        _text = $"Aceitar em {(int)remaining.TotalMinutes}:{remaining.Seconds:D2}";
        _css = remaining.TotalMinutes < 2 ? "cd-warn" : "cd-ok";
    }

    public void Dispose()
    {
        // Stops the timer so no callback calls StateHasChanged on a disposed component.
        _timer?.Dispose();
    }
}
