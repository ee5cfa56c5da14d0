/*
 * Shows and controls a store's state on the iFood integration: the operations and their checks,
 * the merchant data, the active and scheduled pauses with controls to pause or reopen, and the
 * weekly opening hours. On startup, Load fetches the store once through IIFoodApiService, then
 * AutoRefresh polls it on a timer through Refresh until Dispose cancels the shared token source.
 * User actions go through Run, which checks connectivity, holds isBusy and shows a toast on
 * failure; a successful action is followed by Load, so the screen always shows what the service
 * returned. The render tree is built by hand from the store, isLoading, isBusy and loadError
 * fields, with one SectionPanel per block.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading;
using System.Threading.Tasks;
using RalriVan.Components.Shared;
using RalriVan.Models;
using RalriVan.Services.IFood.Interfaces;
using RalriVan.Services.Notification.Interfaces;
using RalriVan.Services.Offline;
using RalriVan.Shared.Enums;
using RalriVan.Shared.Models.IFood;
using RalriVan.Shared.Rules;
using RalriVan.Utilities;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Logging;
using Syncfusion.Blazor.Buttons;
using Syncfusion.Blazor.DropDowns;
using Syncfusion.Blazor.Inputs;
using Syncfusion.Blazor.Spinner;

namespace RalriVan.Components.Pages.IFood;

/// <summary>Status da loja no iFood: o que está fechado, dados da loja, pausas e horários.</summary>
public class IFoodStore : ComponentBase, IDisposable
{
    /// <summary>
    /// Added as a value-less attribute on every element so the scoped stylesheet's selectors match;
    /// the same literal is also written inside the raw markup strings in RenderPauses and
    /// RenderHours, so a change here must be repeated there.
    /// </summary>
    private const string CssScope = "b-ceebtslhst";

    [Inject] private ILogger<IFoodStore> Logger { get; set; } = null!;
    [Inject] private IToastService Toast { get; set; } = null!;
    [Inject] private IConnectivityService Connectivity { get; set; } = null!;
    [Inject] private IIFoodApiService IFoodService { get; set; } = null!;

    /// <summary>
    /// Owned by this component: AutoRefresh listens to its token and Dispose cancels and releases
    /// it.
    /// </summary>
    private readonly CancellationTokenSource refreshCancellation = new();

    /// <summary>
    /// Null both before the first load and after a failed Load; BuildRenderTree then shows the
    /// error panel instead of the store blocks.
    /// </summary>
    private IFoodStoreResponse? store;
    /// <summary>
    /// Only shown while store is null, so an error from a reload that kept the previous store stays
    /// invisible.
    /// </summary>
    private string? loadError;
    /// <summary>
    /// Starts true so the first render, which happens before OnInitializedAsync finishes, shows the
    /// spinner rather than the error panel.
    /// </summary>
    private bool isLoading = true;
    /// <summary>
    /// Set during Load and during Run; it disables the buttons and inputs and makes the timer skip
    /// its tick.
    /// </summary>
    private bool isBusy;
    // Evita que duas atualizações automáticas se sobreponham.
    private bool isRefreshing;
    /// <summary>
    /// Defaults to the first reason, so PauseReasons must not be empty or creating the component
    /// throws.
    /// </summary>
    private IFoodPauseReason pauseReason = IFoodStoreRules.PauseReasons[0];
    private string? pauseNote;

    /// <summary>
    /// Sequence numbers passed to the builder must stay fixed for each source position and unique
    /// in this component, because the renderer compares them to diff renders; new elements need new
    /// numbers, not reused ones.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Only the first load has no store; later reloads keep the current content on screen and
        // only disable the buttons.
        if (isLoading)
        {
            builder.OpenComponent<SectionPanel>(0);
            builder.AddComponentParameter(1, "Title", "Loja no iFood");
            builder.AddAttribute(2, "ChildContent", (RenderFragment)(content =>
            {
                content.OpenElement(3, "div");
                content.AddAttribute(4, "class", "ifs-loading");
                content.AddAttribute(5, CssScope);
                content.OpenComponent<SfSpinner>(6);
                content.AddComponentParameter(7, "Visible", true);
                content.AddComponentParameter(8, "Size", "24");
                content.CloseComponent();
                content.CloseElement();
            }));
            builder.CloseComponent();
            return;
        }

        if (store == null)
        {
            RenderError(builder);
            return;
        }

        // Captured once so all four blocks render from the same response even if a refresh
        // replaces store meanwhile.
        var current = store;
        RenderStatus(builder, current);
        if (current.Details != null)
        {
            RenderDetails(builder, current.Details);
        }
        RenderPauses(builder, current);
        RenderHours(builder, current);
    }

    private void RenderError(RenderTreeBuilder builder)
    {
        builder.OpenComponent<SectionPanel>(9);
        builder.AddComponentParameter(10, "Title", "Loja no iFood");
        builder.AddAttribute(11, "ChildContent", (RenderFragment)(content =>
        {
            content.OpenElement(12, "p");
            content.AddAttribute(13, "class", "ifs-muted");
            content.AddAttribute(14, CssScope);
            content.AddContent(15, loadError ?? "Não foi possível falar com o servidor da integração iFood agora. Tente de novo.");
            content.CloseElement();
            content.AddMarkupContent(16, " ");
            content.OpenElement(17, "div");
            content.AddAttribute(18, CssScope);
            content.OpenComponent<SfButton>(19);
            content.AddComponentParameter(20, "CssClass", "e-outline");
            content.AddComponentParameter(21, "IconCss", "e-icons e-refresh");
            // Retry runs the same Load as the first fetch; since store is null here, isLoading
            // goes back to true and the spinner shows while it waits.
            content.AddComponentParameter(22, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Load));
            content.AddAttribute(23, "ChildContent", (RenderFragment)(label => label.AddContent(24, "Tentar novamente")));
            content.CloseComponent();
            content.CloseElement();
        }));
        builder.CloseComponent();
    }

    private void RenderStatus(RenderTreeBuilder builder, IFoodStoreResponse current)
    {
        builder.OpenComponent<SectionPanel>(25);
        builder.AddComponentParameter(26, "Title", current.Name ?? "Loja no iFood");
        builder.AddComponentParameter(27, "Subtitle", current.Address);
        builder.AddAttribute(28, "Actions", (RenderFragment)(actions =>
        {
            actions.OpenComponent<SfButton>(29);
            actions.AddComponentParameter(30, "CssClass", "e-flat");
            actions.AddComponentParameter(31, "IconCss", "e-icons e-refresh");
            actions.AddComponentParameter(32, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Load));
            // Only isBusy disables the button; a timer refresh in progress does not.
            actions.AddComponentParameter(33, "Disabled", isBusy);
            actions.AddAttribute(34, "ChildContent", (RenderFragment)(label => label.AddContent(35, "Atualizar")));
            actions.CloseComponent();
        }));
        builder.AddAttribute(36, "ChildContent", (RenderFragment)(content =>
        {
            content.OpenElement(37, "div");
            content.AddAttribute(38, "class", "ifs-operations");
            content.AddAttribute(39, CssScope);
            foreach (var operation in current.Operations)
            {
                content.OpenElement(40, "div");
                // The same state drives the CSS of the row and of the state badge, so a row and
                // its label always share a colour class.
                content.AddAttribute(41, "class", "ifs-operation " + IntegrationDisplay.IFoodStoreStateCss(operation.State));
                content.AddAttribute(42, CssScope);
                content.OpenElement(43, "span");
                content.AddAttribute(44, "class", "ifs-operation-name");
                content.AddAttribute(45, CssScope);
                content.AddContent(46, IntegrationDisplay.IFoodOperation(operation.Operation));
                content.CloseElement();
                content.AddMarkupContent(47, " ");
                content.OpenElement(48, "span");
                content.AddAttribute(49, "class", "da-status " + IntegrationDisplay.IFoodStoreStateCss(operation.State));
                content.AddAttribute(50, CssScope);
                content.AddContent(51, IntegrationDisplay.IFoodStoreState(operation.State));
                content.CloseElement();

                // A null message means nothing to add, so the extra span is left out rather than
                // rendered empty.
                var message = IFoodStoreRules.Message(operation);
                if (message != null)
                {
                    content.OpenElement(52, "span");
                    content.AddAttribute(53, "class", "ifs-muted");
                    content.AddAttribute(54, CssScope);
                    content.AddContent(55, message);
                    content.CloseElement();
                }

                foreach (var check in operation.Checks)
                {
                    content.OpenElement(56, "span");
                    content.AddAttribute(57, "class", "ifs-check " + IntegrationDisplay.IFoodStoreStateCss(check.State));
                    content.AddAttribute(58, CssScope);
                    // Falls back to the raw check code when the rules have no text for it, so an
                    // unknown check still shows up.
                    content.AddContent(59, IFoodStoreRules.Message(check) ?? check.Code);
                    content.CloseElement();
                }
                content.CloseElement();
            }
            content.CloseElement();
        }));
        builder.CloseComponent();
    }

    private static void RenderDetails(RenderTreeBuilder builder, IFoodMerchantDetails details)
    {
        builder.OpenComponent<SectionPanel>(60);
        builder.AddComponentParameter(61, "Title", "Dados da loja");
        builder.AddAttribute(62, "ChildContent", (RenderFragment)(content =>
        {
            content.OpenElement(63, "dl");
            content.AddAttribute(64, "class", "ifs-details");
            content.AddAttribute(65, CssScope);
            // Each label and value pair becomes a dt/dd couple wrapped in its own div, keeping
            // pairs together for the grid styling.
            foreach (var (label, value) in IFoodMerchantDisplay.Fields(details))
            {
                content.OpenElement(66, "div");
                content.AddAttribute(67, CssScope);
                content.OpenElement(68, "dt");
                content.AddAttribute(69, CssScope);
                content.AddContent(70, label);
                content.CloseElement();
                content.AddMarkupContent(71, " ");
                content.OpenElement(72, "dd");
                content.AddAttribute(73, CssScope);
                content.AddContent(74, value);
                content.CloseElement();
                content.CloseElement();
            }
            content.CloseElement();

            // The channel strip is left out entirely when the merchant has no operations.
            if (details.Operations.Count > 0)
            {
                content.OpenElement(75, "div");
                content.AddAttribute(76, "class", "ifs-channels");
                content.AddAttribute(77, CssScope);
                foreach (var operation in details.Operations)
                {
                    // One chip per operation and channel pair; for example, an operation with two
                    // channels gives two chips that both carry the operation's name.
                    foreach (var channel in operation.SalesChannels)
                    {
                        content.OpenElement(78, "span");
                        content.AddAttribute(79, "class", "ifs-channel");
                        content.AddAttribute(80, CssScope);
                        content.OpenElement(81, "span");
                        content.AddAttribute(82, "class", "ifs-day");
                        content.AddAttribute(83, CssScope);
                        content.AddContent(84, IFoodMerchantDisplay.Operation(operation.Name));
                        content.CloseElement();
                        content.AddMarkupContent(85, " ");
                        content.OpenElement(86, "span");
                        content.AddAttribute(87, CssScope);
                        content.AddContent(88, IFoodMerchantDisplay.SalesChannel(channel.Name));
                        content.CloseElement();
                        content.AddMarkupContent(89, " ");
                        content.OpenElement(90, "span");
                        // Only an enabled flag is available here, so the badge has just two looks:
                        // ok for active and neutral otherwise.
                        content.AddAttribute(91, "class", "da-status " + (channel.Enabled ? "ok" : "neutral"));
                        content.AddAttribute(92, CssScope);
                        content.AddContent(93, channel.Enabled ? "Ativo" : "Inativo");
                        content.CloseElement();
                        content.CloseElement();
                    }

                    // An operation with no channels still gets a chip with only its name, so it
                    // doesn't vanish from the list.
                    if (operation.SalesChannels.Count == 0)
                    {
                        content.OpenElement(94, "span");
                        content.AddAttribute(95, "class", "ifs-channel");
                        content.AddAttribute(96, CssScope);
                        content.OpenElement(97, "span");
                        content.AddAttribute(98, "class", "ifs-day");
                        content.AddAttribute(99, CssScope);
                        content.AddContent(100, IFoodMerchantDisplay.Operation(operation.Name));
                        content.CloseElement();
                        content.CloseElement();
                    }
                }
                content.CloseElement();
            }
        }));
        builder.CloseComponent();
    }

    private void RenderPauses(RenderTreeBuilder builder, IFoodStoreResponse current)
    {
        builder.OpenComponent<SectionPanel>(101);
        builder.AddComponentParameter(102, "Title", "Pausas");
        builder.AddAttribute(103, "ChildContent", (RenderFragment)(content =>
        {
            // The empty notice and the loop are not exclusive; with no pauses the loop simply adds
            // nothing, and the reason and pause controls below render in both cases.
            if (current.Pauses.Count == 0)
            {
                content.AddMarkupContent(104, "<p class=\"ifs-muted\" b-ceebtslhst>Nenhuma pausa.</p>");
            }

            foreach (var pause in current.Pauses)
            {
                content.OpenElement(105, "div");
                content.AddAttribute(106, "class", "ifs-pause");
                content.AddAttribute(107, CssScope);
                content.OpenElement(108, "div");
                content.AddAttribute(109, CssScope);
                content.OpenElement(110, "span");
                content.AddAttribute(111, "class", "ifs-pause-title");
                content.AddAttribute(112, CssScope);
                content.AddContent(113, pause.Description ?? "Pausa");
                // DateTimeOffset compares instants, so the offset the service used for Start does
                // not affect this check; a pause starting later than now is tagged as scheduled.
                if (pause.Start > DateTimeOffset.UtcNow)
                {
                    content.AddMarkupContent(114, "<span class=\"ifs-scheduled\" b-ceebtslhst>Agendada</span>");
                }
                content.CloseElement();
                content.AddMarkupContent(115, " ");
                content.OpenElement(116, "span");
                content.AddAttribute(117, "class", "ifs-muted");
                content.AddAttribute(118, CssScope);
                // Both ends are converted to the time zone of the process running the component
                // before formatting.
                content.AddContent(119, pause.Start.ToLocalTime().ToString("dd/MM HH:mm"));
                content.AddMarkupContent(120, " até ");
                content.AddContent(121, pause.End.ToLocalTime().ToString("dd/MM HH:mm"));
                content.CloseElement();
                content.CloseElement();

                // A pause with a locked message cannot be reopened from here, so the message
                // replaces the Reabrir button.
                var locked = pause.LockedMessage;
                if (locked != null)
                {
                    content.OpenElement(122, "span");
                    content.AddAttribute(123, "class", "ifs-locked");
                    content.AddAttribute(124, CssScope);
                    content.AddContent(125, locked);
                    content.CloseElement();
                }
                else
                {
                    content.OpenComponent<SfButton>(126);
                    content.AddComponentParameter(127, "CssClass", "e-outline e-danger");
                    // The lambda captures this pause, so the button resumes the pause it was
                    // rendered next to, by its Id.
                    content.AddComponentParameter(128, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Resume(pause)));
                    content.AddComponentParameter(129, "Disabled", isBusy);
                    content.AddAttribute(130, "ChildContent", (RenderFragment)(label => label.AddContent(131, "Reabrir")));
                    content.CloseComponent();
                }
                content.CloseElement();
            }

            content.OpenElement(132, "div");
            content.AddAttribute(133, "class", "ifs-reason");
            content.AddAttribute(134, CssScope);
            content.OpenComponent<SfDropDownList<IFoodPauseReason, ReasonOption>>(135);
            content.AddComponentParameter(136, "DataSource", (IEnumerable<ReasonOption>)reasons);
            content.AddComponentParameter(137, "Placeholder", "Motivo");
            content.AddComponentParameter(138, "FloatLabelType", FloatLabelType.Always);
            content.AddComponentParameter(139, "Enabled", !isBusy);
            content.AddComponentParameter(140, "Value", pauseReason);
            // Value, ValueChanged and ValueExpression together form the two-way binding, so a
            // choice made in the list is written to pauseReason and used by the next Pause.
            content.AddComponentParameter(141, "ValueChanged",
                EventCallback.Factory.Create<IFoodPauseReason>(this, value => pauseReason = value));
            content.AddComponentParameter(142, "ValueExpression", (Expression<Func<IFoodPauseReason>>)(() => pauseReason));
            content.AddAttribute(143, "ChildContent", (RenderFragment)(fields =>
            {
                fields.OpenComponent<DropDownListFieldSettings>(144);
                // These strings must match the property names of ReasonOption, or the list shows
                // no text and binds no value.
                fields.AddComponentParameter(145, "Text", "Text");
                fields.AddComponentParameter(146, "Value", "Value");
                fields.CloseComponent();
            }));
            content.CloseComponent();
            content.AddMarkupContent(147, " ");
            content.OpenComponent<SfTextBox>(148);
            content.AddComponentParameter(149, "Value", pauseNote);
            // Updated on every keystroke, not on blur, so a pause button clicked right after
            // typing sends the full note.
            content.AddComponentParameter(150, "Input",
                EventCallback.Factory.Create<InputEventArgs>(this, (InputEventArgs e) => pauseNote = e.Value));
            content.AddComponentParameter(151, "Placeholder", "Observação");
            content.AddComponentParameter(152, "FloatLabelType", FloatLabelType.Always);
            content.AddComponentParameter(153, "Enabled", !isBusy);
            content.CloseComponent();
            content.CloseElement();
            content.AddMarkupContent(154, " ");

            content.OpenElement(155, "div");
            content.AddAttribute(156, "class", "ifs-actions");
            content.AddAttribute(157, CssScope);
            content.OpenComponent<SfButton>(158);
            content.AddComponentParameter(159, "CssClass", "e-outline");
            content.AddComponentParameter(160, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Pause(30)));
            content.AddComponentParameter(161, "Disabled", isBusy);
            content.AddAttribute(162, "ChildContent", (RenderFragment)(label => label.AddContent(163, "Pausar 30 min")));
            content.CloseComponent();
            content.AddMarkupContent(164, " ");
            content.OpenComponent<SfButton>(165);
            content.AddComponentParameter(166, "CssClass", "e-outline");
            content.AddComponentParameter(167, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Pause(60)));
            content.AddComponentParameter(168, "Disabled", isBusy);
            content.AddAttribute(169, "ChildContent", (RenderFragment)(label => label.AddContent(170, "Pausar 1 h")));
            content.CloseComponent();
            content.AddMarkupContent(171, " ");
            content.OpenComponent<SfButton>(172);
            content.AddComponentParameter(173, "CssClass", "e-outline");
            // The minute count is computed when clicked, not when rendered, so a page left open
            // for hours still pauses until the real end of the day.
            content.AddComponentParameter(174, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Pause(MinutesUntilEndOfDay())));
            content.AddComponentParameter(175, "Disabled", isBusy);
            content.AddAttribute(176, "ChildContent", (RenderFragment)(label => label.AddContent(177, "Até o fim do dia")));
            content.CloseComponent();
            content.CloseElement();
        }));
        builder.CloseComponent();
    }

    private static void RenderHours(RenderTreeBuilder builder, IFoodStoreResponse current)
    {
        builder.OpenComponent<SectionPanel>(178);
        builder.AddComponentParameter(179, "Title", "Horários no iFood");
        builder.AddAttribute(180, "ChildContent", (RenderFragment)(content =>
        {
            // Returns out of the fragment only, leaving the panel itself to be closed by the outer
            // builder.
            if (current.OpeningHours.Count == 0)
            {
                content.AddMarkupContent(181, "<p class=\"ifs-muted\" b-ceebtslhst>Nenhum horário cadastrado no iFood.</p>");
                return;
            }

            content.OpenElement(182, "div");
            content.AddAttribute(183, "class", "ifs-hours");
            content.AddAttribute(184, CssScope);
            foreach (var (day, hours) in HoursRows(current.OpeningHours))
            {
                content.OpenElement(185, "span");
                content.AddAttribute(186, "class", "ifs-day");
                content.AddAttribute(187, CssScope);
                content.AddContent(188, day);
                content.CloseElement();
                content.AddMarkupContent(189, " ");
                content.OpenElement(190, "span");
                content.AddAttribute(191, CssScope);
                content.AddContent(192, hours);
                content.CloseElement();
            }
            content.CloseElement();
        }));
        builder.CloseComponent();
    }

    protected override async Task OnInitializedAsync()
    {
        // The token is taken before the await because Dispose may run while Load is pending, and
        // reading Token from a disposed source throws.
        var token = refreshCancellation.Token;
        await Load();
        // Started without being awaited, so initialization ends after the first load and the loop
        // runs for the life of the component.
        _ = AutoRefresh(token);
    }

    /// <summary>Atualiza o status da loja a cada 30 segundos enquanto a página estiver aberta,
    /// pulando a volta se houver uma operação em andamento ou se estiver sem conexão.</summary>
    private async Task AutoRefresh(CancellationToken cancellationToken)
    {
        // Disposed when the loop ends, whether by cancellation or otherwise.
        using var timer = new PeriodicTimer(TimeSpan.FromSeconds(IFoodStoreRules.StatusIntervalSeconds));
        try
        {
            // Cancelling the token makes the wait throw OperationCanceledException, which is how
            // the loop ends after Dispose.
            while (await timer.WaitForNextTickAsync(cancellationToken))
            {
                // A tick is skipped, not queued, when a user action or load holds isBusy, when the
                // last refresh is still running, or when offline; the next tick tries again.
                if (!isBusy && !isRefreshing && Connectivity.IsOnline)
                {
                    // Runs Refresh on the component's dispatcher, so its field writes and
                    // StateHasChanged happen in the renderer's context rather than on the timer's
                    // thread.
                    await InvokeAsync(Refresh);
                }
            }
        }
        catch (OperationCanceledException)
        {
            // O componente foi descartado.
        }
    }

    /// <summary>Atualização silenciosa: não mexe nos botões do usuário e, se falhar,
    /// mantém o que já está na tela.</summary>
    private async Task Refresh()
    {
        // Set before the first await so a tick arriving during the call sees it and skips.
        isRefreshing = true;
        try
        {
            var result = await IFoodService.GetStoreAsync();
            // A failed answer is ignored: store and loadError stay as they were, unlike Load,
            // which clears the store.
            if (result.Success && result.Data != null)
            {
                store = result.Data;
                loadError = null;
                // Needed because this call does not come from an event handler or a lifecycle
                // method, so nothing else triggers a render.
                StateHasChanged();
            }
        }
        catch (Exception exception)
        {
            // O iFood é a fonte: a próxima volta tenta de novo.
            Logger.LogWarning(exception, "[iFood] Falha ao atualizar o status da loja.");
        }
        finally
        {
            isRefreshing = false;
        }
    }

    public void Dispose()
    {
        // Cancel comes first so the AutoRefresh loop wakes and exits; disposing alone would not
        // stop the pending wait.
        refreshCancellation.Cancel();
        refreshCancellation.Dispose();
    }

    private async Task Load()
    {
        // True only when there is nothing to show yet, so the spinner replaces the page only on
        // the first load or after a failed one.
        isLoading = store == null;
        isBusy = true;
        try
        {
            // When offline the current store is kept and only loadError changes; the finally block
            // still clears both flags.
            if (!Connectivity.IsOnline)
            {
                loadError = "Sem conexão com o servidor.";
                return;
            }

            var result = await IFoodService.GetStoreAsync();
            // Any failed answer drops the store, so the error panel replaces the page with the
            // service's message, or the default text when that is null.
            store = result.Success ? result.Data : null;
            loadError = result.Success ? null : result.ErrorMessage;
        }
        catch (Exception exception)
        {
            loadError = ErrorText.Of(exception);
        }
        finally
        {
            // No StateHasChanged here: callers are lifecycle methods or event callbacks, which
            // render after the returned task completes.
            isLoading = false;
            isBusy = false;
        }
    }

    private async Task Pause(int minutes)
    {
        // Run returns false on being offline, on a refusal or on an exception, and has already
        // shown the error toast in each case.
        var ok = await Run(async () =>
        {
            var result = await IFoodService.PauseAsync(
                new IFoodPauseRequest(minutes, pauseNote, pauseReason));
            return (result.Success, result.ErrorMessage);
        });
        if (!ok) return;

        // Only the note is cleared after success; the chosen reason stays for the next pause.
        pauseNote = null;
        Toast.Success("Loja pausada no iFood.");
        // Reloads the store so the new pause appears in the list; Load sets and clears isBusy on
        // its own.
        await Load();
    }

    private async Task Resume(IFoodPauseResponse pause)
    {
        var ok = await Run(async () =>
        {
            var result = await IFoodService.ResumeAsync(pause.Id);
            return (result.Success, result.ErrorMessage);
        });
        if (!ok) return;

        Toast.Success("Pausa removida.");
        // Reloads so the removed pause leaves the list and the operation states update.
        await Load();
    }

    /// <summary>
    /// The action returns success and an error text; the text is used only when success is false,
    /// and a null one falls back to a generic refusal message.
    /// </summary>
    private async Task<bool> Run(Func<Task<(bool Success, string? Error)>> action)
    {
        if (!Connectivity.IsOnline)
        {
            // Returns before setting isBusy, so the buttons stay enabled while offline.
            Toast.Error("Sem conexão com o servidor.");
            return false;
        }

        // When the async handler first yields, the framework renders, so the buttons appear
        // disabled while the call is pending.
        isBusy = true;
        try
        {
            var (success, error) = await action();
            if (!success) Toast.Error(error ?? "O iFood recusou a operação.");
            return success;
        }
        catch (Exception exception)
        {
            Toast.Error(ErrorText.Of(exception));
            return false;
        }
        finally
        {
            // Cleared on every path, including an exception, so the buttons are never left
            // disabled.
            isBusy = false;
        }
    }

    /// <summary>Pausa até um minuto antes da virada do dia no horário de Brasília,
    /// com no mínimo um minuto.</summary>
    private static int MinutesUntilEndOfDay()
    {
        var now = StoreRules.BrazilNow();
        var endOfDay = now.Date.AddDays(1);
        // Example: at 22:30:20 there are 89 min 40 s left, truncated to 89, minus one gives 88; at
        // 23:59:30 the result would be -1, so Math.Max raises it to 1.
        return Math.Max(1, (int)(endOfDay - now).TotalMinutes - 1);
    }

    /// <summary>Um dia por linha, com os turnos do dia em ordem de início.</summary>
    private static IEnumerable<(string Day, string Hours)> HoursRows(IEnumerable<IFoodShiftResponse> shifts)
    {
        // Day order comes from OpeningHoursRules.Week and days with no shifts are dropped; each
        // end time is Start plus DurationMinutes. Example: Monday shifts at 18:00 for 240 min and
        // at 11:00 for 180 min give one row, "11:00 às 14:00, 18:00 às 22:00".
        return OpeningHoursRules.Week
            .Select(day => (Day: day, Shifts: shifts.Where(s => s.Day == day)
                .OrderBy(s => s.Start)
                .ToList()))
            .Where(x => x.Shifts.Count > 0)
            .Select(x => (OpeningHoursRules.DayName(x.Day),
                string.Join(", ", x.Shifts.Select(s =>
                    $"{s.Start:hh\\:mm} às {s.Start.Add(TimeSpan.FromMinutes(s.DurationMinutes)):hh\\:mm}"))));
    }

    /// <summary>
    /// Its property names are the field names given to DropDownListFieldSettings in RenderPauses,
    /// so renaming them breaks the list binding.
    /// </summary>
    private sealed record ReasonOption(IFoodPauseReason Value, string Text);

    /// <summary>Opções do seletor de motivo, montadas uma única vez.</summary>
    private static readonly List<ReasonOption> reasons = IFoodStoreRules.PauseReasons
        .Select(r => new ReasonOption(r, IFoodStoreRules.ReasonName(r)))
        .ToList();
}
