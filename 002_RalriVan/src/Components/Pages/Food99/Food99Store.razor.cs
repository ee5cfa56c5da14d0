/*
 * Loads the 99Food store through IFood99ApiService and renders a panel with its state, open,
 * reopen and close buttons, pause and busy-mode forms, and the order confirmation setting. The
 * render tree is built by hand. BuildRenderTree chooses between a spinner, an error panel with a
 * retry button, or the store panels, and hands each section to a Render method built from the
 * AddButton, AddDropDown and AddMinutes helpers. Every write goes through RunAsync, which checks
 * connectivity, sets busy so the controls are disabled, and replaces store with the response the
 * server returns. LoadAsync runs on initialization and again from the refresh and retry buttons.
 */
using System.Linq.Expressions;
using RalriVan.Components.Shared;
using RalriVan.Models;
using RalriVan.Shared.Enums;
using RalriVan.Shared.Models.Food99;
using RalriVan.Shared.Rules;
using RalriVan.Services.Food99.Interfaces;
using RalriVan.Services.Notification.Interfaces;
using RalriVan.Services.Offline;
using RalriVan.Utilities;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Syncfusion.Blazor.Buttons;
using Syncfusion.Blazor.DropDowns;
using Syncfusion.Blazor.Inputs;
using Syncfusion.Blazor.Spinner;

namespace RalriVan.Components.Pages.Food99;

/// <summary>
/// Painel da 99Food: loja (estado, abrir/fechar, pausar, ocupado) e o formato
/// de confirmação (<c>confirmationMethod</c>). Toda operação aqui age SOMENTE
/// na 99Food — nunca no iFood.
/// </summary>
public class Food99Store : ComponentBase
{
    /// <summary>
    /// Shown when a call fails without an error message, and by the error panel when loadError is
    /// null.
    /// </summary>
    private const string ServerDown = "Não foi possível falar com o servidor da integração 99Food agora. Tente de novo.";

    [Inject] private IToastService Toast { get; set; } = default!;
    [Inject] private IConnectivityService Connectivity { get; set; } = default!;
    [Inject] private IFood99ApiService Food99Service { get; set; } = default!;

    /// <summary>
    /// Starts true so the first render, before LoadAsync finishes, shows the spinner rather than
    /// the error panel.
    /// </summary>
    private bool loading = true;
    /// <summary>
    /// True while a request is in flight. Buttons receive it as Disabled, and the dropdowns and
    /// numeric boxes receive it as Enabled = !busy.
    /// </summary>
    private bool busy;
    /// <summary>
    /// Message from the last failed load. It is cleared on a successful load and shown only while
    /// store is null.
    /// </summary>
    private string? loadError;

    /// <summary>Última loja carregada da API.</summary>
    private Food99StoreResponse? store;

    // Entradas dos formulários.
    Food99PauseTime pauseTime = Food99PauseTime.EndOfDay;
    Food99PauseReason pauseReason = Food99PauseReason.Other;
    /// <summary>
    /// Form defaults for busy mode. The numeric boxes limit duration to 1–180 and the extra
    /// preparation time to 1–30.
    /// </summary>
    int busyMinutes = 60;
    int busyDelay = 15;
    /// <summary>
    /// Overwritten with the store's own method on each successful load, so the dropdown starts from
    /// the server value.
    /// </summary>
    Food99ConfirmMethod confirmMethod = Food99ConfirmMethod.AppAndApi;

