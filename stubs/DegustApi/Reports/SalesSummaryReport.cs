// Stand-in for the backend API, written for RalriVan: the sales summary (GET
// /api/v1/report/sales-summary and its PDF), from the stored orders and their payments.
using System.ComponentModel.DataAnnotations;
using System.Reflection;
using RalriVan.Shared.Enums;
using RalriVan.Shared.Models.Order;
using RalriVan.Shared.Models.Report;
using RalriVan.Shared.Rules;

namespace DegustApi.Reports;

/// <summary>
/// The orders created in [from, to]: counts, money and breakdowns of the ones not cancelled
/// (cancelled ones are only counted and listed), payments by method from the approved ones,
/// refunds from the refunded ones, and the same figures for the period of the same length just
/// before. Days and hours are the caller's own (the offset its dates were sent with), so the
/// buckets match the days the app asked for.
/// </summary>
public static class SalesSummaryReport
{
    private const int TopProducts = 10;

    public static SalesSummaryResponse Build(IReadOnlyList<OrderResponse> orders, DateTimeOffset from, DateTimeOffset to)
    {
        var offset = from.Offset;
        var inPeriod = Between(orders, from, to);
        var sold = inPeriod.Where(o => o.Status != OrderStatus.Cancelled).ToList();
        var previous = Between(orders, from - (to - from) - TimeSpan.FromTicks(1), from - TimeSpan.FromTicks(1))
            .Where(o => o.Status != OrderStatus.Cancelled).ToList();
        var lines = sold.SelectMany(o => (o.OrderProducts ?? []).Select(l => (Order: o, Line: l))).ToList();
        var approved = inPeriod.SelectMany(o => o.Payments).Where(p => p.Status == PaymentStatus.Approved).ToList();
        var total = sold.Sum(o => o.TotalAmount);
        var previousTotal = previous.Sum(o => o.TotalAmount);
        DateTime Local(DateTimeOffset at) => at.ToOffset(offset).DateTime;

        var firstDay = DateOnly.FromDateTime(Local(from));
        var lastDay = DateOnly.FromDateTime(Local(to));
        return new SalesSummaryResponse
        {
            From = from,
            To = to,
            OrdersCount = sold.Count,
            CancelledCount = inPeriod.Count - sold.Count,
            SubTotal = sold.Sum(o => o.SubTotal),
            Discounts = sold.Sum(o => o.Discount ?? 0),
            PromotionDiscounts = lines.Sum(x => OrderTotals.LineDiscount(x.Line.UnitDiscount, x.Line.Quantity)),
            Freight = sold.Sum(o => o.Freight ?? 0),
            Total = total,
            AverageTicket = Average(total, sold.Count),
            ReceivedTotal = approved.Sum(p => p.Amount),
            Refunds = inPeriod.SelectMany(o => o.Payments).Where(p => p.Status == PaymentStatus.Refunded).Sum(p => p.Amount),
            PreviousOrdersCount = previous.Count,
            PreviousTotal = previousTotal,
            PreviousAverageTicket = Average(previousTotal, previous.Count),
            ByDay = [.. Enumerable.Range(0, Math.Max(0, lastDay.DayNumber - firstDay.DayNumber + 1))
                .Select(firstDay.AddDays)
                .Select(day => (Day: day, Of: sold.Where(o => DateOnly.FromDateTime(Local(o.CreatedAt)) == day).ToList()))
                .Select(d => new ReportDayTotal { Date = d.Day, OrdersCount = d.Of.Count, Total = d.Of.Sum(o => o.TotalAmount) })],
            ByHour = [.. Enumerable.Range(0, 24)
                .Select(hour => (Hour: hour, Of: sold.Where(o => Local(o.CreatedAt).Hour == hour).ToList()))
                .Select(h => new ReportHourTotal { Hour = h.Hour, OrdersCount = h.Of.Count, Total = h.Of.Sum(o => o.TotalAmount) })],
            ByMethod = [.. approved.GroupBy(p => p.Method)
                .Select(g => new ReportMethodTotal { Method = g.Key, Count = g.Count(), Amount = g.Sum(p => p.Amount) })
                .OrderByDescending(m => m.Amount)],
            ByAttendant = [.. sold.Where(o => o.Attendant is not null)
                .GroupBy(o => string.IsNullOrWhiteSpace(o.Attendant!.FullName) ? o.Attendant.UserName : o.Attendant.FullName)
                .Select(g => new ReportAttendantTotal { Attendant = g.Key, OrdersCount = g.Count(), Total = g.Sum(o => o.TotalAmount) })
                .OrderByDescending(a => a.Total)],
            TopProducts = [.. lines.GroupBy(x => x.Line.Product.Name)
                .Select(g => new ReportProductTotal
                {
                    Product = g.Key,
                    Quantity = g.Sum(x => x.Line.Quantity),
                    Revenue = g.Sum(x => OrderTotals.Line(x.Line.Price, x.Line.UnitDiscount, x.Line.Quantity)),
                })
                .OrderByDescending(p => p.Quantity).ThenByDescending(p => p.Revenue)
                .Take(TopProducts)],
            ByPromotion = [.. lines.Where(x => !string.IsNullOrWhiteSpace(x.Line.PromotionName) && x.Line.UnitDiscount > 0)
                .GroupBy(x => x.Line.PromotionName!)
                .Select(g => new ReportPromotionTotal
                {
                    Promotion = g.Key,
                    OrdersCount = g.Select(x => x.Order.Id).Distinct().Count(),
                    Quantity = g.Sum(x => x.Line.Quantity),
                    Discount = g.Sum(x => OrderTotals.LineDiscount(x.Line.UnitDiscount, x.Line.Quantity)),
                })
                .OrderByDescending(p => p.Discount)],
            ByCoupon = [.. sold.Where(o => !string.IsNullOrWhiteSpace(o.CouponCode))
                .GroupBy(o => o.CouponCode!.ToUpperInvariant())
                .Select(g => new ReportCouponTotal { Coupon = g.Key, OrdersCount = g.Count(), Total = g.Sum(o => o.TotalAmount), Discount = g.Sum(o => o.Discount ?? 0) })
                .OrderByDescending(c => c.OrdersCount)],
            ByOrigin = [.. sold.GroupBy(o => Name(o.Source))
                .Select(g => new ReportOriginTotal { Origin = g.Key, OrdersCount = g.Count(), Total = g.Sum(o => o.TotalAmount) })
                .OrderByDescending(o => o.Total)],
            Orders = [.. inPeriod.OrderByDescending(o => o.CreatedAt).Select(o => new ReportOrderLine
            {
                OrderNumber = o.OrderNumber,
                CreatedAt = o.CreatedAt,
                Origin = Name(o.Source),
                Customer = o.CustomerName ?? o.Customer?.Name ?? "",
                Payment = Payment(o),
                Situation = Name(o.Status),
                Total = o.TotalAmount,
                Cancelled = o.Status == OrderStatus.Cancelled,
            })],
        };
    }

