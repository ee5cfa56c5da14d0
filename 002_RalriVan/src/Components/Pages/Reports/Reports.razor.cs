/*
 * A Blazor page at /report that lets the user pick a date range, fetches a sales summary for it
 * from the report service and renders it with hand-written render-tree calls instead of Razor
 * markup. On start it runs the role check and, only if that passes, loads today's summary. Presets
 * and the Gerar button call LoadAsync, which turns the inclusive local days into DateTimeOffset
 * bounds through Range(); the PDF button sends the same bounds to the PDF call. Rendering is split
 * into helpers that each use their own block of sequence numbers and put the Scope attribute on
 * each element they open.
 */
using System.Globalization;
using System.Linq.Expressions;
using RalriVan.Components.Shared;
using RalriVan.Services.Auth.Interfaces;
using RalriVan.Services.Notification.Interfaces;
using RalriVan.Services.Report.Interfaces;
using RalriVan.Shared.Enums;
using RalriVan.Shared.Models.Report;
using RalriVan.Utilities;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Syncfusion.Blazor.Buttons;
using Syncfusion.Blazor.Calendars;
using Syncfusion.Blazor.Spinner;

namespace RalriVan.Components.Pages.Reports;

[Route("/report")]
public class Reports : ComponentBase
{
    /// <summary>
    /// Filled in by dependency injection; default! only silences the nullable warning until
    /// injection sets the value.
    /// </summary>
    [Inject] private IToastService Toast { get; set; } = default!;
    [Inject] private NavigationManager Navigation { get; set; } = default!;
    [Inject] private IAuthService AuthService { get; set; } = default!;
    [Inject] private IReportService ReportService { get; set; } = default!;

    // Atributo de escopo usado pelo CSS isolado da página.
    private const string Scope = "b-7b92csk5e9";

    /// <summary>
    /// Both dates start at today, so the first load covers a single day and SingleDay is true. Only
    /// the Date part is ever used.
    /// </summary>
    private DateTime fromDate = DateTime.Today;
    private DateTime toDate = DateTime.Today;
    /// <summary>
    /// While true, the spinner replaces the results and both buttons are disabled.
    /// </summary>
    private bool loading;
    /// <summary>
    /// Stays null before the first load and whenever the service returns null; in that case nothing
    /// renders below the filters.
    /// </summary>
    private SalesSummaryResponse? data;

    protected override async Task OnInitializedAsync()
    {
        // Stops before loading when the role check returns false.
        if (!await RoleAccess.EnsureAsync(AuthService, Navigation)) return;
        await LoadAsync();
    }

    // Um único dia — usado para trocar os rótulos ("dia anterior" em vez de "N dias anteriores").
    private bool SingleDay => fromDate.Date == toDate.Date;

    // Dias cobertos pelo período (inclusive) — o período anterior tem o mesmo tamanho.
    private int Days => (int)(toDate.Date - fromDate.Date).TotalDays + 1;

    /// <summary>
    /// Example: from day 1 to day 7 gives Days = 6 + 1 = 7, so the label reads "7 dias anteriores".
    /// </summary>
    private string PreviousLabel => SingleDay ? "dia anterior" : $"{Days} dias anteriores";
    
    /// <summary>
    /// An empty list stands in when nothing is loaded, so the helpers always receive a collection.
    /// </summary>
    private List<ReportColumns.Point> DayPoints => SalesDisplay.DayPoints(data?.ByDay ?? []);

    private List<ReportColumns.Point> HourPoints => SalesDisplay.HourPoints(data?.ByHour ?? []);

    // Hora de pico entre as que venderam — destaque do quadro por horário.
    private int? PeakHour => SalesDisplay.PeakHour(data?.ByHour ?? []);

    /// <summary>
    /// One date for a single day; otherwise "start a end", both in dd/MM/yyyy.
    /// </summary>
    private string PeriodLabel => SingleDay
        ? fromDate.ToString("dd/MM/yyyy")
        : $"{fromDate:dd/MM/yyyy} a {toDate:dd/MM/yyyy}";

    /// <summary>
    /// Invoked by the preset panel; replacing both dates and reloading happen together, so the
    /// shown data always matches the chosen preset.
    /// </summary>
    private async Task SetPeriodAsync(PeriodPreset? preset)
    {
        // A null selection leaves the dates and data as they are.
        if (preset is not { } p) return;
        (fromDate, toDate) = ReportPeriod.Range(p);
        await LoadAsync();
    }

