// Stand-in for the backend API, written for RalriVan: /api/v1/report (sales summary and the PDFs)
// and GET /api/v1/stock/report.
using DegustApi.Reports;
using DegustApi.Store;
using RalriVan.Shared.Enums;
using RalriVan.Shared.Exceptions;

namespace DegustApi.Endpoints;

/// <summary>
/// Every figure is computed on request from what is stored (orders, payments, registers, carts,
/// stock movements); a PDF is built from the same figures as the screen with the same filters.
/// Query values are the app's: dates in round-trip form, enums by name. A period whose end is
/// before its start is refused.
/// </summary>
public static class ReportEndpoints
{
    public static IEndpointRouteBuilder MapReportEndpoints(this IEndpointRouteBuilder app)
    {
        var report = app.MapGroup("/api/v1/report");

        report.MapGet("/sales-summary", (DateTimeOffset from, DateTimeOffset to, DataStore store) =>
            CheckPeriod(from, to) ?? Results.Ok(SalesSummary(store, from, to)));

        report.MapGet("/sales-summary/pdf", (DateTimeOffset from, DateTimeOffset to, DataStore store) =>
            CheckPeriod(from, to) ?? Pdf(SalesSummaryReport.Pdf(SalesSummary(store, from, to), Period(from, to)), "resumo-de-vendas.pdf"));

        app.MapGet("/api/v1/stock/report", (DateTimeOffset? from, DateTimeOffset? to, DataStore store) =>
            CheckPeriod(from, to) ?? Results.Ok(store.Read(s => StockReport.Build(s, from, to))));

        report.MapGet("/stock/pdf", (DateTimeOffset? from, DateTimeOffset? to, DataStore store) =>
            CheckPeriod(from, to) ?? Pdf(StockReport.Pdf(store.Read(s => StockReport.Build(s, from, to)), Period(from, to)), "relatorio-de-estoque.pdf"));

        report.MapGet("/carts/pdf", (DateTimeOffset? from, DateTimeOffset? to, DataStore store) =>
            CheckPeriod(from, to) ?? Pdf(CartsReport.Pdf(store.Read(s =>
                CartEndpoints.Filter(s, null, null, from, to).Select(c => c.ToResponse(s)).ToList()), Period(from, to)), "carrinhos.pdf"));

        report.MapGet("/payments/pdf", (PaymentStatus? status, PaymentMethod? method, string? searchTerm,
            DateTimeOffset? dateFrom, DateTimeOffset? dateTo, DataStore store) =>
            CheckPeriod(dateFrom, dateTo) ?? Pdf(store.Read(s =>
                PaymentsReport.Pdf(s, status, method, searchTerm, dateFrom, dateTo, Period(dateFrom, dateTo))), "pagamentos.pdf"));

        // The closed registers of the period (opening time), as the report page lists them.
        report.MapGet("/cash-registers/pdf", (DateTimeOffset? from, DateTimeOffset? to, DataStore store, TimeProvider clock) =>
            CheckPeriod(from, to) ?? Pdf(CashRegisterReport.Pdf(store.Write(s =>
            {
                s.OpenCashRegister(clock.GetUtcNow());
                return s.CashRegisters
                    .Where(c => c.Status == CashRegisterStatus.Closed
                        && (from is null || c.OpenedAt >= from) && (to is null || c.OpenedAt <= to))
                    .OrderByDescending(c => c.OpenedAt)
                    .Select(c => c.ToResponse())
                    .ToList();
            }), Period(from, to)), "relatorio-de-caixa.pdf"));

        report.MapGet("/cash-registers/{id:guid}/pdf", (Guid id, DataStore store, TimeProvider clock) =>
            Pdf(CashRegisterReport.Pdf(store.Write(s =>
            {
                s.OpenCashRegister(clock.GetUtcNow());
                return (s.CashRegisters.FirstOrDefault(c => c.Id == id) ?? throw CashRegisterException.ThrowNotFound()).ToResponse();
            })), "fechamento-de-caixa.pdf"));

        return app;
    }

    private static RalriVan.Shared.Models.Report.SalesSummaryResponse SalesSummary(DataStore store, DateTimeOffset from, DateTimeOffset to) =>
        SalesSummaryReport.Build(store.Read(s => s.Orders.Select(o => o.ToResponse(s)).ToList()), from, to);

    /// <summary>The period as the PDFs print it: the days the app asked for (in the offset it sent).</summary>
    public static string Period(DateTimeOffset? from, DateTimeOffset? to)
    {
        static string Day(DateTimeOffset d) => d.ToString("dd/MM/yyyy");
        return (from, to) switch
        {
            ({ } f, { } t) when Day(f) == Day(t) => Day(f),
            ({ } f, { } t) => $"{Day(f)} a {Day(t)}",
            ({ } f, null) => $"Desde {Day(f)}",
            (null, { } t) => $"Até {Day(t)}",
            _ => "Todo o período",
        };
    }

    public static IResult? CheckPeriod(DateTimeOffset? from, DateTimeOffset? to) =>
        from is { } f && to is { } t && t < f
            ? Errors.ApiErrors.BadRequest("A data final não pode ser anterior à inicial.")
            : null;

    public static IResult Pdf(byte[] bytes, string fileName) =>
        Results.File(bytes, "application/pdf", fileName);
}
