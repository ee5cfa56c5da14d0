/*
 * Starts the notification hub, checks once for a new version, then checks again every
 * CheckInterval from a background loop. When an update exists, a modal shows the version and notes
 * with buttons to postpone or install. CheckAndShowAsync fills version and notes and sets show.
 * UpdateNow sets applying, feeds progress into the bar and shows an error if the download or apply
 * throws. The loop skips its check while the modal is open or an update is running, and
 * DisposeAsync stops it through _cts.
 */
using RalriVan.Services.Notification.Interfaces;
using RalriVan.Services.Update.Interfaces;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Syncfusion.Blazor.Buttons;
using Syncfusion.Blazor.Popups;

namespace RalriVan.Components.Shared;

/// <summary>
/// Aviso de atualização: conecta o hub de notificações, verifica periodicamente se há
/// uma nova versão e mostra o modal para baixar e aplicar a atualização.
/// </summary>
public class UpdatePrompt : ComponentBase, IAsyncDisposable
{
    [Inject] private INotificationHubService NotificationHub { get; set; } = null!;
    [Inject] private IUpdateService UpdateService { get; set; } = null!;

    /// <summary>Verificação periódica como rede de segurança (o push é o caminho principal).</summary>
    private static readonly TimeSpan CheckInterval = TimeSpan.FromHours(4);

