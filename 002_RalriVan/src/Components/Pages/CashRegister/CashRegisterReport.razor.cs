/*
 * Blazor page, built by hand in BuildRenderTree, that lists closed cash registers for a date
 * period one page at a time and opens a selected register's closing breakdown in a modal dialog.
 * LoadAsync turns the period into a whole-day range through Range and asks the cash register
 * service for one page of closed registers. ApplyAsync resets to page 1, while GoToPageAsync keeps
 * the period. ShowDetail fills the shared detail, countedAmount and countNote fields that the
 * dialog reads. For a closed register without a count, CountAsync posts one and swaps both the
 * dialog and the list row for the returned register; both PDF exports run through ExportAsync and
 * its exporting flag.
 */
using System.Linq.Expressions;
using RalriVan.Components.Shared;
using RalriVan.Models;
using RalriVan.Services.Auth.Interfaces;
using RalriVan.Services.CashRegister.Interfaces;
using RalriVan.Services.Notification.Interfaces;
using RalriVan.Services.Report.Interfaces;
using RalriVan.Shared.Enums;
using RalriVan.Shared.Models.CashRegister;
using RalriVan.Utilities;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Syncfusion.Blazor.Buttons;
using Syncfusion.Blazor.Inputs;
using Syncfusion.Blazor.Popups;

namespace RalriVan.Components.Pages.CashRegister;

/// <summary>
/// Relatório do caixa: lista os caixas fechados e abre o fechamento de um caixa num diálogo.
/// PDF do item e do período inteiro.
/// </summary>
[Route("/cashregister-report")]
public class CashRegisterReport : ComponentBase
{
    /// <summary>
    /// Rows requested per search; the number of pages comes back from the service, not from this
    /// value.
    /// </summary>
    private const int PageSize = 20;

    /// <summary>
    /// Null on either end of the period reaches Range as null, so the search and the period PDF get
    /// an open-ended bound.
    /// </summary>
    private DateTime? fromDate = ReportPeriod.MonthStart;
    private DateTime? toDate = ReportPeriod.Today;
    /// <summary>
    /// Starts true so the first render shows the skeleton; if the role check in OnInitializedAsync
    /// fails, no load runs and the skeleton stays.
    /// </summary>
    private bool isLoading = true;
    /// <summary>
    /// Shared by the period bar's PDF action and the dialog's PDF button, so while either export
    /// runs both show as busy.
    /// </summary>
    private bool exporting;
    /// <summary>
    /// Starts at 1 and is reset to 1 whenever a new period is applied.
    /// </summary>
    private int pageIndex = 1;
    private int totalPages = 1;
    private List<CashRegisterResponse> registers = [];
    /// <summary>
    /// Register shown in the dialog; it stays set after the dialog closes and is replaced by the
    /// server's answer after a successful count.
    /// </summary>
    private CashRegisterResponse? detail;
    private bool showDetail;
    /// <summary>
    /// countedAmount and countNote are the count form's edit buffer, bound two-way to the inputs
    /// and reset by ShowDetail for each register opened.
    /// </summary>
    private decimal countedAmount;
    private string? countNote;
    /// <summary>
    /// True while a count request is in flight; it blocks re-entry into CountAsync and disables the
    /// count button.
    /// </summary>
    private bool counting;

    [Inject]
    private IToastService Toast { get; set; } = default!;

    [Inject]
    private NavigationManager Navigation { get; set; } = default!;

    [Inject]
    private IAuthService AuthService { get; set; } = default!;

    [Inject]
    private IReportService ReportService { get; set; } = default!;

    [Inject]
    private ICashRegisterService CashRegisterService { get; set; } = default!;

