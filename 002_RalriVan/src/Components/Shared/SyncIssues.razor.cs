/*
 * Shows a top bar counting outbox entries that failed or are still waiting, and a modal dialog
 * that lists each issue with discard and retry buttons. On start it subscribes to the outbox
 * backlog event and to connectivity changes, and both route a refresh onto the component's render
 * context. A refresh always reloads the counts but reloads the issue list only while the dialog is
 * open. Clicking the failed bar loads the issues and then shows the dialog. Retry and discard
 * share one busy flag, each ends with a refresh, and Dispose detaches both handlers.
 */
using RalriVan.Services.Notification.Interfaces;
using RalriVan.Services.Offline;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Syncfusion.Blazor.Buttons;
using Syncfusion.Blazor.Popups;

namespace RalriVan.Components.Shared;

/// <summary>
/// Visibilidade do "deu ruim na rede, volta depois".
///
/// Duas superfícies: a faixa do topo quando há lançamento parado ou
/// rejeitado, e o clique nela abre a lista detalhada ("Tentar de novo" /
/// "Descartar").
/// </summary>
public class SyncIssues : ComponentBase, IDisposable
{
    [Inject] private IToastService Toast { get; set; } = null!;
    [Inject] private IConnectivityService Connectivity { get; set; } = null!;
    [Inject] private IOutboxSyncService OutboxSync { get; set; } = null!;