    /// <summary>
    /// Bound two-way to the dialog's visibility, so both the close icon and Later set it to false.
    /// </summary>
    private bool show;
    /// <summary>
    /// While true, the close icon is hidden, both buttons are disabled and the periodic loop skips
    /// its check.
    /// </summary>
    private bool applying;
    /// <summary>
    /// Used both as the bar's CSS width percentage and as its label, so 45 renders width:45% and
    /// the text 45%.
    /// </summary>
    private int progress;
    private string? version;
    private string? notes;
    private string? error;
    /// <summary>
    /// _timer and _cts are created in StartPeriodicCheck after the first check, so both stay null
    /// until it runs; DisposeAsync uses null-conditional calls for that reason.
    /// </summary>
    private PeriodicTimer? _timer;
    private CancellationTokenSource? _cts;

    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        __builder.OpenComponent<SfDialog>(0);
        __builder.AddComponentParameter(1, nameof(SfDialog.Width), "430px");
        __builder.AddComponentParameter(2, nameof(SfDialog.IsModal), true);
        // Hiding the close icon while applying keeps the user from dismissing the modal during the
        // download.
        __builder.AddComponentParameter(3, nameof(SfDialog.ShowCloseIcon), !applying);
        __builder.AddComponentParameter(4, nameof(SfDialog.Header), "Atualização disponível");
        __builder.AddComponentParameter(5, nameof(SfDialog.Visible), show);
        __builder.AddComponentParameter(6, nameof(SfDialog.VisibleChanged), EventCallback.Factory.Create<bool>(this, Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredEventCallback(this, __value => show = __value, show)));
        __builder.AddComponentParameter(7, nameof(SfDialog.ChildContent), (RenderFragment)((__builder2) => {
            __builder2.OpenComponent<DialogTemplates>(8);
            __builder2.AddComponentParameter(9, nameof(DialogTemplates.Content), (RenderFragment)((__builder3) => {
                __builder3.OpenElement(10, "div");
                __builder3.AddAttribute(11, "class", "upd-body");
                __builder3.OpenElement(12, "p");
                __builder3.AddMarkupContent(13, "Uma nova versão ");
                __builder3.OpenElement(14, "strong");
                __builder3.AddContent(15, version);
                __builder3.CloseElement();
                __builder3.AddMarkupContent(16, " do RalriVan está disponível.");
                __builder3.CloseElement();
                if (!string.IsNullOrWhiteSpace(notes))
                {
                    __builder3.AddMarkupContent(17, "<p class=\"upd-notes-title\" style=\"font-weight:600;margin:6px 0 2px;\">O que melhorou:</p>");
                    __builder3.OpenElement(18, "p");
                    __builder3.AddAttribute(19, "class", "upd-notes");
                    // pre-line keeps the line breaks in the release notes but collapses runs of
                    // spaces.
                    __builder3.AddAttribute(20, "style", "white-space:pre-line;");
                    __builder3.AddContent(21, notes);
                    __builder3.CloseElement();
                }
                if (applying)
                {
                    __builder3.AddMarkupContent(22, "<p class=\"upd-applying\">Baixando e aplicando… o app vai reiniciar automaticamente.</p>");
                    __builder3.OpenElement(23, "div");
                    __builder3.AddAttribute(24, "style", "background:#e5e7eb;border-radius:999px;height:10px;overflow:hidden;margin-top:8px;");
                    __builder3.OpenElement(25, "div");
                    __builder3.AddAttribute(26, "style", "background:#16a34a;height:100%;width:" + progress.ToString() + "%;transition:width .2s ease;");
                    __builder3.CloseElement();
                    __builder3.CloseElement();
                    __builder3.OpenElement(28, "p");
                    __builder3.AddAttribute(29, "style", "text-align:center;font-weight:600;margin-top:4px;");
                    __builder3.AddContent(30, progress);
                    __builder3.AddContent(31, "%");
                    __builder3.CloseElement();
                }
                if (!string.IsNullOrWhiteSpace(error))
                {
                    __builder3.OpenElement(32, "p");
                    __builder3.AddAttribute(33, "class", "upd-error");
                    __builder3.AddAttribute(34, "style", "color:#dc2626;font-weight:600;");
                    __builder3.AddContent(35, error);
                    __builder3.CloseElement();
                }
                __builder3.CloseElement();
            }));
            __builder2.AddComponentParameter(36, nameof(DialogTemplates.FooterTemplate), (RenderFragment)((__builder3) => {
                __builder3.OpenComponent<SfButton>(37);
                __builder3.AddComponentParameter(38, nameof(SfButton.CssClass), "e-flat");
                __builder3.AddComponentParameter(39, nameof(SfButton.OnClick), EventCallback.Factory.Create<MouseEventArgs>(this, Later));
                __builder3.AddComponentParameter(40, nameof(SfButton.Disabled), applying);
                __builder3.AddComponentParameter(41, nameof(SfButton.ChildContent), (RenderFragment)((__builder4) => {
                    __builder4.AddContent(42, "Depois");
                }));
                __builder3.CloseComponent();
                __builder3.OpenComponent<SfButton>(44);
                __builder3.AddComponentParameter(45, nameof(SfButton.CssClass), "e-primary");
                __builder3.AddComponentParameter(46, nameof(SfButton.OnClick), EventCallback.Factory.Create<MouseEventArgs>(this, UpdateNow));
                __builder3.AddComponentParameter(47, nameof(SfButton.Disabled), applying);
                __builder3.AddComponentParameter(48, nameof(SfButton.ChildContent), (RenderFragment)((__builder4) => {
                    __builder4.AddContent(49, applying ? "Atualizando…" : "Atualizar agora");
                }));
                __builder3.CloseComponent();
            }));
            __builder2.CloseComponent();
        }));
        __builder.CloseComponent();
    }

    protected override async Task OnInitializedAsync()
    {
        // A hub that fails to start is ignored; the first check below and the periodic loop still
        // find updates.
        try { await NotificationHub.StartAsync(); } catch { /* sem hub, o polling cobre */ }

        // Awaited before the loop is created, so the first check completes before any periodic one
        // can start.
        await CheckAndShowAsync();

        StartPeriodicCheck();
    }

    private void StartPeriodicCheck()
    {
        _cts = new CancellationTokenSource();
        _timer = new PeriodicTimer(CheckInterval);
        var token = _cts.Token;
        // The loop runs on the thread pool, so each check goes through InvokeAsync to reach the
        // component's dispatcher before it touches state or renders.
        _ = Task.Run(async () =>
        {
            try
            {
                // Ticks every four hours. A tick while the modal is open or an update is applying
                // is skipped, not queued. Cancelling _cts ends the wait with
                // OperationCanceledException, which is caught below.
                while (await _timer.WaitForNextTickAsync(token))
                    if (!show && !applying)
                        await InvokeAsync(CheckAndShowAsync);
            }
            catch (OperationCanceledException) { }
        });
    }

    private async Task CheckAndShowAsync()
    {
        var info = await UpdateService.CheckForUpdateAsync();
        // A null result means no update, and fields and visibility stay as they were.
        if (info is null) return;
        version = info.Version;
        notes = info.Notes;
        show = true;
        // This method also runs from the timer loop, where no UI event triggers a render, so it
        // must call StateHasChanged itself.
        StateHasChanged();
    }

    private async Task UpdateNow()
    {
        applying = true;
        error = null;
        // Resets the bar and any earlier error so a second attempt starts from 0%.
        progress = 0;
        StateHasChanged();

        try
        {
            // Avisamos a UI no thread do componente.
            var progress = new Progress<int>(p => InvokeAsync(() => { this.progress = p; StateHasChanged(); }));
            // The local Progress<int> shadows the field, which is why the handler writes
            // this.progress; each report re-renders the bar.
            await UpdateService.DownloadAndApplyAsync(progress);
            // Em sucesso o app reinicia.
        }
        catch
        {
            // Any exception becomes this one fixed message; the modal stays open with it because
            // show is not changed.
            error = "Não foi possível atualizar agora. Verifique a conexão e tente novamente mais tarde.";
        }
        finally
        {
            // Runs after success too; clearing applying re-enables the buttons and close icon so
            // the user can retry or postpone.
            applying = false;
            StateHasChanged();
        }
    }

    /// <summary>
    /// Only hides the modal; the next periodic tick shows it again if an update is still available.
    /// </summary>
    private void Later() => show = false;

    public async ValueTask DisposeAsync()
    {
        // Cancels first so the loop's pending wait ends with OperationCanceledException before the
        // timer and token source are disposed.
        _cts?.Cancel();
        _timer?.Dispose();
        _cts?.Dispose();
        await Task.CompletedTask;
    }
}