    /// <summary>
    /// Kept apart from loading so the PDF button can show its own progress text and be disabled by
    /// itself.
    /// </summary>
    private bool exporting;

    /// <summary>
    /// Sets the flag and re-renders before awaiting, so the button shows "Gerando PDF..." while the
    /// PDF is fetched and opened. PdfViewer.OpenAsync returns an error text or null, and any text
    /// is shown as a toast. The finally block clears the flag even when a call throws.
    /// </summary>
    private async Task ExportPdfAsync()
    {
        exporting = true;
        StateHasChanged();
        try
        {
            // Uses the same bounds as LoadAsync, so the PDF covers exactly the period shown on
            // screen.
            var (from, to) = Range();
            var error = await PdfViewer.OpenAsync(
                await ReportService.GetSalesSummaryPdfAsync(from, to),
                $"resumo-de-vendas-{fromDate:yyyy-MM-dd}-a-{toDate:yyyy-MM-dd}.pdf", "Resumo de vendas");
            if (error is not null) Toast.Error(error);
        }
        finally
        {
            exporting = false;
            StateHasChanged();
        }
    }

    // Período inclusivo [De 00:00 .. Até 23:59:59.9999999] no fuso local.
    private (DateTimeOffset From, DateTimeOffset To) Range() =>
        (new DateTimeOffset(fromDate.Date), new DateTimeOffset(toDate.Date.AddDays(1).AddTicks(-1)));

    /// <summary>
    /// Changing a date picker only updates the field; the report reloads only through this method,
    /// from a preset or the Gerar button. If the service throws, data keeps its previous value, and
    /// the finally block still clears loading.
    /// </summary>
    private async Task LoadAsync()
    {
        loading = true;
        // Renders right away so the spinner shows during the await.
        StateHasChanged();
        try
        {
            var (from, to) = Range();
            data = await ReportService.GetSalesSummaryAsync(from, to);
            // A null result leaves data null, so only the header and filters remain on screen.
            if (data is null) Toast.Error("Não foi possível carregar o relatório.");
        }
        finally
        {
            loading = false;
            StateHasChanged();
        }
    }

