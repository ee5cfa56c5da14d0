// Stand-in for the backend API, written for RalriVan: the cash register PDFs (one closing, and the
// closed registers of a period).
using RalriVan.Shared.Enums;
using RalriVan.Shared.Models.CashRegister;
using RalriVan.Shared.Rules;

namespace DegustApi.Reports;

/// <summary>The same figures the app shows in its "Relatório do caixa" dialog and list.</summary>
public static class CashRegisterReport
{
    public static byte[] Pdf(CashRegisterResponse c)
    {
        var pdf = new PdfReport("Fechamento de caixa", "Aberto em " + When(c.OpenedAt));
        Body(pdf, c);
        if (c.Movements.Count > 0)
        {
            pdf.Heading("Movimentações").Row("Descrição", "Tipo", "Valor", "Por", "Data");
            foreach (var m in c.Movements)
                pdf.Row(m.Description, CashMovementTypeNames.Of(m.Type), PdfReport.Money(m.Amount), m.CreatedByName, When(m.CreatedAt));
        }
        if (c.Sales.Count > 0)
        {
            pdf.Heading("Vendas").Row("Pedido", "Forma", "Valor", "Por", "Data");
            foreach (var s in c.Sales)
                pdf.Row("#" + s.OrderCode, RalriVan.Shared.Enums.PaymentMethodNames.Short(s.Method), PdfReport.Money(s.Amount), s.OperatorName, When(s.At));
        }
        if (c.Refunds.Count > 0)
        {
            pdf.Heading("Devoluções").Row("Pedido", "Forma", "Valor", "Data");
            foreach (var r in c.Refunds)
                pdf.Row(r.OrderCode is null ? "" : "#" + r.OrderCode, RalriVan.Shared.Enums.PaymentMethodNames.Short(r.Method), PdfReport.Money(r.Amount), When(r.At));
        }
        return pdf.Build();
    }

    public static byte[] Pdf(IReadOnlyList<CashRegisterResponse> registers, string period)
    {
        var pdf = new PdfReport("Relatório de caixa", period)
            .Row("Caixas fechados", registers.Count.ToString())
            .Row("Total de vendas", PdfReport.Money(registers.Sum(c => c.TotalSales)))
            .Row("Diferença somada", PdfReport.Money(registers.Sum(c => c.Difference ?? 0)))
            .Heading("Caixas")
            .Row("Aberto em", "Fechado em", "Vendas", "Esperado", "Contado", "Diferença");
        foreach (var c in registers)
            pdf.Row(When(c.OpenedAt), c.ClosedAt is { } closed ? Short(closed) + (c.AutoClosed ? " auto" : "") : "Em aberto",
                PdfReport.Money(c.TotalSales), PdfReport.Money(c.ExpectedCash),
                c.CountedAmount is { } counted ? PdfReport.Money(counted) : "—", Difference(c));
        if (registers.Count == 0)
            pdf.Note("Nenhum caixa fechado no período.");
        return pdf.Build();
    }

    private static void Body(PdfReport pdf, CashRegisterResponse c)
    {
        pdf.Row("Aberto por", (c.AutoOpened ? "Automático" : c.OpenedByName) + " — " + When(c.OpenedAt));
        if (c.ClosedAt is { } closed)
            pdf.Row("Fechado por", (c.AutoClosed ? "Automático" : c.ClosedByName) + " — " + When(closed));
        pdf.Row("Fundo de troco", PdfReport.Money(c.InitialAmount))
            .Row("Vendas em dinheiro", PdfReport.Money(c.CashSales))
            .Row("Vendas em cartão", PdfReport.Money(c.CardSales))
            .Row("Vendas em PIX", PdfReport.Money(c.PixSales))
            .Row("Total de vendas", PdfReport.Money(c.TotalSales));
        if (c.TotalRefunds > 0)
            pdf.Row("Devoluções em dinheiro", PdfReport.Money(c.CashRefunds))
                .Row("Devoluções em cartão", PdfReport.Money(c.CardRefunds))
                .Row("Devoluções em PIX", PdfReport.Money(c.PixRefunds))
                .Row("Total de devoluções", PdfReport.Money(c.TotalRefunds));
        pdf.Row("Suprimentos", PdfReport.Money(c.TotalSupplies))
            .Row("Sangrias", PdfReport.Money(c.TotalWithdrawals))
            .Row("Saídas", PdfReport.Money(c.TotalExpenses))
            .Row("Esperado na gaveta (dinheiro)", PdfReport.Money(c.ExpectedCash))
            .Row("Contado", c.CountedAmount is { } counted ? PdfReport.Money(counted) : "Sem conferência")
            .Row("Diferença", Difference(c));
        if (!string.IsNullOrWhiteSpace(c.ClosingNote))
            pdf.Row("Observação", c.ClosingNote);
    }

    private static string Difference(CashRegisterResponse c) =>
        c.CountedAmount is null ? "Sem conferência"
        : c.Difference is not { } diff || diff == 0 ? "Sem diferença"
        : diff > 0 ? "Sobra " + PdfReport.Money(diff)
        : "Falta " + PdfReport.Money(-diff);

    /// <summary>A stored moment on the store's clock (Brazil).</summary>
    public static string When(DateTimeOffset at) => StoreRules.ToBrazil(at).ToString("dd/MM/yyyy HH:mm");

    private static string Short(DateTimeOffset at) => StoreRules.ToBrazil(at).ToString("dd/MM HH:mm");
}
