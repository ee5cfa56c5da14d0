/*
 * A routed Blazor page that shows a stock report for a chosen period, built by hand through a
 * RenderTreeBuilder instead of markup. On initialization it checks access with
 * RoleAccess.EnsureAsync and, only if that passes, loads the report from the stock service. The
 * period bar calls back into ApplyAsync to replace the dates and reload, and into ExportPdfAsync
 * to fetch a PDF from the report service and open it. Both paths turn the chosen dates into bounds
 * through Range, so the screen and the PDF cover the same interval. The isLoading, exporting and
 * report fields hold the state that BuildRenderTree reads on every render.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using RalriVan.Services.Auth.Interfaces;
using RalriVan.Services.Notification.Interfaces;
using RalriVan.Services.Report.Interfaces;
using RalriVan.Components.Shared;
using RalriVan.Services.Stock.Interfaces;
using RalriVan.Shared.Enums;
using RalriVan.Shared.Models.Stock;
using RalriVan.Shared.Rules;
using RalriVan.Utilities;
using static Microsoft.AspNetCore.Components.Web.RenderMode;

namespace RalriVan.Components.Pages.Reports;

[Route("/stock-report")]
public class StockReport : ComponentBase
{
    /// <summary>
    /// The period defaults to the start of the month through today, both taken from ReportPeriod.
    /// Either end may become null through the bar, and Range then passes that end on as null.
    /// </summary>
    private DateTime? fromDate = ReportPeriod.MonthStart;
    private DateTime? toDate = ReportPeriod.Today;
    /// <summary>
    /// Starts true so the first render, which can happen before OnInitializedAsync finishes, shows
    /// the skeleton rather than the failure message. If the access check fails, nothing resets it,
    /// so the skeleton stays.
    /// </summary>
    private bool isLoading = true;
    private bool exporting;
    /// <summary>
    /// Read only when isLoading is false: null shows the failure message, otherwise the stat cards
    /// and lines.
    /// </summary>
    private StockReportResponse? report;

    [Inject] private NavigationManager Navigation { get; set; } = null!;
    [Inject] private IAuthService AuthService { get; set; } = null!;
    [Inject] private IToastService Toast { get; set; } = null!;
    [Inject] private IReportService ReportService { get; set; } = null!;
    [Inject] private IStockService StockService { get; set; } = null!;

    /// <summary>
    /// Sequence numbers are literal constants tied to each source position, and Blazor diffs
    /// renders by them. When editing, keep them fixed and increasing, and never compute them at
    /// runtime.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageTitle>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(title => title.AddMarkupContent(2, "Relatório de estoque")));
        builder.CloseComponent();
        builder.AddMarkupContent(3, "\n\n");

        builder.OpenElement(4, "div");
        builder.AddAttribute(5, "class", "pn-page");
        builder.AddMarkupContent(6, "<header class=\"pn-head\"><h1>Relatório de estoque</h1></header>\n\n    ");

        builder.OpenComponent<ReportPeriodBar>(7);
        builder.AddComponentParameter(8, "From", fromDate);
        builder.AddComponentParameter(9, "To", toDate);
        // The tuple order (From, To) must match the parameter of ApplyAsync.
        builder.AddComponentParameter(10, "OnApply",
            EventCallback.Factory.Create<(DateTime?, DateTime?)>(this, ApplyAsync));
        builder.AddComponentParameter(11, "OnPdf", EventCallback.Factory.Create(this, ExportPdfAsync));
        builder.AddComponentParameter(12, "Exporting", exporting);
        builder.CloseComponent();

        // Exactly one of three branches renders: skeleton while loading, failure message when no
        // report came back, otherwise the report.
        if (isLoading)
        {
            builder.OpenComponent<PanelSkeleton>(13);
            builder.CloseComponent();
        }
        else if (report is null)
        {
            builder.AddMarkupContent(14, "<div class=\"pn-empty\"><p>Não foi possível carregar o relatório.</p></div>");
        }
        else
        {
            builder.OpenElement(15, "div");
            builder.AddAttribute(16, "class", "pn-stats");

            builder.OpenElement(17, "section");
            builder.AddAttribute(18, "class", "pn-card pn-stat");
            builder.AddMarkupContent(19, "<span class=\"pn-stat-label\">Valor em estoque</span>\n                ");
            builder.OpenElement(20, "span");
            builder.AddAttribute(21, "class", "pn-stat-value");
            builder.AddContent(22, report.StockValue.ToString("C2"));
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(23, "\n            ");

            builder.OpenElement(24, "section");
            builder.AddAttribute(25, "class", "pn-card pn-stat");
            builder.AddMarkupContent(26, "<span class=\"pn-stat-label\">Custo do consumo</span>\n                ");
            builder.OpenElement(27, "span");
            builder.AddAttribute(28, "class", "pn-stat-value");
            builder.AddContent(29, report.ConsumptionCost.ToString("C2"));
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(30, "\n            ");

            builder.OpenElement(31, "section");
            builder.AddAttribute(32, "class", "pn-card pn-stat");
            builder.AddMarkupContent(33, "<span class=\"pn-stat-label\">Perdas</span>\n                ");
            builder.OpenElement(34, "span");
            // Only a positive loss adds pn-bad; zero or a negative value leaves the class as
            // "pn-stat-value " with a trailing space, since concatenating null adds nothing.
            builder.AddAttribute(35, "class", "pn-stat-value " + (report.LossCost > 0m ? "pn-bad" : null));
            builder.AddContent(36, report.LossCost.ToString("C2"));
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(37, "\n            ");

            builder.OpenElement(38, "section");
            builder.AddAttribute(39, "class", "pn-card pn-stat");
            builder.AddMarkupContent(40, "<span class=\"pn-stat-label\">Abaixo do mínimo</span>\n                ");
            builder.OpenElement(41, "span");
            // Any count above zero marks the card with pn-warn.
            builder.AddAttribute(42, "class", "pn-stat-value " + (report.BelowMinimum > 0 ? "pn-warn" : null));
            builder.AddContent(43, report.BelowMinimum);
            builder.CloseElement();
            builder.CloseElement();

            builder.CloseElement();

            if (report.Lines.Count == 0)
            {
                builder.AddMarkupContent(44, "<div class=\"pn-empty\"><p>Nenhum insumo cadastrado.</p></div>");
            }
            else
            {
                builder.OpenElement(45, "section");
                builder.AddAttribute(46, "class", "pn-card");
                builder.OpenElement(47, "div");
                builder.AddAttribute(48, "class", "pn-list");

                // Every line reuses sequence numbers 49 to 85 and sets no key, so Blazor matches
                // rows by position from one render to the next.
                foreach (var line in report.Lines)
                {
                    builder.OpenElement(49, "div");
                    // Inactive lines get pn-off and are still listed.
                    builder.AddAttribute(50, "class", "pn-item pn-plain " + (line.Active ? null : "pn-off"));

                    builder.OpenElement(51, "div");
                    builder.AddAttribute(52, "class", "pn-main");
                    builder.OpenElement(53, "div");
                    builder.AddAttribute(54, "class", "pn-name");
                    builder.OpenElement(55, "span");
                    builder.AddContent(56, line.Name);
                    builder.CloseElement();
                    // The inactive tag takes precedence: the purchase tag appears only for active
                    // lines whose StockDisplay.Level is anything other than Ok.
                    if (!line.Active)
                        builder.AddMarkupContent(57, "<span class=\"pn-tag\">Inativo</span>");
                    else if (StockDisplay.Level(line.Balance, line.MinimumQuantity) != StockLevel.Ok)
                        builder.AddMarkupContent(58, "<span class=\"pn-tag pn-tag-warn\">Comprar</span>");
                    builder.CloseElement();
                    builder.AddMarkupContent(59, "\n                                ");
                    builder.OpenElement(60, "span");
                    builder.AddAttribute(61, "class", "pn-sub");
                    builder.AddContent(62, Movements(line));
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.AddMarkupContent(63, "\n                            ");

                    builder.OpenElement(64, "div");
                    builder.AddAttribute(65, "class", "pn-fields");

                    builder.OpenElement(66, "div");
                    builder.AddAttribute(67, "class", "pn-field");
                    builder.AddMarkupContent(68, "<span class=\"pn-field-label\">Saldo</span>\n                                    ");
                    builder.OpenElement(69, "span");
                    builder.AddAttribute(70, "class", "pn-field-value");
                    builder.AddContent(71, StockDisplay.Quantity(line.Balance, line.Unit));
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.AddMarkupContent(72, "\n                                ");

                    builder.OpenElement(73, "div");
                    builder.AddAttribute(74, "class", "pn-field");
                    builder.AddMarkupContent(75, "<span class=\"pn-field-label\">Consumo</span>\n                                    ");
                    builder.OpenElement(76, "span");
                    builder.AddAttribute(77, "class", "pn-field-value");
                    builder.AddContent(78, line.ConsumptionCost.ToString("C2"));
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.AddMarkupContent(79, "\n                                ");

                    builder.OpenElement(80, "div");
                    builder.AddAttribute(81, "class", "pn-field");
                    builder.AddMarkupContent(82, "<span class=\"pn-field-label\">Em estoque</span>\n                                    ");
                    builder.OpenElement(83, "span");
                    builder.AddAttribute(84, "class", "pn-field-value");
                    builder.AddContent(85, line.StockValue.ToString("C2"));
                    builder.CloseElement();
                    builder.CloseElement();

                    builder.CloseElement();
                    builder.CloseElement();
                }

                builder.CloseElement();
                builder.CloseElement();
            }

            builder.AddMarkupContent(86, "<p class=\"pn-note\">Custos calculados pelo custo atual de cada insumo. Ajustes são as diferenças lançadas nas contagens.</p>");
        }

        builder.CloseElement();
    }

    protected override async Task OnInitializedAsync()
    {
        // When the check returns false the method returns without loading, and report stays null.
        if (!await RoleAccess.EnsureAsync(AuthService, Navigation))
            return;

        await LoadAsync();
    }

    private async Task ApplyAsync((DateTime? From, DateTime? To) period)
    {
        fromDate = period.From;
        toDate = period.To;
        // The new dates are stored before loading, so the period bar receives them on the next
        // render.
        await LoadAsync();
    }

    private async Task LoadAsync()
    {
        // Set before the await so that the render that happens while the service call is pending
        // shows the skeleton.
        isLoading = true;
        var (from, to) = Range();
        // Uses the same bounds that Range gives the PDF export.
        report = await StockService.GetReportAsync(from, to);
        isLoading = false;
    }

    private async Task ExportPdfAsync()
    {
        // StateHasChanged is called here so the bar receives Exporting=true before the download
        // starts, not only after the handler ends.
        exporting = true;
        StateHasChanged();
        try
        {
            var (from, to) = Range();
            var bytes = await ReportService.GetStockPdfAsync(from, to);
            // OpenAsync returns an error text or null; only a non-null text is shown as a toast.
            var error = await PdfViewer.OpenAsync(bytes, "relatorio-de-estoque.pdf", "Relatório de estoque");
            if (error is not null)
                Toast.Error(error);
        }
        finally
        {
            // Runs even if the fetch throws, so the bar does not stay in the exporting state.
            exporting = false;
            StateHasChanged();
        }
    }

    /// <summary>Converte as datas escolhidas nos extremos do período.</summary>
    private (DateTimeOffset? From, DateTimeOffset? To) Range()
    {
        // The start is midnight of the chosen day. new DateTimeOffset(DateTime) takes its offset
        // from the value's Kind, so an Unspecified or Local date gets the local offset.
        DateTimeOffset? from = fromDate is { } start ? new DateTimeOffset(start.Date) : null;
        // The end is the last tick of the chosen day, making the whole day inclusive. For a day D
        // the range ends at D 23:59:59.9999999, one tick before midnight of D+1.
        DateTimeOffset? to = toDate is { } end
            ? new DateTimeOffset(end.Date.AddDays(1).AddTicks(-1))
            : null;
        return (from, to);
    }

    /// <summary>Resume a movimentação do período em uma frase curta.</summary>
    private static string Movements(StockReportLineResponse line)
    {
        // Zero quantities are left out. For example, Purchased 10, Consumed 0, Lost 2 and Adjusted
        // -1 produce three parts, entries, losses and adjustments, joined by " · ".
        List<string> parts = [];
        if (line.Purchased != 0)
            parts.Add($"Entradas {StockDisplay.Quantity(line.Purchased, line.Unit)}");
        if (line.Consumed != 0)
            parts.Add($"Consumo {StockDisplay.Quantity(line.Consumed, line.Unit)}");
        if (line.Lost != 0)
            parts.Add($"Perdas {StockDisplay.Quantity(line.Lost, line.Unit)}");
        // Adjustments go through StockDisplay.Signed because they can be positive or negative
        // count differences.
        if (line.Adjusted != 0)
            parts.Add($"Ajustes {StockDisplay.Signed(line.Adjusted, line.Unit)}");

        // When all four quantities are zero, a fixed sentence replaces the empty list.
        return parts.Count == 0 ? "Sem movimentação no período" : string.Join(" · ", parts);
    }
}
