/*
 * Builds the stock mode settings panel by hand with a RenderTreeBuilder, showing a spinner until
 * settings arrive and then one button per stock mode plus an optional low-stock notice.
 * OnInitializedAsync loads the settings from the stock service. A button click runs SelectAsync,
 * which saves the chosen mode, replaces the held settings with the backend's reply and reports the
 * result in a toast. While a save runs, isSaving disables every mode button.
 */
using RalriVan.Models;
using RalriVan.Services.Notification.Interfaces;
using RalriVan.Services.Stock.Interfaces;
using RalriVan.Shared.Enums;
using RalriVan.Shared.Models.Stock;
using RalriVan.Shared.Rules;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Syncfusion.Blazor.Spinner;

namespace RalriVan.Components.Pages.Stock;

/// <summary>Parâmetros do estoque: o modo único que vale para toda a operação.</summary>
public class StockSettings : ComponentBase
{
    /// <summary>
    /// Added without a value to every element, the raw anchor markup included, so style rules keyed
    /// on this attribute reach all of them.
    /// </summary>
    private const string ScopeAttribute = "b-cz38ywrnjs";

    /// <summary>
    /// Array order sets the order of the buttons on screen.
    /// </summary>
    private static readonly ModeOption[] Options =
    {
        new(StockMode.Disabled, "Não baixa nada nas vendas."),
        new(StockMode.WarnOnly, "Baixa nas vendas e avisa quando um insumo fica baixo. Nunca trava a venda."),
        new(StockMode.Block, "Baixa nas vendas e não deixa lançar pedido sem insumo suficiente.")
    };

    [Inject] private IToastService Toast { get; set; } = default!;
    [Inject] private IStockService StockService { get; set; } = default!;

    private StockSettingsResponse? settings;
    private bool isSaving;

    /// <summary>Monta as opções de modo e o aviso de insumos baixos.</summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Sequence numbers are fixed literals per source position, and the loop reuses 9 to 23 for
        // each option, which is how Blazor diffs repeated content.
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "ss");
        builder.AddAttribute(2, ScopeAttribute);
        if (settings is null)
        {
            builder.OpenComponent<SfSpinner>(3);
            builder.AddComponentParameter(4, "Visible", true);
            builder.AddComponentParameter(5, "Size", "24");
            builder.CloseComponent();
        }
        else
        {
            builder.OpenElement(6, "div");
            builder.AddAttribute(7, "class", "ss-options");
            builder.AddAttribute(8, ScopeAttribute);
            foreach (var option in Options)
            {
                builder.OpenElement(9, "button");
                builder.AddAttribute(10, "type", "button");
                // The selected mode yields "ss-option sel" and the others keep a trailing space.
                builder.AddAttribute(11, "class", "ss-option " + (settings.Mode == option.Mode ? "sel" : ""));
                builder.AddAttribute(12, "disabled", isSaving);
                // The foreach variable is new on each pass, so each button's lambda saves its own
                // mode.
                builder.AddAttribute(13, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SelectAsync(option.Mode)));
                builder.AddAttribute(14, ScopeAttribute);
                builder.OpenElement(15, "span");
                builder.AddAttribute(16, "class", "ss-title");
                builder.AddAttribute(17, ScopeAttribute);
                builder.AddContent(18, StockDisplay.Mode(option.Mode));
                builder.CloseElement();
                builder.AddMarkupContent(19, " ");
                builder.OpenElement(20, "span");
                builder.AddAttribute(21, "class", "ss-text");
                builder.AddAttribute(22, ScopeAttribute);
                builder.AddContent(23, option.Text);
                builder.CloseElement();
                builder.CloseElement();
            }
            builder.CloseElement();

            // Hidden in Disabled mode, since that mode deducts nothing from stock.
            if (settings.Mode != StockMode.Disabled && settings.LowCount > 0)
            {
                builder.OpenElement(24, "p");
                builder.AddAttribute(25, "class", "ss-low");
                builder.AddAttribute(26, ScopeAttribute);
                // With LowCount 3 the paragraph reads "3 insumos estão no mínimo ou abaixo."
                // followed by the link.
                builder.AddContent(27, settings.LowCount == 1 ? "1 insumo está" : $"{settings.LowCount} insumos estão");
                builder.AddMarkupContent(28, " no mínimo ou abaixo. ");
                builder.AddMarkupContent(29, $"<a href=\"/stock\" {ScopeAttribute}>Ver insumos</a>");
                builder.CloseElement();
            }
        }
        builder.CloseElement();
    }

    /// <summary>Traz o modo do backend assim que a área abre.</summary>
    protected override async Task OnInitializedAsync()
    {
        var data = await StockService.GetSettingsAsync();
        // A null reply still ends the spinner, showing Disabled with no low items.
        settings = data ?? new StockSettingsResponse(StockMode.Disabled, 0);
    }

    private async Task SelectAsync(StockMode mode)
    {
        // Clicking the mode already in effect sends no request.
        if (settings is null || settings.Mode == mode)
            return;

        // The component re-renders when the save first yields, so the buttons show as disabled
        // during the call.
        isSaving = true;
        try
        {
            var response = await StockService.SaveSettingsAsync(new StockSettingsRequest(mode));
            // On failure settings stays unchanged, so the old mode remains highlighted.
            if (!response.Success || response.Data is null)
            {
                Toast.Error(response.ErrorMessage ?? "Não foi possível salvar o modo do estoque.");
                return;
            }

            // The reply replaces the whole record, so LowCount is refreshed together with the
            // mode.
            settings = response.Data;
            Toast.Success($"Estoque: {StockDisplay.Mode(mode)}.");
        }
        finally
        {
            // Runs on early return and on a thrown exception, so the buttons never stay disabled.
            isSaving = false;
        }
    }

    private sealed record ModeOption(StockMode Mode, string Text);
}