    /// <summary>
    /// Sequence numbers are fixed per call site, as the diff needs; each list row is wrapped in
    /// OpenRegion(17) so BuildItem can restart its own numbering at 0 on every iteration.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageTitle>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(title => title.AddContent(0, "Relatório de caixa")));
        builder.CloseComponent();

        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "pn-page");
        builder.AddMarkupContent(4, "<header class=\"pn-head\"><h1>Relatório de caixa</h1></header>");

        builder.OpenComponent<ReportPeriodBar>(5);
        builder.AddComponentParameter(6, "From", fromDate);
        builder.AddComponentParameter(7, "To", toDate);
        // The period bar hands back the chosen From/To pair as a tuple, which ApplyAsync stores
        // before reloading.
        builder.AddComponentParameter(8, "OnApply", EventCallback.Factory.Create<(DateTime?, DateTime?)>(this, ApplyAsync));
        builder.AddComponentParameter(9, "OnPdf", EventCallback.Factory.Create(this, new Func<Task>(ExportListPdfAsync)));
        builder.AddComponentParameter(10, "Exporting", exporting);
        builder.CloseComponent();

        // Three states: loading shows the skeleton, an empty page shows the empty message,
        // otherwise the list and the pager.
        if (isLoading)
        {
            builder.OpenComponent<PanelSkeleton>(11);
            builder.CloseComponent();
        }
        else if (registers.Count == 0)
        {
            builder.AddMarkupContent(12, "<div class=\"pn-empty\"><p>Nenhum caixa fechado no período.</p></div>");
        }
        else
        {
            builder.OpenElement(13, "section");
            builder.AddAttribute(14, "class", "pn-card");
            builder.OpenElement(15, "div");
            builder.AddAttribute(16, "class", "pn-list");
            foreach (var c in registers)
            {
                builder.OpenRegion(17);
                BuildItem(builder, c);
                builder.CloseRegion();
            }
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(18, "div");
            builder.AddAttribute(19, "class", "pn-pager");
            builder.OpenComponent<Pager>(20);
            builder.AddComponentParameter(21, "PageIndex", pageIndex);
            builder.AddComponentParameter(22, "TotalPages", totalPages);
            builder.AddComponentParameter(23, "Disabled", isLoading);
            builder.AddComponentParameter(24, "OnPageChange", EventCallback.Factory.Create<int>(this, GoToPageAsync));
            builder.CloseComponent();
            builder.CloseElement();
        }
        builder.CloseElement();

        // The dialog is always in the tree; Visible follows showDetail, and VisibleChanged writes
        // back so closing it with the close icon also clears the flag.
        builder.OpenComponent<SfDialog>(25);
        builder.AddComponentParameter(26, "Width", "min(560px, 94vw)");
        builder.AddComponentParameter(27, "IsModal", true);
        builder.AddComponentParameter(28, "ShowCloseIcon", true);
        builder.AddComponentParameter(29, "Header", "Relatório do caixa");
        builder.AddComponentParameter(30, "Visible", showDetail);
        builder.AddComponentParameter(31, "VisibleChanged", EventCallback.Factory.Create<bool>(this, value => showDetail = value));
        // Content and footer are passed as method groups, so every render of the dialog reads the
        // current detail, counting and exporting fields.
        builder.AddAttribute(32, "ChildContent", (RenderFragment)(dialog =>
        {
            dialog.OpenComponent<DialogTemplates>(0);
            dialog.AddAttribute(1, "Content", (RenderFragment)BuildDetailContent);
            dialog.AddAttribute(2, "FooterTemplate", (RenderFragment)BuildDetailFooter);
            dialog.CloseComponent();
        }));
        builder.CloseComponent();
    }

    // Uma linha da lista de caixas fechados.
    private void BuildItem(RenderTreeBuilder builder, CashRegisterResponse c)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "pn-item pn-plain");
        // Keying rows by Id lets the diff match rows across reloads and when CountAsync swaps in
        // the updated register.
        builder.SetKey(c.Id);

        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "pn-main");
        builder.OpenElement(4, "div");
        builder.AddAttribute(5, "class", "pn-name");
        builder.OpenElement(6, "span");
        builder.AddContent(7, OrderDisplay.FormatOrderDate(c.OpenedAt));
        builder.CloseElement();
        builder.OpenElement(8, "span");
        // Tag colour and tag text come from the same difference rules, so an unchecked register
        // shows as warn with "Sem conferência".
        builder.AddAttribute(9, "class", "pn-tag " + DifferenceTone(c));
        builder.AddContent(10, DifferenceText(c));
        builder.CloseElement();
        builder.CloseElement();
        builder.OpenElement(11, "span");
        builder.AddAttribute(12, "class", "pn-sub");
        // Produces e.g. "Fechado <date> · automático · <name>", or "Em aberto" when there is no
        // close time; empty strings drop the optional parts.
        builder.AddContent(13, c.ClosedAt.HasValue ? "Fechado " + OrderDisplay.FormatOrderDate(c.ClosedAt.Value) : "Em aberto");
        builder.AddContent(14, c.AutoClosed ? " · automático" : "");
        builder.AddContent(15, string.IsNullOrWhiteSpace(c.ClosedByName) ? "" : " · " + c.ClosedByName);
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(16, "div");
        builder.AddAttribute(17, "class", "pn-fields");
        AddField(builder, 18, "Vendas", Money(c.TotalSales));
        AddField(builder, 19, "Esperado", Money(c.ExpectedCash));
        AddField(builder, 20, "Contado", c.CountedAmount.HasValue ? Money(c.CountedAmount.Value) : "—");
        builder.CloseElement();

        builder.OpenElement(21, "div");
        builder.AddAttribute(22, "class", "pn-end");
        builder.OpenElement(23, "button");
        builder.AddAttribute(24, "type", "button");
        builder.AddAttribute(25, "class", "pn-icon-btn");
        builder.AddAttribute(26, "title", "Ver relatório");
        builder.AddAttribute(27, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ShowDetail(c)));
        builder.AddMarkupContent(28, "<span class=\"e-icons e-eye\"></span>");
        builder.CloseElement();
        builder.CloseElement();

        builder.CloseElement();
    }

    // Conteúdo do diálogo com o fechamento do caixa selecionado.
    private void BuildDetailContent(RenderTreeBuilder builder)
    {
        // Nothing renders before any row has been opened.
        if (detail is null)
        {
            return;
        }

        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "cash-report");

        // An automatic opening shows "Automático" in place of the opener's name; the same rule
        // applies to the closing row below.
        AddRow(builder, 2, "Aberto por",
            $"{(detail.AutoOpened ? "Automático" : detail.OpenedByName)} — {OrderDisplay.FormatOrderDate(detail.OpenedAt)}");
        if (detail.ClosedAt.HasValue)
        {
            AddRow(builder, 3, "Fechado por",
                $"{(detail.AutoClosed ? "Automático" : detail.ClosedByName)} — {OrderDisplay.FormatOrderDate(detail.ClosedAt.Value)}");
        }

        builder.AddMarkupContent(4, "<hr>");
        AddRow(builder, 5, "Fundo de troco", Money(detail.InitialAmount));
        AddRow(builder, 6, "Vendas em dinheiro", Money(detail.CashSales));
        AddRow(builder, 7, "Vendas em cartão", Money(detail.CardSales));
        AddRow(builder, 8, "Vendas em PIX", Money(detail.PixSales));
        AddRow(builder, 9, "Total de vendas", Money(detail.TotalSales), "cash-report-row total");

        builder.AddMarkupContent(10, "<hr>");
        AddRow(builder, 11, "Suprimentos", Money(detail.TotalSupplies));
        AddRow(builder, 12, "Sangrias", Money(detail.TotalWithdrawals));
        AddRow(builder, 13, "Saídas", Money(detail.TotalExpenses));

        builder.AddMarkupContent(14, "<hr>");
        AddRow(builder, 15, "Esperado na gaveta (dinheiro)", Money(detail.ExpectedCash));

        // Three cases: counted registers show the count and difference; closed registers without a
        // count get the count form; any other status shows neither.
        if (detail.CountedAmount.HasValue)
        {
            AddRow(builder, 16, "Contado", Money(detail.CountedAmount.Value));

            // A missing Difference is treated as zero, so with a count present it reads as "Sem
            // diferença" and gets the "ok" class; -12.5 gives class "short" and text "Falta R$
            // 12.50" in two-decimal format.
            var diff = detail.Difference.GetValueOrDefault();
            AddRow(builder, 17, "Diferença", DifferenceText(detail),
                valueClass: "cash-diff " + (diff == 0m ? "ok" : diff > 0m ? "over" : "short"));

            // For an automatic close the "Fechado por" row shows "Automático", so any stored
            // ClosedByName is shown here instead.
            if (detail.AutoClosed && !string.IsNullOrWhiteSpace(detail.ClosedByName))
            {
                AddRow(builder, 18, "Conferido por", detail.ClosedByName);
            }
        }
        else if (detail.Status == CashRegisterStatus.Closed)
        {
            builder.AddMarkupContent(19, "<div class=\"cash-report-row\"><span>Contado</span><b class=\"cash-diff over\">Sem conferência</b></div>");

            builder.OpenElement(20, "div");
            builder.AddAttribute(21, "class", "cg-form cash-count");

            builder.OpenElement(22, "div");
            builder.AddAttribute(23, "class", "cg-field");
            builder.AddMarkupContent(24, "<label>Valor contado</label>");
            builder.OpenComponent<SfNumericTextBox<decimal>>(25);
            builder.AddComponentParameter(26, "Format", "C2");
            // Min 0 keeps the counted amount from going negative in the input.
            builder.AddComponentParameter(27, "Min", 0m);
            builder.AddComponentParameter(28, "Currency", "BRL");
            builder.AddComponentParameter(29, "Value", countedAmount);
            builder.AddComponentParameter(30, "ValueChanged", EventCallback.Factory.Create<decimal>(this, value => countedAmount = value));
            // The ValueExpression points at the same field as Value and ValueChanged, matching
            // what @bind-Value would generate for this input.
            builder.AddComponentParameter(31, "ValueExpression", (Expression<Func<decimal>>)(() => countedAmount));
            builder.CloseComponent();
            builder.CloseElement();

            builder.OpenElement(32, "div");
            builder.AddAttribute(33, "class", "cg-field");
            builder.AddMarkupContent(34, "<label>Observação (opcional)</label>");
            builder.OpenComponent<SfTextBox>(35);
            builder.AddComponentParameter(36, "Multiline", true);
            builder.AddComponentParameter(37, "Value", countNote);
            builder.AddComponentParameter(38, "ValueChanged", EventCallback.Factory.Create<string>(this, value => countNote = value));
            builder.AddComponentParameter(39, "ValueExpression", (Expression<Func<string?>>)(() => countNote));
            builder.CloseComponent();
            builder.CloseElement();

            builder.OpenComponent<SfButton>(40);
            builder.AddComponentParameter(41, "CssClass", "e-primary");
            builder.AddComponentParameter(42, "IconCss", "e-icons e-check");
            // While counting, the button is disabled and its label changes; CountAsync calls
            // StateHasChanged so this shows before the request returns.
            builder.AddComponentParameter(43, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, new Func<Task>(CountAsync)));
            builder.AddComponentParameter(44, "Disabled", counting);
            builder.AddAttribute(45, "ChildContent", (RenderFragment)(button => button.AddContent(0, counting ? "Salvando..." : "Conferir")));
            builder.CloseComponent();

            builder.CloseElement();
        }

        // The closing note appears in every case, after whichever count branch ran.
        if (!string.IsNullOrWhiteSpace(detail.ClosingNote))
        {
            AddRow(builder, 46, "Observação", detail.ClosingNote);
        }

        builder.CloseElement();
    }

    // Rodapé do diálogo: PDF do caixa e fechar.
    private void BuildDetailFooter(RenderTreeBuilder builder)
    {
        builder.OpenComponent<SfButton>(0);
        builder.AddComponentParameter(1, "CssClass", "e-outline");
        builder.AddComponentParameter(2, "IconCss", "e-icons e-export-pdf");
        builder.AddComponentParameter(3, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, new Func<Task>(ExportDetailPdfAsync)));
        // Disabled by the shared exporting flag, so a period export in progress also blocks this
        // button.
        builder.AddComponentParameter(4, "Disabled", exporting);
        builder.AddAttribute(5, "ChildContent", (RenderFragment)(button => button.AddContent(0, exporting ? "Gerando PDF..." : "PDF")));
        builder.CloseComponent();

        builder.OpenComponent<SfButton>(6);
        builder.AddComponentParameter(7, "CssClass", "e-primary");
        // Closing hides the dialog but keeps detail set; the next ShowDetail overwrites it.
        builder.AddComponentParameter(8, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { showDetail = false; }));
        builder.AddAttribute(9, "ChildContent", (RenderFragment)(button => button.AddContent(0, "Fechar")));
        builder.CloseComponent();
    }

    /// <summary>
    /// Wraps the field in its own region so callers pass a single sequence number and the inner
    /// numbers can restart at 0.
    /// </summary>
    private static void AddField(RenderTreeBuilder builder, int sequence, string label, string value)
    {
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "pn-field");
        builder.OpenElement(2, "span");
        builder.AddAttribute(3, "class", "pn-field-label");
        builder.AddContent(4, label);
        builder.CloseElement();
        builder.OpenElement(5, "span");
        builder.AddAttribute(6, "class", "pn-field-value");
        builder.AddContent(7, value);
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseRegion();
    }

    /// <summary>
    /// Label/value row inside its own region; the total row passes "cash-report-row total" as
    /// rowClass, and valueClass is only set for the difference row.
    /// </summary>
    private static void AddRow(
        RenderTreeBuilder builder,
        int sequence,
        string label,
        string? value,
        string rowClass = "cash-report-row",
        string? valueClass = null)
    {
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", rowClass);
        builder.OpenElement(2, "span");
        builder.AddContent(3, label);
        builder.CloseElement();
        builder.OpenElement(4, "b");
        // The class attribute is emitted only when a value class is given, leaving plain rows
        // without one.
        if (valueClass is not null)
        {
            builder.AddAttribute(5, "class", valueClass);
        }
        builder.AddContent(6, value);
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseRegion();
    }

    /// <summary>
    /// Two decimals with group separators under the current culture, prefixed with "R$ ".
    /// </summary>
    private static string Money(decimal value) => $"R$ {value:N2}";

    /// <summary>
    /// When the role check returns false, nothing is loaded and the page stays in its loading
    /// state.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        if (!await RoleAccess.EnsureAsync(AuthService, Navigation))
        {
            return;
        }
        await LoadAsync();
    }

    // Aplica a data do período e recarrega, voltando pra primeira página.
    private async Task ApplyAsync((DateTime? From, DateTime? To) period)
    {
        // The page index goes back to 1 because the old index may be beyond the new period's page
        // count.
        fromDate = period.From;
        toDate = period.To;
        pageIndex = 1;
        await LoadAsync();
    }

    private async Task GoToPageAsync(int page)
    {
        pageIndex = page;
        await LoadAsync();
    }

    /// <summary>
    /// No StateHasChanged here: as an event handler or initializer, Blazor re-renders at the first
    /// incomplete await, which shows the skeleton, and again when the task completes.
    /// </summary>
    private async Task LoadAsync()
    {
        isLoading = true;
        var (from, to) = Range();

        // The status is fixed to Closed, so open registers never reach this list.
        var filter = new CashRegisterFilterRequest(
            pageIndex,
            PageSize,
            CashRegisterStatus.Closed,
            from,
            to);

        // A null result means the search failed; the page then falls back to an empty list and a
        // single page rather than keeping stale rows.
        var paginate = await CashRegisterService.SearchAsync(filter);
        if (paginate is null)
        {
            Toast.Error("Não foi possível carregar o relatório.");
        }

        registers = paginate?.Items ?? [];
        // At least 1, so a service answer of 0 pages still gives the pager a valid total.
        totalPages = Math.Max(1, paginate?.TotalPages ?? 1);
        isLoading = false;
    }

    /// <summary>
    /// Difference is only read once a counted amount exists; a positive value is a surplus and a
    /// negative one a shortage, shown without its sign via Math.Abs, e.g. 3 gives "Sobra R$ 3.00".
    /// </summary>
    private static string DifferenceText(CashRegisterResponse c)
    {
        if (!c.CountedAmount.HasValue)
        {
            return "Sem conferência";
        }

        var diff = c.Difference.GetValueOrDefault();
        return diff == 0m ? "Sem diferença"
            : diff > 0 ? $"Sobra R$ {diff:N2}"
            : $"Falta R$ {Math.Abs(diff):N2}";
    }

    /// <summary>
    /// A surplus and an unchecked register share the warn tone; only a shortage gets danger, and
    /// zero gets ok.
    /// </summary>
    private static string DifferenceTone(CashRegisterResponse c)
    {
        if (!c.CountedAmount.HasValue)
        {
            return "pn-tag-warn";
        }

        var diff = c.Difference.GetValueOrDefault();
        return diff == 0m ? "pn-tag-ok"
            : diff > 0 ? "pn-tag-warn"
            : "pn-tag-danger";
    }

    // Confere um caixa que fechou sem conferência (o automático).
    private async Task CountAsync()
    {
        // Re-entry guard: a second click while a request runs, or a call with no register open,
        // does nothing.
        if (counting || detail is null)
        {
            return;
        }

        // Render now so the disabled "Salvando..." state is visible during the await.
        counting = true;
        StateHasChanged();

        try
        {
            var result = await CashRegisterService.CountAsync(detail.Id, new CloseCashRegisterRequest(countedAmount, countNote));

            // A failed result or an empty payload shows the server's message or a default; the
            // return still passes through finally, which clears counting.
            if (!result.Success || result.Data is null)
            {
                Toast.Error(result.ErrorMessage ?? "Não foi possível conferir o caixa.");
                return;
            }

            // Mostra o fechamento com a conferência na tela e atualiza a linha da lista.
            var counted = result.Data;
            detail = counted;
            // Replaces the row with the same Id by the counted register; if that register is not
            // on the loaded page, the list is unchanged.
            registers = registers.Select(r => r.Id == counted.Id ? counted : r).ToList();
            Toast.Success("Caixa conferido.");
        }
        finally
        {
            counting = false;
            StateHasChanged();
        }
    }

    // Período do filtro até o fim do "até" (dia inteiro).
    private (DateTimeOffset? From, DateTimeOffset? To) Range()
    {
        // Covers whole days: for a day D, from is D at 00:00 and to is one tick before D+1, so
        // records anywhere on the last day are included; the offset follows the DateTime's Kind,
        // which is local unless it is UTC.
        DateTimeOffset? from = fromDate is { } f ? new DateTimeOffset(f.Date) : null;
        DateTimeOffset? to = toDate is { } t ? new DateTimeOffset(t.Date.AddDays(1).AddTicks(-1)) : null;
        return (from, to);
    }

    // PDF do caixa aberto no detalhe (caixa único).
    private Task ExportDetailPdfAsync() =>
        detail is null
            ? Task.CompletedTask
            : ExportAsync(
                () => ReportService.GetCashRegisterPdfAsync(detail.Id),
                $"fechamento-de-caixa-{detail.OpenedAt:yyyy-MM-dd-HHmm}.pdf",
                "Fechamento de caixa");

    // PDF do período: abre/baixa o relatório de caixas fechados filtrado pelas
    // mesmas datas.
    private Task ExportListPdfAsync()
    {
        // Uses the same range as the list but passes no page, so the PDF covers the whole filtered
        // period rather than the visible page.
        var (from, to) = Range();
        return ExportAsync(
            () => ReportService.GetCashRegistersPdfAsync(from, to),
            "relatorio-de-caixa.pdf",
            "Relatório de caixa");
    }

    /// <summary>
    /// The download is passed as a delegate so it runs inside the try; exporting is cleared in
    /// finally even if the download or viewer throws.
    /// </summary>
    private async Task ExportAsync(
        Func<Task<ApiResult<byte[]>>> download,
        string fileName,
        string title)
    {
        exporting = true;
        StateHasChanged();

        try
        {
            // PdfViewer.OpenAsync receives the raw download result and returns an error message,
            // or null on success, which is then shown as a toast.
            var error = await PdfViewer.OpenAsync(await download(), fileName, title);
            if (error is not null)
            {
                Toast.Error(error);
            }
        }
        finally
        {
            exporting = false;
            StateHasChanged();
        }
    }

    // Abre o fechamento de um caixa da lista no diálogo.
    private void ShowDetail(CashRegisterResponse caixa)
    {
        // Shows the list's own instance; a later count replaces both this field and the row.
        detail = caixa;

        // Pré-preenche o contado com o esperado: ajustar o que divergiu é mais rápido
        // do que digitar a gaveta inteira.
        countedAmount = caixa.ExpectedCash;
        // Clears the note so text typed for a previous register is not carried over.
        countNote = null;
        showDetail = true;
    }
}