    public static byte[] Pdf(SalesSummaryResponse r, string period)
    {
        var pdf = new PdfReport("Resumo de vendas", period)
            .Row("Faturamento", PdfReport.Money(r.Total))
            .Row("Recebido", PdfReport.Money(r.ReceivedTotal))
            .Row("Pedidos", r.OrdersCount.ToString())
            .Row("Ticket médio", PdfReport.Money(r.AverageTicket))
            .Row("Período anterior", $"{PdfReport.Money(r.PreviousTotal)} em {r.PreviousOrdersCount} pedidos")
            .Row("Subtotal", PdfReport.Money(r.SubTotal))
            .Row("Promoções", PdfReport.Money(r.PromotionDiscounts))
            .Row("Descontos manuais", PdfReport.Money(r.Discounts))
            .Row("Frete", PdfReport.Money(r.Freight))
            .Row("Cancelados", r.CancelledCount.ToString())
            .Row("Estornos", PdfReport.Money(r.Refunds));
        Table(pdf, "Por forma de pagamento", ["Forma", "Pagamentos", "Valor"],
            r.ByMethod.Select(m => new[] { PaymentMethodNames.Short(m.Method), m.Count.ToString(), PdfReport.Money(m.Amount) }));
        Table(pdf, "Por origem", ["Origem", "Pedidos", "Total"],
            r.ByOrigin.Select(o => new[] { o.Origin, o.OrdersCount.ToString(), PdfReport.Money(o.Total) }));
        Table(pdf, "Por atendente", ["Atendente", "Pedidos", "Total"],
            r.ByAttendant.Select(a => new[] { a.Attendant, a.OrdersCount.ToString(), PdfReport.Money(a.Total) }));
        Table(pdf, "Mais vendidos", ["Produto", "Qtd", "Receita"],
            r.TopProducts.Select(p => new[] { p.Product, StockDisplay.Number(p.Quantity), PdfReport.Money(p.Revenue) }));
        Table(pdf, "Promoções", ["Promoção", "Pedidos", "Itens", "Desconto dado"],
            r.ByPromotion.Select(p => new[] { p.Promotion, p.OrdersCount.ToString(), StockDisplay.Number(p.Quantity), PdfReport.Money(p.Discount) }));
        Table(pdf, "Cupons", ["Cupom", "Pedidos", "Vendido", "Desconto dado"],
            r.ByCoupon.Select(c => new[] { c.Coupon, c.OrdersCount.ToString(), PdfReport.Money(c.Total), PdfReport.Money(c.Discount) }));
        Table(pdf, "Por dia", ["Dia", "Pedidos", "Total"],
            r.ByDay.Where(d => d.OrdersCount > 0).Select(d => new[] { d.Date.ToString("dd/MM/yyyy"), d.OrdersCount.ToString(), PdfReport.Money(d.Total) }));
        Table(pdf, "Pedidos", ["Nº · Cliente", "Data", "Origem", "Pagamento", "Situação", "Total"],
            r.Orders.Select(o => new[] { $"#{o.OrderNumber} {o.Customer}", o.CreatedAt.ToOffset(r.From.Offset).ToString("dd/MM HH:mm"), o.Origin, o.Payment, o.Situation, PdfReport.Money(o.Total) }));
        return pdf.Build();
    }