    /// <summary>
    /// Built once for the type from every enum value, with labels from Food99StoreRules. The same
    /// lists are shared by all instances.
    /// </summary>
    static readonly IReadOnlyList<Option<Food99PauseTime>> pauseTimes =
        Enum.GetValues<Food99PauseTime>().Select(t => new Option<Food99PauseTime>(t, Food99StoreRules.PauseTimeName(t))).ToList();
    static readonly IReadOnlyList<Option<Food99ConfirmMethod>> confirmMethods =
        Enum.GetValues<Food99ConfirmMethod>().Select(m => new Option<Food99ConfirmMethod>(m, Food99StoreRules.ConfirmMethodName(m))).ToList();
    static readonly IReadOnlyList<Option<Food99PauseReason>> pauseReasons =
        Enum.GetValues<Food99PauseReason>().Select(r => new Option<Food99PauseReason>(r, Food99StoreRules.PauseReasonName(r))).ToList();

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "f99");

        // While loading, only the spinner is shown. If loading has finished without a store
        // (offline or a failed call), the error panel is shown. Otherwise the store panels are
        // shown.
        if (loading)
        {
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "f99-loading");
            builder.OpenComponent<SfSpinner>(4);
            builder.AddComponentParameter(5, "Visible", true);
            builder.AddComponentParameter(6, "Size", "28");
            builder.CloseComponent();
            builder.CloseElement();
        }
        else if (store is null)
        {
            // Reached after the first load fails, or after a later load fails, because LoadAsync
            // then sets store to null.
            builder.OpenComponent<SectionPanel>(7);
            builder.AddAttribute(8, "ChildContent", (RenderFragment)RenderLoadError);
            builder.CloseComponent();
        }
        else
        {
            builder.OpenComponent<SectionPanel>(9);
            // Falls back to a generic title when the API returns no name.
            builder.AddComponentParameter(10, "Title", store.Name ?? "Loja na 99Food");
            builder.AddComponentParameter(11, "Subtitle", store.Address);
            builder.AddAttribute(12, "Actions", (RenderFragment)RenderStoreActions);
            builder.AddAttribute(13, "ChildContent", (RenderFragment)RenderStoreBody);
            builder.CloseComponent();

            // The pause and busy forms are rendered only while the store is Open. Any other state
            // hides them.
            if (store.State == Food99StoreState.Open)
            {
                builder.OpenComponent<SectionPanel>(14);
                builder.AddComponentParameter(15, "Title", "Pausar");
                builder.AddAttribute(16, "ChildContent", (RenderFragment)RenderPause);
                builder.CloseComponent();

                builder.OpenComponent<SectionPanel>(17);
                builder.AddComponentParameter(18, "Title", "Modo ocupado");
                builder.AddAttribute(19, "ChildContent", (RenderFragment)RenderBusy);
                builder.CloseComponent();
            }

            builder.OpenComponent<SectionPanel>(20);
            builder.AddComponentParameter(21, "Title", "Configuração");
            builder.AddAttribute(22, "ChildContent", (RenderFragment)RenderSettings);
            builder.CloseComponent();
        }

        builder.CloseElement();
    }

    private void RenderLoadError(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "p");
        builder.AddAttribute(1, "class", "f99-muted");
        // Prefers the load's own error text; falls back to the generic server message.
        builder.AddContent(2, loadError ?? ServerDown);
        builder.CloseElement();
        builder.AddMarkupContent(3, " ");
        builder.OpenElement(4, "div");
        // No disabled argument is passed here, so the retry button keeps no Disabled parameter and
        // stays clickable even while busy.
        AddButton(builder, 5, "e-outline", LoadAsync, "Tentar novamente", icon: "e-icons e-refresh");
        builder.CloseElement();
    }

    private void RenderStoreActions(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "span");
        builder.AddAttribute(1, "class", "da-status " + IntegrationDisplay.Food99StateCss(store!.State));
        builder.AddContent(2, Food99StoreRules.StateName(store.State));
        builder.CloseElement();
        builder.AddMarkupContent(3, " ");
        AddButton(builder, 4, "e-flat", LoadAsync, "Atualizar", busy, "e-icons e-refresh");
    }

    private void RenderStoreBody(RenderTreeBuilder builder)
    {
        // The alert reads "Indisponível na 99Food". A colon and the reason are added only when the
        // reason is not blank, and an "até" suffix is added only when an end time exists, shown in
        // local time as day/month hour:minute.
        if (!store!.Available)
        {
            builder.OpenElement(0, "p");
            builder.AddAttribute(1, "class", "f99-alert");
            builder.AddContent(2, "Indisponível na 99Food");
            builder.AddContent(3, string.IsNullOrWhiteSpace(store.UnavailableReason) ? "" : ": " + store.UnavailableReason);

            if (store.UnavailableUntil is { } until)
            {
                builder.OpenElement(4, "span");
                builder.AddContent(5, " · até " + until.ToLocalTime().ToString("dd/MM HH:mm"));
                builder.CloseElement();
            }

            builder.CloseElement();
        }

        builder.OpenElement(6, "div");
        builder.AddAttribute(7, "class", "f99-actions");

        // A Closed store gets "Reabrir", which sends ReopenClosed. Any state other than Open or
        // Closed gets "Abrir", which sends Open. An Open store gets no open button.
        if (store.State == Food99StoreState.Closed)
        {
            AddButton(builder, 8, "e-success", () => SetStatusAsync(Food99StoreAction.ReopenClosed), "Reabrir", busy);
        }
        else if (store.State != Food99StoreState.Open)
        {
            AddButton(builder, 9, "e-success", () => SetStatusAsync(Food99StoreAction.Open), "Abrir", busy);
        }

        // Close is offered in every state except Closed. It goes through CloseAsync, so the user
        // must confirm first.
        if (store.State != Food99StoreState.Closed)
        {
            AddButton(builder, 10, "e-outline e-danger", CloseAsync, "Fechar", busy);
        }

        builder.CloseElement();
    }

    private void RenderPause(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "f99-row");
        // The lambda writes the selection back into pauseTime. The expression feeds
        // ValueExpression for the same field.
        AddDropDown(builder, 2, pauseTimes, "Tempo", pauseTime, v => pauseTime = v, () => pauseTime);
        builder.AddMarkupContent(3, " ");
        AddDropDown(builder, 4, pauseReasons, "Motivo", pauseReason, v => pauseReason = v, () => pauseReason);
        builder.AddMarkupContent(5, " ");
        // Sends the pauseTime and pauseReason currently selected in the two dropdowns.
        AddButton(builder, 6, "e-outline", () => SetStatusAsync(Food99StoreAction.Pause), "Pausar", busy);
        builder.CloseElement();
    }

    private void RenderBusy(RenderTreeBuilder builder)
    {
        // store.Busy is the server's busy mode, not the component's busy flag. When it is on, only
        // a status line built from the server's minutes and an off button are shown, and the
        // return skips the form.
        if (store!.Busy)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "f99-row");
            builder.OpenElement(2, "span");
            builder.AddAttribute(3, "class", "da-status warn");
            builder.AddContent(4, $"Ocupado · +{store.BusyDelayMinutes} min de preparo por {store.BusyMinutes} min");
            builder.CloseElement();
            builder.AddMarkupContent(5, " ");
            AddButton(builder, 6, "e-outline", () => SetBusyAsync(false), "Desligar", busy);
            builder.CloseElement();
            return;
        }

        builder.OpenElement(7, "div");
        builder.AddAttribute(8, "class", "f99-row");
        // The maximum passed here becomes the numeric box's Max: 180 for duration, 30 for extra
        // preparation time.
        AddMinutes(builder, 9, 180, "Duração (min)", busyMinutes, v => busyMinutes = v, () => busyMinutes);
        builder.AddMarkupContent(10, " ");
        AddMinutes(builder, 11, 30, "Preparo a mais (min)", busyDelay, v => busyDelay = v, () => busyDelay);
        builder.AddMarkupContent(12, " ");
        AddButton(builder, 13, "e-outline", () => SetBusyAsync(true), "Ligar", busy);
        builder.CloseElement();
    }

    private void RenderSettings(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "f99-row");
        AddDropDown(builder, 2, confirmMethods, "Aceite de pedidos", confirmMethod, v => confirmMethod = v, () => confirmMethod);
        builder.CloseElement();
        // A static list rendered as raw markup. No control reads or writes these items.
        builder.AddMarkupContent(3, "<ul class=\"f99-settings\"><li>Pedidos de cancelamento e reembolso do cliente</li>\r\n            <li>Horários de funcionamento</li></ul>\r\n        ");
        builder.OpenElement(4, "div");
        // Sends only the confirmation method selected in the dropdown above.
        AddButton(builder, 5, "e-primary", ApplySettingsAsync, "Aplicar", busy);
        builder.CloseElement();
    }

    private void AddButton(RenderTreeBuilder builder, int sequence, string css, Func<Task> onClick, string text, bool? disabled = null, string? icon = null)
    {
        // The region gives the helper its own sequence-number scope. That lets its fixed 0–5
        // numbers repeat across calls that share one builder, such as the several buttons in
        // RenderStoreBody.
        builder.OpenRegion(sequence);
        builder.OpenComponent<SfButton>(0);
        builder.AddComponentParameter(1, "CssClass", css);

        if (icon is not null)
        {
            builder.AddComponentParameter(2, "IconCss", icon);
        }

        // The callback is created with this as receiver. After the handler's task completes, the
        // component re-renders, which is how busy and store changes reach the screen.
        builder.AddComponentParameter(3, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, onClick));

        // Disabled is set only when a value is passed; otherwise the parameter is left unset.
        if (disabled is not null)
        {
            builder.AddComponentParameter(4, "Disabled", disabled.Value);
        }

        builder.AddAttribute(5, "ChildContent", (RenderFragment)(content => content.AddContent(0, text)));
        builder.CloseComponent();
        builder.CloseRegion();
    }

    private void AddDropDown<T>(RenderTreeBuilder builder, int sequence, IEnumerable<Option<T>> source, string placeholder, T value, Action<T> changed, Expression<Func<T>> expression)
    {
        builder.OpenRegion(sequence);
        // The list is typed by value and by Option<T>. The field settings below map the record's
        // Text and Value properties to the displayed label and the bound value.
        builder.OpenComponent<SfDropDownList<T, Option<T>>>(0);
        builder.AddComponentParameter(1, "DataSource", source);
        builder.AddComponentParameter(2, "Placeholder", placeholder);
        builder.AddComponentParameter(3, "FloatLabelType", FloatLabelType.Always);
        builder.AddComponentParameter(4, "Enabled", !busy);
        builder.AddComponentParameter(5, "Value", value);
        // Value, ValueChanged and ValueExpression together act as a two-way binding on the field
        // chosen by the caller.
        builder.AddComponentParameter(6, "ValueChanged", EventCallback.Factory.Create<T>(this, changed));
        builder.AddComponentParameter(7, "ValueExpression", expression);
        builder.AddAttribute(8, "ChildContent", (RenderFragment)(fields =>
        {
            fields.OpenComponent<DropDownListFieldSettings>(0);
            fields.AddComponentParameter(1, "Text", "Text");
            fields.AddComponentParameter(2, "Value", "Value");
            fields.CloseComponent();
        }));
        builder.CloseComponent();
        builder.CloseRegion();
    }

    private void AddMinutes(RenderTreeBuilder builder, int sequence, int max, string placeholder, int value, Action<int> changed, Expression<Func<int>> expression)
    {
        builder.OpenRegion(sequence);
        builder.OpenComponent<SfNumericTextBox<int>>(0);
        // The minimum is fixed at 1 and the maximum comes from the caller, so neither busy-mode
        // field accepts zero.
        builder.AddComponentParameter(1, "Min", 1);
        builder.AddComponentParameter(2, "Max", max);
        builder.AddComponentParameter(3, "Format", "n0");
        builder.AddComponentParameter(4, "Placeholder", placeholder);
        builder.AddComponentParameter(5, "FloatLabelType", FloatLabelType.Always);
        builder.AddComponentParameter(6, "Enabled", !busy);
        builder.AddComponentParameter(7, "Value", value);
        builder.AddComponentParameter(8, "ValueChanged", EventCallback.Factory.Create<int>(this, changed));
        builder.AddComponentParameter(9, "ValueExpression", expression);
        builder.CloseComponent();
        builder.CloseRegion();
    }

    /// <summary>
    /// The first load runs from initialization. Refresh and retry reuse the same method.
    /// </summary>
    protected override Task OnInitializedAsync() => LoadAsync();

    private async Task LoadAsync()
    {
        // The spinner appears only when no store is loaded yet. A refresh of an existing store
        // keeps the panels visible and relies on busy to disable them.
        loading = store is null;
        busy = true;

        try
        {
            // When offline, the method returns early; the finally block still clears loading and
            // busy. If a store is already loaded it stays on screen, and this error is not shown
            // because the error panel appears only when store is null.
            if (!Connectivity.IsOnline)
            {
                loadError = "Sem conexão com o servidor.";
                return;
            }

            var result = await Food99Service.GetStoreAsync();
            // A failed call drops the current store, which replaces all panels with the error
            // panel on the next render.
            store = result.Success ? result.Data : null;
            loadError = result.Success ? null : result.ErrorMessage;
            // Keeps the user's current selection when no store came back.
            confirmMethod = store?.ConfirmMethod ?? confirmMethod;
        }
        finally
        {
            loading = false;
            busy = false;
        }
    }

    // Fecha a loja na 99Food — pede confirmação antes de aplicar.
    private async Task CloseAsync()
    {
        // The Close action is sent only when the confirmation dialog resolves true. Cancelling
        // does nothing.
        if (await Toast.ConfirmAsync("A loja fica fechada na 99Food até ser reaberta aqui.", "Fechar loja", "Fechar", "Voltar"))
        {
            await SetStatusAsync(Food99StoreAction.Close);
        }
    }

    /// <summary>
    /// Only Pause sends a time and a reason. Open, ReopenClosed and Close send null for both.
    /// </summary>
    private Task SetStatusAsync(Food99StoreAction action) =>
        RunAsync(() => Food99Service.SetStatusAsync(new Food99StoreStatusRequest(
            action,
            action == Food99StoreAction.Pause ? pauseTime : null,
            action == Food99StoreAction.Pause ? pauseReason : null)), "Pedido enviado à 99Food.");

    /// <summary>
    /// Turning busy mode off sends null duration and delay. Turning it on sends the current form
    /// values, for example 60 and 15 by default.
    /// </summary>
    private Task SetBusyAsync(bool on) =>
        RunAsync(() => Food99Service.SetBusyAsync(new Food99BusyRequest(
            on,
            on ? busyMinutes : null,
            on ? busyDelay : null)), on ? "Modo ocupado ligado." : "Modo ocupado desligado.");

    private Task ApplySettingsAsync() =>
        RunAsync(() => Food99Service.ApplySettingsAsync(new Food99SettingsRequest(confirmMethod)), "Configuração aplicada na 99Food.");

    /// <summary>
    /// Runs every store-changing call and shows a toast with the given success text.
    /// </summary>
    private async Task RunAsync(Func<Task<ApiResult<Food99StoreResponse>>> action, string success)
    {
        // The offline check comes before busy is set, so nothing is disabled and no request is
        // made.
        if (!Connectivity.IsOnline)
        {
            Toast.Error("Sem conexão com o servidor.");
            return;
        }

        busy = true;

        try
        {
            // The first await yields, so the render that follows shows the controls disabled while
            // the request runs.
            var result = await action();

            // A response without data counts as a failure even when Success is true. In every
            // failure case store is left unchanged.
            if (!result.Success || result.Data is null)
            {
                Toast.Error(result.ErrorMessage ?? ServerDown);
                return;
            }

            // The panels are redrawn from the store the server returned, not from the values that
            // were sent.
            store = result.Data;
            Toast.Success(success);
        }
        finally
        {
            busy = false;
        }
    }

    /// <summary>
    /// The property names Value and Text must match the strings given to DropDownListFieldSettings
    /// in AddDropDown.
    /// </summary>
    private sealed record Option<T>(T Value, string Text);
}
