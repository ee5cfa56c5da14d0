// Stand-in for the backend API, written for RalriVan: the stock report (GET /api/v1/stock/report
// and its PDF), from the stored stock movements.
using DegustApi.Store;
using RalriVan.Shared.Enums;
using RalriVan.Shared.Models.Stock;
using RalriVan.Shared.Rules;

namespace DegustApi.Reports;

/// <summary>
/// Per item, within the period: purchased (purchases), consumed (sales less sale returns), lost
/// (losses) and adjusted (the signed differences of the counts); the balance is the one at the end
/// of the period. Money is at the item's current cost. Below minimum counts the active items whose
/// balance StockDisplay.Level does not call ok.
/// </summary>
public static class StockReport
{
    public static StockReportResponse Build(DataStore store, DateTimeOffset? from, DateTimeOffset? to)
    {
        var lines = store.StockItems
            .OrderBy(i => i.Name, StringComparer.OrdinalIgnoreCase)
            .Select(item =>
            {
                var movements = store.StockMovements.Where(m => m.StockItemId == item.Id && (to is null || m.CreatedAt <= to)).ToList();
                var period = movements.Where(m => from is null || m.CreatedAt >= from).ToList();
                decimal Of(params StockMovementType[] types) => period.Where(m => types.Contains(m.Type)).Sum(m => m.Quantity);

                var balance = movements.Sum(m => m.Quantity);
                var consumed = -Of(StockMovementType.Sale, StockMovementType.SaleReturn);
                var lost = -Of(StockMovementType.Loss);
                return new StockReportLineResponse(
                    item.Id, item.Name, item.Unit, item.ProductId is not null, item.Active,
                    balance, item.MinimumQuantity, item.Cost,
                    Of(StockMovementType.Purchase), consumed, lost, Of(StockMovementType.Adjustment),
                    Money(consumed * item.Cost), Money(lost * item.Cost), Money(balance * item.Cost));
            })
            .ToList();

        return new StockReportResponse(
            lines,
            lines.Sum(l => l.StockValue),
            lines.Sum(l => l.ConsumptionCost),
            lines.Sum(l => l.LossCost),
            lines.Count(l => l.Active && StockDisplay.Level(l.Balance, l.MinimumQuantity) != StockLevel.Ok));
    }

    public static byte[] Pdf(StockReportResponse report, string period)
    {
        var pdf = new PdfReport("Relatório de estoque", period)
            .Row("Valor em estoque", PdfReport.Money(report.StockValue))
            .Row("Custo do consumo", PdfReport.Money(report.ConsumptionCost))
            .Row("Perdas", PdfReport.Money(report.LossCost))
            .Row("Abaixo do mínimo", report.BelowMinimum.ToString())
            .Heading("Insumos")
            .Row("Insumo", "Saldo", "Entradas", "Consumo", "Perdas", "Ajustes", "Em estoque");
        foreach (var l in report.Lines)
            pdf.Row(l.Name + (l.Active ? "" : " (inativo)"),
                StockDisplay.Quantity(l.Balance, l.Unit), StockDisplay.Number(l.Purchased), StockDisplay.Number(l.Consumed),
                StockDisplay.Number(l.Lost), StockDisplay.Number(l.Adjusted), PdfReport.Money(l.StockValue));
        if (report.Lines.Count == 0)
            pdf.Note("Nenhum insumo cadastrado.");
        return pdf.Build();
    }

    private static decimal Money(decimal value) => Math.Round(value, 2, MidpointRounding.AwayFromZero);
}