    private static void Table(PdfReport pdf, string heading, string[] header, IEnumerable<string[]> rows)
    {
        pdf.Heading(heading).Row(header);
        var any = false;
        foreach (var row in rows)
        {
            pdf.Row(row);
            any = true;
        }
        if (!any)
            pdf.Note("Nada no período.");
    }

    private static List<OrderResponse> Between(IEnumerable<OrderResponse> orders, DateTimeOffset from, DateTimeOffset to) =>
        [.. orders.Where(o => o.CreatedAt >= from && o.CreatedAt <= to)];

    private static decimal Average(decimal total, int count) =>
        count == 0 ? 0 : Math.Round(total / count, 2, MidpointRounding.AwayFromZero);

    /// <summary>The approved methods of the order ("Dinheiro + PIX"), or what is still owed.</summary>
    private static string Payment(OrderResponse o)
    {
        var methods = o.Payments.Where(p => p.Status == PaymentStatus.Approved).Select(p => PaymentMethodNames.Short(p.Method)).Distinct().ToList();
        return methods.Count > 0 ? string.Join(" + ", methods)
            : o.Payments.Any(p => p.Status == PaymentStatus.Refunded) ? "Estornado"
            : "Pendente";
    }

    /// <summary>The enum's [Display(Name)] (Balcão, Mesa, Em preparação…), else its name.</summary>
    public static string Name<T>(T value) where T : struct, Enum =>
        typeof(T).GetField(value.ToString())?.GetCustomAttribute<DisplayAttribute>()?.Name ?? value.ToString();
}
