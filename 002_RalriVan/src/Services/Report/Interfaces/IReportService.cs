/*
 * Contract for reports: a sales summary object for display, and PDF exports returned as byte
 * arrays inside an ApiResult. The sales summary and its PDF require a period. The other
 * period-based exports take optional bounds.
 */
using RalriVan.Models;
using RalriVan.Shared.Models.Report;

namespace RalriVan.Services.Report.Interfaces;

public interface IReportService
{
    /// <summary>O resumo de vendas do período, para a tela.</summary>
    Task<SalesSummaryResponse> GetSalesSummaryAsync(DateTimeOffset from, DateTimeOffset to);

    Task<ApiResult<byte[]>> GetSalesSummaryPdfAsync(DateTimeOffset from, DateTimeOffset to);
    Task<ApiResult<byte[]>> GetCashRegistersPdfAsync(DateTimeOffset? from, DateTimeOffset? to);
    /// <summary>
    /// Report for a single cash register, chosen by its Guid rather than by a period.
    /// </summary>
    Task<ApiResult<byte[]>> GetCashRegisterPdfAsync(Guid id);
    Task<ApiResult<byte[]>> GetCartsPdfAsync(DateTimeOffset? from, DateTimeOffset? to);
    Task<ApiResult<byte[]>> GetStockPdfAsync(DateTimeOffset? from, DateTimeOffset? to);

    Task<ApiResult<byte[]>> GetPaymentsPdfAsync(
        RalriVan.Shared.Enums.PaymentStatus? status,
        RalriVan.Shared.Enums.PaymentMethod? method,
        string? searchTerm,
        DateTimeOffset? dateFrom,
        DateTimeOffset? dateTo);
}
