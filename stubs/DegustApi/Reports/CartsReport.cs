// Stand-in for the backend API, written for RalriVan: the carts PDF (created against converted).
using RalriVan.Shared.Models.Cart;

namespace DegustApi.Reports;

/// <summary>The cart report page's figures: created, converted, abandoned, the rate, and the carts.</summary>
public static class CartsReport
{
    public static byte[] Pdf(IReadOnlyList<CartResponse> carts, string period)
    {
        var converted = carts.Count(c => c.Converted);
        var pdf = new PdfReport("Carrinhos", period)
            .Row("Criados", carts.Count.ToString())
            .Row("Convertidos", converted.ToString())
            .Row("Abandonados", (carts.Count - converted).ToString())
            .Row("Taxa de conversão", (carts.Count == 0 ? 0 : (int)Math.Round(converted * 100.0 / carts.Count)) + "%")
            .Heading("Carrinhos")
            .Row("Cliente", "Criado em", "Itens", "Situação", "Total");
        foreach (var c in carts)
            pdf.Row(string.IsNullOrWhiteSpace(c.Customer?.Name) ? "Sem cliente" : c.Customer.Name, CashRegisterReport.When(c.CreatedAt),
                RalriVan.Shared.Rules.StockDisplay.Number(c.CartProducts.Sum(p => p.Quantity)),
                c.Converted ? "Convertido" : "Abandonado", PdfReport.Money(c.TotalAmount));
        if (carts.Count == 0)
            pdf.Note("Nenhum carrinho no período.");
        return pdf.Build();
    }
}