    /// <summary>
    /// Starts at zero failed and zero pending, so the first render, before any read completes,
    /// shows no bar.
    /// </summary>
    private SyncBacklog backlog = new(0, 0);
    private List<SyncIssue> issues = [];
    /// <summary>
    /// Set by OpenAsync, kept in step by VisibleChanged when the user closes the dialog, and
    /// cleared once a discard empties the list.
    /// </summary>
    private bool show;
    /// <summary>
    /// Shared by retry and discard: it disables the buttons and makes a second click return at
    /// once, so only one outbox operation runs at a time.
    /// </summary>
    private bool busy;
    /// <summary>
    /// Stops a second click on the bar from starting another issue read while the first is still
    /// awaited.
    /// </summary>
    private bool opening;

    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        // Failed entries win over pending ones. With 2 failed and 5 pending, only the clickable
        // bar appears, reading "2 lançamentos não foram enviados ao servidor."
        if (backlog.Failed > 0)
        {
            __builder.OpenElement(0, "button");
            __builder.AddAttribute(1, "type", "button");
            __builder.AddAttribute(2, "class", "sync-bar sync-bar-failed");
            __builder.AddAttribute(3, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OpenAsync));
            __builder.AddContent(4, backlog.Failed == 1
                ? "1 lançamento não foi enviado ao servidor."
                : backlog.Failed + " lançamentos não foram enviados ao servidor.");
            __builder.AddContent(5, " ");
            __builder.AddMarkupContent(6, "<u>Ver</u>");
            __builder.CloseElement();
        }
        else if (backlog.Pending > 0 && Connectivity.IsOnline)
        {
            // Offline, "X pendentes" é esperado e esta barra dizia o contrário.
            __builder.OpenElement(7, "div");
            __builder.AddAttribute(8, "class", "sync-bar sync-bar-pending");
            __builder.AddContent(9, backlog.Pending == 1
                ? "1 lançamento aguardando envio ao servidor."
                : backlog.Pending + " lançamentos aguardando envio ao servidor.");
            __builder.CloseElement();
        }

        __builder.OpenComponent<SfDialog>(10);
        __builder.AddAttribute(11, "Width", "min(520px, 94vw)");
        __builder.AddAttribute(12, "IsModal", true);
        __builder.AddAttribute(13, "ShowCloseIcon", true);
        __builder.AddAttribute(14, "Header", "Não enviados ao servidor");
        __builder.AddAttribute(15, "Visible", show);
        // Two-way binding keeps show false after the user closes the dialog, so later refreshes
        // stop reloading the issue list.
        __builder.AddAttribute(16, "VisibleChanged", EventCallback.Factory.Create<bool>(this, __value => show = __value));
        __builder.AddAttribute(17, "ChildContent", (RenderFragment)(__builder2 =>
        {
            __builder2.OpenComponent<DialogTemplates>(18);
            __builder2.AddAttribute(19, "Content", (RenderFragment)(__builder3 =>
            {
                if (issues.Count == 0)
                {
                    __builder3.AddMarkupContent(20, "<p class=\"sync-empty\">Nenhum lançamento pendente.</p>");
                }
                else
                {
                    __builder3.OpenElement(21, "ul");
                    __builder3.AddAttribute(22, "class", "sync-list");
                    // Each button lambda captures the issue from its own iteration, so every row
                    // acts on its own entry.
                    foreach (SyncIssue issue in issues)
                    {
                        __builder3.OpenElement(23, "li");
                        __builder3.OpenElement(24, "div");
                        __builder3.AddAttribute(25, "class", "sync-title");
                        __builder3.AddContent(26, issue.Title);
                        __builder3.CloseElement();

                        if (!string.IsNullOrWhiteSpace(issue.Error))
                        {
                            __builder3.OpenElement(27, "div");
                            __builder3.AddAttribute(28, "class", "sync-error");
                            __builder3.AddContent(29, issue.Error);
                            __builder3.CloseElement();
                        }

                        __builder3.OpenElement(30, "div");
                        __builder3.AddAttribute(31, "class", "sync-actions");

                        __builder3.OpenComponent<SfButton>(32);
                        __builder3.AddAttribute(33, "CssClass", "e-flat e-small");
                        __builder3.AddAttribute(34, "Disabled", busy);
                        __builder3.AddAttribute(35, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => DiscardAsync(issue)));
                        __builder3.AddAttribute(36, "ChildContent", (RenderFragment)(__builder4 =>
                        {
                            __builder4.AddContent(37, "Descartar");
                        }));
                        __builder3.CloseComponent();

                        __builder3.AddMarkupContent(38, "\r\n                                ");

                        __builder3.OpenComponent<SfButton>(39);
                        __builder3.AddAttribute(40, "CssClass", "e-primary e-small");
                        // Retry needs the network, so it is also disabled offline. Discard is
                        // blocked only by busy.
                        __builder3.AddAttribute(41, "Disabled", busy || !Connectivity.IsOnline);
                        __builder3.AddAttribute(42, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => RetryAsync(issue)));
                        __builder3.AddAttribute(43, "ChildContent", (RenderFragment)(__builder4 =>
                        {
                            // Waiting entries have not failed yet, so the button offers to send
                            // now instead of retrying.
                            __builder4.AddContent(44, issue.Waiting ? "Enviar agora" : "Tentar de novo");
                        }));
                        __builder3.CloseComponent();

                        __builder3.CloseElement();
                        __builder3.CloseElement();
                    }
                    __builder3.CloseElement();
                }
            }));
            __builder2.CloseComponent();
        }));
        __builder.CloseComponent();
    }

    protected override async Task OnInitializedAsync()
    {
        // The handlers are attached before the first read, so a change that arrives while the read
        // is awaited still triggers another refresh.
        OutboxSync.BacklogChanged += OnChanged;
        Connectivity.Changed += OnConnectivityChanged;
        await RefreshAsync();
    }

    // O aviso pode vir de outra thread — render na própria do Blazor.
    private void OnChanged() => InvokeAsync(RefreshAsync);

    /// <summary>
    /// The connectivity flag is ignored. A re-read is enough because both the pending bar and the
    /// retry button check IsOnline when rendering.
    /// </summary>
    private void OnConnectivityChanged(bool _) => InvokeAsync(RefreshAsync);

    private async Task RefreshAsync()
    {
        try
        {
            // Only this read runs while the dialog is closed, which keeps background refreshes
            // cheap.
            backlog = await OutboxSync.GetBacklogAsync();

            if (show)
            {
                issues = await OutboxSync.GetIssuesAsync();
            }
        }
        catch
        {
            // Leitura do outbox falhou — o próximo evento/aberto do dialog tenta de novo.
        }
        // Runs even after a failed read, so the component renders again with whatever values it
        // already had.
        StateHasChanged();
    }

    private async Task OpenAsync()
    {
        if (opening)
        {
            return;
        }
        opening = true;
        try
        {
            issues = await OutboxSync.GetIssuesAsync();
            // The dialog opens only after the list has loaded. If the read throws, finally still
            // clears opening and the dialog stays closed.
            show = true;
        }
        finally
        {
            opening = false;
        }
    }

    private async Task RetryAsync(SyncIssue issue)
    {
        if (busy)
        {
            return;
        }
        busy = true;
        try
        {
            await OutboxSync.RetryAsync(issue);
        }
        finally
        {
            // Clearing the flag in finally keeps a throwing retry from leaving the buttons
            // disabled. The exception then propagates, and the refresh below is skipped.
            busy = false;
        }
        await RefreshAsync();
    }

    private async Task DiscardAsync(SyncIssue issue)
    {
        if (busy)
        {
            return;
        }
        busy = true;
        try
        {
            // The confirmation sits inside the try. If the user cancels, the return still clears
            // busy through finally and skips the refresh.
            if (!await Toast.ConfirmAsync(
                $"Descartar \"{issue.Title}\"? Ele não será enviado ao servidor.",
                "Descartar", "Descartar", "Cancelar"))
            {
                return;
            }
            await OutboxSync.DiscardAsync(issue);
        }
        finally
        {
            busy = false;
        }
        await RefreshAsync();
        // The refresh has just reloaded issues because show is still true. After the last entry is
        // discarded the list is empty and the dialog closes; the event callback's re-render then
        // applies this.
        if (issues.Count == 0)
        {
            show = false;
        }
    }

    /// <summary>
    /// Removes both handlers so the services stop calling refreshes on a component that is gone.
    /// </summary>
    public void Dispose()
    {
        OutboxSync.BacklogChanged -= OnChanged;
        Connectivity.Changed -= OnConnectivityChanged;
    }
}