    /// <summary>
    /// Each call site has a constant sequence number so Blazor's diff can match frames between
    /// renders; the header uses 0–25, filters 100s, summary 200s, charts 300s, breakdowns
    /// 400s–700s, orders 800s and cells 900s.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageTitle>(0);
        // PageTitle takes its text as a ChildContent fragment, built here inline.
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(child => child.AddContent(2, "Relatórios")));
        builder.CloseComponent();

        // The outer page div, closed at the end of this method after all sections.
        OpenElement(builder, 3, "div", "rep-page");

        OpenElement(builder, 10, "header", "rep-header");
        // Raw markup is not processed by CSS isolation, so the Scope attribute is written into the
        // string by hand.
        builder.AddMarkupContent(13, $"<h1 {Scope}>Resumo de vendas</h1>");
        OpenElement(builder, 14, "span", "rep-sub");
        builder.AddContent(17, PeriodLabel);
        builder.CloseElement();
        builder.CloseElement();

        RenderFilters(builder);

        // While loading, earlier results are hidden, not shown stale.
        if (loading)
        {
            OpenElement(builder, 20, "div", "rep-loading");
            builder.OpenComponent<SfSpinner>(23);
            builder.AddComponentParameter(24, "Size", "48");
            builder.AddComponentParameter(25, "Visible", true);
            builder.CloseComponent();
            builder.CloseElement();
        }
        else if (data is not null)
        {
            RenderSummary(builder, data);
            // Charts are skipped when there are no orders; the breakdown cards show their own
            // empty messages instead.
            if (data.OrdersCount > 0) RenderCharts(builder);
            RenderBreakdowns(builder, data);
            RenderOrders(builder, data);
        }

        builder.CloseElement();
    }

    // Atalhos de período, datas De/Até e botões de gerar e exportar.
    private void RenderFilters(RenderTreeBuilder builder)
    {
        // Filter bar: preset panel, two date fields, then the two buttons, all within the 100–156
        // block.
        OpenElement(builder, 100, "div", "rep-filters");

        OpenElement(builder, 103, "div", "rep-quick");
        builder.OpenComponent<PanelFilters<PeriodPreset>>(106);
        builder.AddComponentParameter(107, "Items", ReportPeriod.Presets);
        // Detect maps the current dates back to a preset, so the panel highlights the matching
        // shortcut after either a preset click or a manual date change.
        builder.AddComponentParameter(108, "Selected", ReportPeriod.Detect(fromDate, toDate));
        builder.AddComponentParameter(109, "AllLabel", null);
        builder.AddComponentParameter(110, "OnSelect", EventCallback.Factory.Create<PeriodPreset?>(this, SetPeriodAsync));
        builder.CloseComponent();
        builder.CloseElement();

        // Each field gets a setter and a binding expression for its own field; the setter writes
        // only the field and does not reload.
        RenderDateField(builder, 120, "De", fromDate, value => fromDate = value, () => fromDate);
        RenderDateField(builder, 130, "Até", toDate, value => toDate = value, () => toDate);

        OpenElement(builder, 140, "div", "rep-buttons");

        builder.OpenComponent<SfButton>(143);
        builder.AddComponentParameter(144, "CssClass", "e-primary rep-btn");
        builder.AddComponentParameter(145, "IconCss", "e-icons e-search");
        builder.AddComponentParameter(146, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, LoadAsync));
        // Disabled during a load so a second load cannot start while one is pending.
        builder.AddComponentParameter(147, "Disabled", loading);
        builder.AddAttribute(148, "ChildContent", (RenderFragment)(child => child.AddContent(149, loading ? "Gerando..." : "Gerar")));
        builder.CloseComponent();

        builder.OpenComponent<SfButton>(150);
        builder.AddComponentParameter(151, "CssClass", "e-outline rep-btn");
        builder.AddComponentParameter(152, "IconCss", "e-icons e-export-pdf");
        builder.AddComponentParameter(153, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, ExportPdfAsync));
        // Also disabled while loading, so a PDF is not requested during a reload.
        builder.AddComponentParameter(154, "Disabled", loading || exporting);
        builder.AddAttribute(155, "ChildContent", (RenderFragment)(child => child.AddContent(156, exporting ? "Gerando PDF..." : "PDF")));
        builder.CloseComponent();

        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// Uses sequence numbers seq through seq+8; the two callers pass 120 and 130, so their ranges
    /// do not overlap.
    /// </summary>
    private void RenderDateField(RenderTreeBuilder builder, int seq, string label, DateTime value,
        Action<DateTime> setValue, Expression<Func<DateTime>> valueExpression)
    {
        OpenElement(builder, seq, "div", "rep-field");
        builder.AddMarkupContent(seq + 3, $"<span class=\"rep-label\" {Scope}>{label}</span>");
        builder.OpenComponent<SfDatePicker<DateTime>>(seq + 4);
        builder.AddComponentParameter(seq + 5, "Format", "dd/MM/yyyy");
        builder.AddComponentParameter(seq + 6, "Value", value);
        // Creating the callback with this as receiver makes the page re-render after the picker
        // changes the value.
        builder.AddComponentParameter(seq + 7, "ValueChanged", EventCallback.Factory.Create(this, setValue));
        builder.AddComponentParameter(seq + 8, "ValueExpression", valueExpression);
        builder.CloseComponent();
        builder.CloseElement();
    }

    // Faturamento em destaque com a comparação ao período anterior, seguido dos indicadores.
    private void RenderSummary(RenderTreeBuilder builder, SalesSummaryResponse summary)
    {
        // Hero panel with the total, received amount, order count and comparison, then the KPI
        // row.
        OpenElement(builder, 200, "div", "rep-summary");

        OpenElement(builder, 203, "section", "rep-panel rep-hero");
        builder.AddMarkupContent(206, KpiLabel("Faturamento"));
        OpenElement(builder, 207, "span", "rep-big");
        builder.AddContent(210, Money(summary.Total));
        builder.CloseElement();
        OpenElement(builder, 211, "span", "rep-hero-sub");
        builder.AddContent(214, $"Recebido {Money(summary.ReceivedTotal)} · {summary.OrdersCount} {(summary.OrdersCount == 1 ? "pedido" : "pedidos")}");
        builder.CloseElement();
        // Change returns a pair (text, CSS class) or null; Item1 is the shown text and Item2 the
        // class appended to rep-change.
        if (SalesDisplay.Change(summary.Total, summary.PreviousTotal) is { } change)
        {
            OpenElement(builder, 215, "span", "rep-change " + change.Item2);
            builder.AddContent(218, $"{change.Item1} vs {PreviousLabel} ({Money(summary.PreviousTotal)})");
            builder.CloseElement();
        }
        else if (summary.PreviousTotal == 0)
        {
            // Reached when there is no comparison and the previous total is zero; if the previous
            // total is nonzero and there is still no comparison, no line is shown.
            OpenElement(builder, 219, "span", "rep-change");
            builder.AddContent(222, "Sem vendas no " + PreviousLabel);
            builder.CloseElement();
        }
        builder.CloseElement();

        OpenElement(builder, 230, "div", "rep-kpis");
        // Only the average ticket gets a comparison with the previous period.
        RenderKpi(builder, "Ticket médio", Money(summary.AverageTicket),
            SalesDisplay.Change(summary.AverageTicket, summary.PreviousAverageTicket));
        RenderKpi(builder, "Promoções", Money(summary.PromotionDiscounts));
        RenderKpi(builder, "Descontos manuais", Money(summary.Discounts));
        RenderKpi(builder, "Frete", Money(summary.Freight));
        // bad marks the value with the "bad" class whenever any order was cancelled or any refund
        // was made.
        RenderKpi(builder, "Cancelados", summary.CancelledCount.ToString(), bad: summary.CancelledCount > 0);
        RenderKpi(builder, "Estornos", Money(summary.Refunds), bad: summary.Refunds > 0);
        builder.CloseElement();

        builder.CloseElement();
    }

    /// <summary>
    /// Every call reuses sequences 240–251, so the six KPI panels are siblings that share these
    /// numbers and are always emitted in the same order.
    /// </summary>
    private static void RenderKpi(RenderTreeBuilder builder, string label, string value,
        (string, string)? change = null, bool bad = false)
    {
        OpenElement(builder, 240, "div", "rep-panel rep-kpi");
        builder.AddMarkupContent(243, KpiLabel(label));
        OpenElement(builder, 244, "span", bad ? "rep-kpi-value bad" : "rep-kpi-value");
        builder.AddContent(247, value);
        builder.CloseElement();
        if (change is { } c)
        {
            OpenElement(builder, 248, "span", "rep-change " + c.Item2);
            builder.AddContent(251, c.Item1);
            builder.CloseElement();
        }
        builder.CloseElement();
    }

    // Gráficos por dia (só em períodos de vários dias) e por hora.
    private void RenderCharts(RenderTreeBuilder builder)
    {
        OpenElement(builder, 300, "div", "rep-charts");

        // The day chart is left out for a single day, where it would have only one column.
        if (!SingleDay)
        {
            OpenElement(builder, 303, "section", "rep-panel rep-card");
            builder.AddMarkupContent(306, $"<h2 {Scope}>Vendas por dia</h2>");
            builder.OpenComponent<ReportColumns>(307);
            builder.AddComponentParameter(308, "Points", DayPoints);
            builder.CloseComponent();
            builder.CloseElement();
        }

        OpenElement(builder, 310, "section", "rep-panel rep-card");
        OpenElement(builder, 313, "h2");
        // No peak suffix when PeakHour is null.
        builder.AddContent(316, "Vendas por hora" + (PeakHour is { } peak ? $" · pico às {peak}h" : ""));
        builder.CloseElement();
        builder.OpenComponent<ReportColumns>(317);
        builder.AddComponentParameter(318, "Points", HourPoints);
        builder.CloseComponent();
        builder.CloseElement();

        builder.CloseElement();
    }

    /// <summary>
    /// Each card is opened by OpenCard and closed right after its body; an empty list shows a
    /// message in place of bars or a table.
    /// </summary>
    private static void RenderBreakdowns(RenderTreeBuilder builder, SalesSummaryResponse summary)
    {
        OpenElement(builder, 400, "div", "rep-grid");

        OpenCard(builder, 410, "Por forma de pagamento");
        if (summary.ByMethod.Count == 0)
            Empty(builder, 414, "Sem pagamentos no período.");
        else
            RenderBars(builder, summary.ByMethod
                .OrderByDescending(m => m.Amount)
                .Select(m => (PaymentMethodNames.Short(m.Method), m.Count.ToString(), m.Amount))
                .ToList());
        builder.CloseElement();

        OpenCard(builder, 420, "Por origem");
        if (summary.ByOrigin.Count == 0)
            Empty(builder, 424, "Sem pedidos no período.");
        else
            RenderBars(builder, summary.ByOrigin
                .Select(o => (o.Origin, o.OrdersCount.ToString(), o.Total))
                .ToList());
        builder.CloseElement();

        OpenCard(builder, 430, "Por atendente");
        if (summary.ByAttendant.Count == 0)
            Empty(builder, 434, "Sem pedidos com atendente.");
        else
            RenderTable(builder, ["Atendente", "Pedidos", "Total"],
                summary.ByAttendant.Select(t => new[] { t.Attendant, t.OrdersCount.ToString(), Money(t.Total) }));
        builder.CloseElement();

        OpenCard(builder, 440, "Mais vendidos");
        if (summary.TopProducts.Count == 0)
            Empty(builder, 444, "Sem produtos no período.");
        else
            RenderTable(builder, ["Produto", "Qtd", "Receita"],
                summary.TopProducts.Select(p => new[] { p.Product, OrderDisplay.Qty(p.Quantity), Money(p.Revenue) }));
        builder.CloseElement();

        OpenCard(builder, 450, "Promoções");
        if (summary.ByPromotion.Count == 0)
            Empty(builder, 454, "Nenhuma promoção usada no período.");
        else
            RenderTable(builder, ["Promoção", "Pedidos", "Itens", "Desconto dado"],
                summary.ByPromotion.Select(p => new[]
                    { p.Promotion, p.OrdersCount.ToString(), OrderDisplay.Qty(p.Quantity), Money(p.Discount) }));
        builder.CloseElement();

        OpenCard(builder, 460, "Cupons");
        if (summary.ByCoupon.Count == 0)
            Empty(builder, 464, "Nenhum cupom usado no período.");
        else
            RenderTable(builder, ["Cupom", "Pedidos", "Vendido", "Desconto dado"],
                summary.ByCoupon.Select(c => new[]
                    { c.Coupon, c.OrdersCount.ToString(), Money(c.Total), Money(c.Discount) }));
        builder.CloseElement();

        builder.CloseElement();
    }

    // Lista de barras com a participação percentual de cada linha no total.
    private static void RenderBars(RenderTreeBuilder builder, IReadOnlyList<(string Name, string Count, decimal Amount)> rows)
    {
        // Example: amounts 300 and 100 give total 400, so the shares are 75% and 25%.
        var total = rows.Sum(r => r.Amount);
        OpenElement(builder, 500, "ul", "rep-bars");
        foreach (var row in rows)
        {
            // The total > 0 guard keeps a zero total from reaching the decimal division, which
            // would throw; a zero or negative total gives every row 0%.
            var share = total > 0 ? (double)(row.Amount / total) * 100 : 0;
            OpenElement(builder, 503, "li");

            OpenElement(builder, 506, "div", "rep-bar-top");
            OpenElement(builder, 509, "span", "rep-bar-name");
            builder.AddContent(512, row.Name);
            builder.CloseElement();
            OpenElement(builder, 513, "span", "rep-bar-meta");
            // The share is rounded to a whole percent for the text label.
            builder.AddContent(516, $"{row.Count} · {share:0}%");
            builder.CloseElement();
            OpenElement(builder, 517, "span", "rep-bar-value");
            builder.AddContent(520, Money(row.Amount));
            builder.CloseElement();
            builder.CloseElement();

            OpenElement(builder, 521, "div", "rep-bar");
            builder.OpenElement(524, "span");
            // Invariant culture keeps the decimal point in the CSS width; under pt-BR a comma
            // would make the style invalid. Example: 33.333 becomes "width: 33.3%".
            builder.AddAttribute(525, "style", "width: " + share.ToString("0.#", CultureInfo.InvariantCulture) + "%");
            // The span is opened directly, not through OpenElement, so the scope attribute is
            // added here by hand.
            builder.AddAttribute(526, Scope);
            builder.CloseElement();
            builder.CloseElement();

            builder.CloseElement();
        }
        builder.CloseElement();
    }

    // Tabela em que a primeira coluna é texto, as demais ficam à direita e a última em destaque.
    private static void RenderTable(RenderTreeBuilder builder, string[] headers, IEnumerable<string[]> rows)
    {
        OpenElement(builder, 700, "table", "rep-table");
        // Headers are joined into one markup string; every header after the first is
        // right-aligned.
        var head = string.Concat(headers.Select((h, i) =>
            i == 0 ? $"<th {Scope}>{h}</th>" : $"<th class=\"ta-r\" {Scope}>{h}</th>"));
        builder.AddMarkupContent(703, $"<thead {Scope}><tr {Scope}>{head}</tr></thead>");
        OpenElement(builder, 704, "tbody");
        foreach (var cells in rows)
        {
            OpenElement(builder, 707, "tr");
            for (var i = 0; i < cells.Length; i++)
                Cell(builder, i == 0 ? null : i == cells.Length - 1 ? "ta-r strong" : "ta-r", cells[i]);
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseElement();
    }

    private void RenderOrders(RenderTreeBuilder builder, SalesSummaryResponse summary)
    {
        // Adds rep-orders to the default card classes so the orders card can be styled apart.
        OpenCard(builder, 800, "Pedidos", "rep-panel rep-card rep-orders");
        if (summary.Orders.Count == 0)
        {
            Empty(builder, 804, "Sem pedidos no período.");
        }
        else
        {
            // The table sits inside rep-scroll; the three elements opened here are closed together
            // before the card is closed.
            OpenElement(builder, 805, "div", "rep-scroll");
            OpenElement(builder, 808, "table", "rep-table");
            builder.AddMarkupContent(811,
                $"<thead {Scope}><tr {Scope}><th {Scope}>Nº</th><th {Scope}>Data</th><th {Scope}>Origem</th>" +
                $"<th {Scope}>Cliente</th><th {Scope}>Pagamento</th><th {Scope}>Situação</th>" +
                $"<th class=\"ta-r\" {Scope}>Total</th></tr></thead>");
            OpenElement(builder, 812, "tbody");
            // The date is left out for a single day, where it would be the same on every row.
            var timeFormat = SingleDay ? "HH:mm" : "dd/MM HH:mm";
            foreach (var order in summary.Orders)
            {
                // Cancelled rows get rep-cancelled; other rows get an empty class, not null, so a
                // class attribute is still written.
                OpenElement(builder, 815, "tr", order.Cancelled ? "rep-cancelled" : "");
                Cell(builder, "o-num", "#" + order.OrderNumber);
                // Converted to local time, the same zone Range uses for the day bounds.
                Cell(builder, "o-date nowrap", order.CreatedAt.ToLocalTime().ToString(timeFormat));
                Cell(builder, "o-origin", order.Origin);
                Cell(builder, "o-customer", order.Customer);
                Cell(builder, "o-pay", order.Payment);
                Cell(builder, "o-sit", order.Situation);
                Cell(builder, "o-total ta-r strong", Money(order.Total));
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }
        builder.CloseElement();
    }

    // Abre um elemento com a classe (opcional) e o atributo de escopo; ocupa seq, seq+1 e seq+2.
    private static void OpenElement(RenderTreeBuilder builder, int seq, string tag, string? cssClass = null)
    {
        // Callers leave three sequence numbers per call; seq+1 goes unused when there is no class,
        // but the scope attribute always takes seq+2.
        builder.OpenElement(seq, tag);
        if (cssClass is not null) builder.AddAttribute(seq + 1, "class", cssClass);
        builder.AddAttribute(seq + 2, Scope);
    }

    // Abre um quadro com título; o chamador fecha o elemento.
    private static void OpenCard(RenderTreeBuilder builder, int seq, string title, string cssClass = "rep-panel rep-card")
    {
        // Uses seq through seq+3; the caller must add the body and close the section.
        OpenElement(builder, seq, "section", cssClass);
        builder.AddMarkupContent(seq + 3, $"<h2 {Scope}>{title}</h2>");
    }

    /// <summary>
    /// Inserts raw markup, so the text becomes part of the HTML as given.
    /// </summary>
    private static void Empty(RenderTreeBuilder builder, int seq, string text) =>
        builder.AddMarkupContent(seq, $"<p class=\"rep-empty\" {Scope}>{text}</p>");

    /// <summary>
    /// Every cell reuses sequences 900–903, so cells in a row are siblings with the same numbers.
    /// </summary>
    private static void Cell(RenderTreeBuilder builder, string? cssClass, string? text)
    {
        OpenElement(builder, 900, "td", cssClass);
        builder.AddContent(903, text);
        builder.CloseElement();
    }

    private static string KpiLabel(string label) => $"<span class=\"rep-kpi-label\" {Scope}>{label}</span>";

    /// <summary>
    /// N2 uses the current culture: 1234.5 gives "R$ 1,234.50" under invariant culture and "R$
    /// 1.234,50" under pt-BR.
    /// </summary>
    private static string Money(decimal value) => "R$ " + value.ToString("N2");
}
