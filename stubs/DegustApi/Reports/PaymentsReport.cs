// Stand-in for the backend API, written for RalriVan: the payments PDF (the payments page's list
// with its filters).
using DegustApi.Store;
using RalriVan.Shared.Enums;

namespace DegustApi.Reports;

/// <summary>
/// The payments POST /api/v1/payment/search would list for the same filters (status, method, the
/// reference or the order number, creation period), all of them, newest first, with the totals by
/// status.
/// </summary>
public static class PaymentsReport
{
    public static byte[] Pdf(DataStore s, PaymentStatus? status, PaymentMethod? method, string? searchTerm,
        DateTimeOffset? from, DateTimeOffset? to, string period)
    {
        var term = searchTerm?.Trim();
        var payments = s.Payments
            .Where(p => status is null || p.Status == status)
            .Where(p => method is null || p.Method == method)
            .Where(p => from is null || p.CreatedAt >= from)
            .Where(p => to is null || p.CreatedAt <= to)
            .Where(p => string.IsNullOrEmpty(term)
                || p.ExternalReference.Contains(term, StringComparison.OrdinalIgnoreCase)
                || s.Orders.Any(o => o.Id == p.OrderId && o.OrderNumber.ToString() == term.TrimStart('#')))
            .OrderByDescending(p => p.CreatedAt)
            .Select(p => (Payment: p, Order: s.Orders.FirstOrDefault(o => o.Id == p.OrderId)))
            .ToList();

        var pdf = new PdfReport("Pagamentos", period + (status is { } st ? " · " + PaymentStatusNames.Of(st) : "")
            + (method is { } m ? " · " + PaymentMethodNames.Short(m) : "") + (string.IsNullOrEmpty(term) ? "" : $" · \"{term}\""))
            .Row("Pagamentos", payments.Count.ToString());
        foreach (var g in payments.GroupBy(x => x.Payment.Status).OrderBy(g => g.Key))
            pdf.Row(PaymentStatusNames.Of(g.Key), PdfReport.Money(g.Sum(x => x.Payment.Amount)));
        pdf.Heading("Lista").Row("Pedido", "Forma", "Situação", "Valor", "Data");
        foreach (var (p, o) in payments)
            pdf.Row(o is null ? "" : $"#{o.OrderNumber} {o.CustomerName}", PaymentMethodNames.Short(p.Method), PaymentStatusNames.Of(p.Status),
                PdfReport.Money(p.Amount), CashRegisterReport.When(p.CreatedAt));
        if (payments.Count == 0)
            pdf.Note("Nenhum pagamento encontrado.");
        return pdf.Build();
    }
}
