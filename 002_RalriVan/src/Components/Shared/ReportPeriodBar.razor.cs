using RalriVan.Utilities;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;

namespace RalriVan.Components.Shared;

/// <summary>
/// Barra de período reutilizável para os relatórios: atalhos (via
/// <see cref="PanelFilters{TKey}"/>) + campos De/Até (SfDatePicker) + ações de
/// Filtrar/PDF. Filtrar (ou Enter) aplica o filtro com as datas digitadas;
/// trocar o atalho preenche De/Até e reaplica de imediato.
/// O filtro em si vive no pai (<see cref="OnApply"/>).
/// </summary>
public partial class ReportPeriodBar
{
    /// <summary>
    /// Initial start date; copied into the editable field only when it differs from the last value
    /// received.
    /// </summary>
    [Parameter]
    public DateTime? From { get; set; }

    [Parameter]
    public DateTime? To { get; set; }

    /// <summary>
    /// Raised with the typed dates, which may be null; the parent does the filtering and decides
    /// what a missing bound means.
    /// </summary>
    [Parameter]
    public EventCallback<(DateTime? From, DateTime? To)> OnApply { get; set; }

    [Parameter]
    public EventCallback OnPdf { get; set; }

    [Parameter]
    public bool Exporting { get; set; }

    /// <summary>Conteúdo entre De/Até e as ações (ex.: grupos extras).</summary>
    [Parameter]
    public RenderFragment? ChildContent { get; set; }

    /// <summary>Ações adicionais após Filtrar/PDF (ex.: "Limpar").</summary>
    [Parameter]
    public RenderFragment? Actions { get; set; }

    private DateTime? from;
    private DateTime? to;

    // Últimos parâmetros recebidos: se o pai repassa os mesmos valores, as
    // datas digitadas são mantidas.
    private (DateTime?, DateTime?)? applied;

    protected override void OnParametersSet()
    {
        // Skipping here keeps dates typed but not yet applied when the parent re-renders with the
        // same values.
        if (applied is { } a && a.Item1 == From && a.Item2 == To)
            return; // parâmetros inalterados

        applied = (From, To);
        from = From;
        to = To;
    }

    private Task ApplyAsync() => OnApply.InvokeAsync((from, to));

    // Troca de atalho (PanelFilters): preenche De/Até e reaplica.
    private Task SelectAsync(PeriodPreset? preset)
    {
        // A null preset changes nothing and applies nothing.
        if (preset is not { } p)
            return Task.CompletedTask;

        var (f, t) = ReportPeriod.Range(p);
        from = f;
        to = t;
        // Applies at once, so choosing a preset needs no click on Filtrar.
        return ApplyAsync();
    }

    // Enter em qualquer campo da barra reaplica o filtro (capturado no div da barra).
    private Task OnKeyUpAsync(KeyboardEventArgs e) =>
        e.Key is "Enter" or "NumpadEnter" ? ApplyAsync() : Task.CompletedTask;
}
