/*
 * Fetches report data and ready-made PDFs from /api/v1/report. The sales summary comes back as
 * deserialized JSON, or null on a non-success status. Each PDF method hands its path and named
 * filter values to GetPdfAsync. That method drops empty values, builds the query string, and
 * returns the raw bytes or a failure result.
 */
using System.Net.Http.Json;
using System.Text.Json;
using RalriVan.Models;
using RalriVan.Services.Report.Interfaces;
using RalriVan.Shared.Models.Report;
using RalriVan.Utilities;

namespace RalriVan.Services.Report
{
    /// <summary>
    /// Envelopes dos relatórios vêm prontos do servidor — o cliente só baixa, exibe
    /// e repassa o filtro; nenhum total ou fórmula é recalculado aqui.
    /// </summary>
    public class ReportService : BaseService, IReportService
    {
        private readonly IHttpClientFactory _httpClientFactory;
        private const string BaseUrl = "/api/v1/report";

        public ReportService(IHttpClientFactory httpClientFactory)
        {
            _httpClientFactory = httpClientFactory;
        }

        public async Task<SalesSummaryResponse?> GetSalesSummaryAsync(DateTimeOffset from, DateTimeOffset to)
        {
            var client = _httpClientFactory.CreateClient(ClientName);
            // Both bounds are required and formatted with the round-trip "o" pattern, which keeps
            // the offset. They are escaped because a '+' in the offset would otherwise read as a
            // space in the query.
            var url = $"{BaseUrl}/sales-summary" +
                      $"?from={Uri.EscapeDataString(from.ToString("o"))}&to={Uri.EscapeDataString(to.ToString("o"))}";
            var response = await client.GetAsync(url);
            // Non-success gives null, and exceptions are not caught, unlike in the PDF methods
            // below.
            if (!response.IsSuccessStatusCode) return null;
            var json = await response.Content.ReadAsStringAsync();
            return JsonSerializer.Deserialize<SalesSummaryResponse>(json, JsonConfiguration.DefaultOptions);
        }

        // ---- PDFs ----
        // Cada um baixa o PDF pronto do servidor.
        public Task<ApiResult<byte[]>> GetSalesSummaryPdfAsync(DateTimeOffset from, DateTimeOffset to) =>
            GetPdfAsync("sales-summary/pdf", ("from", from), ("to", to));

        /// <summary>
        /// The bounds are nullable here; a null from or to is left out of the query entirely.
        /// </summary>
        public Task<ApiResult<byte[]>> GetCashRegistersPdfAsync(DateTimeOffset? from, DateTimeOffset? to) =>
            GetPdfAsync("cash-registers/pdf", ("from", from), ("to", to));

        public Task<ApiResult<byte[]>> GetCashRegisterPdfAsync(Guid id) =>
            GetPdfAsync($"cash-registers/{id}/pdf");

        public Task<ApiResult<byte[]>> GetCartsPdfAsync(DateTimeOffset? from, DateTimeOffset? to) =>
            GetPdfAsync("carts/pdf", ("from", from), ("to", to));

        public Task<ApiResult<byte[]>> GetStockPdfAsync(DateTimeOffset? from, DateTimeOffset? to) =>
            GetPdfAsync("stock/pdf", ("from", from), ("to", to));

        /// <summary>
        /// Enum filters go as their ToString() text. An empty searchTerm is dropped just like a
        /// null one.
        /// </summary>
        public Task<ApiResult<byte[]>> GetPaymentsPdfAsync(Shared.Enums.PaymentStatus? status, Shared.Enums.PaymentMethod? method,
            string? searchTerm, DateTimeOffset? dateFrom, DateTimeOffset? dateTo) =>
            GetPdfAsync("payments/pdf",
                ("status", status), ("method", method), ("searchTerm", searchTerm),
                ("dateFrom", dateFrom), ("dateTo", dateTo));

        private async Task<ApiResult<byte[]>> GetPdfAsync(string path, params (string Key, object? Value)[] query)
        {
            try
            {
                // Keeps only pairs whose value is neither null nor "". For example, ("from",
                // null), ("to", x) yields just to=… with x in "o" format. Non-date values use
                // ToString(), and each value is escaped.
                var filters = query
                    .Where(q => q.Value is not null and not "")
                    .Select(q => $"{q.Key}=" + Uri.EscapeDataString(q.Value is DateTimeOffset d ? d.ToString("o") : q.Value!.ToString()!));
                // The '?' is added only when at least one filter survives, so a call with every
                // value null requests the bare path.
                var url = "/api/v1/report/" + path + (filters.Any() ? "?" + string.Join("&", filters) : "");

                var client = _httpClientFactory.CreateClient(ClientName);
                var response = await client.GetAsync(url);
                // Success returns the response body as bytes. Otherwise the result of
                // ExtractErrorAsync is wrapped through ApiResult.From.
                return response.IsSuccessStatusCode
                    ? ApiResult<byte[]>.Ok(await response.Content.ReadAsByteArrayAsync())
                    : ApiResult<byte[]>.From(await ExtractErrorAsync(response));
            }
            catch (Exception ex)
            {
                // Any thrown exception becomes a failure made of a generic PDF message followed by
                // ErrorText.Of(ex).
                return ApiResult<byte[]>.Fail("Não foi possível gerar o PDF. " + ErrorText.Of(ex));
            }
        }
    }
}
