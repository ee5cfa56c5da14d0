/*
 * Holds a sales report as plain settable data: order counts and decimal money totals for the
 * From–To range, a set of Previous figures, and breakdown lists by day, hour, payment method,
 * attendant, product, promotion, coupon, origin and single order. These types hold no logic, so
 * whatever fills them computes every value, including the averages.
 */
namespace RalriVan.Shared.Models.Report;

public class SalesSummaryResponse
{
    /// <summary>
    /// From and To are DateTimeOffset, so each carries its own UTC offset, and nothing here checks
    /// that From comes before To.
    /// </summary>
    public DateTimeOffset From { get; set; }
    public DateTimeOffset To { get; set; }
    public int OrdersCount { get; set; }
    public int CancelledCount { get; set; }
    /// <summary>
    /// Money fields use decimal, which keeps base-ten amounts exact, unlike float or double;
    /// nothing here ties Total to SubTotal, Discounts or Freight.
    /// </summary>
    public decimal SubTotal { get; set; }
    public decimal Discounts { get; set; }
    public decimal PromotionDiscounts { get; set; }
    public decimal Freight { get; set; }
    public decimal Total { get; set; }
    public decimal AverageTicket { get; set; }
    public decimal ReceivedTotal { get; set; }
    public decimal Refunds { get; set; }
    public int PreviousOrdersCount { get; set; }
    public decimal PreviousTotal { get; set; }
    public decimal PreviousAverageTicket { get; set; }

    /// <summary>
    /// Every list starts as an empty collection, so a new instance can be iterated or serialized
    /// without null checks unless a caller assigns null.
    /// </summary>
    public List<ReportDayTotal> ByDay { get; set; } = [];
    public List<ReportHourTotal> ByHour { get; set; } = [];
    public List<ReportMethodTotal> ByMethod { get; set; } = [];
    public List<ReportAttendantTotal> ByAttendant { get; set; } = [];
    public List<ReportProductTotal> TopProducts { get; set; } = [];
    public List<ReportPromotionTotal> ByPromotion { get; set; } = [];
    public List<ReportCouponTotal> ByCoupon { get; set; } = [];
    public List<ReportOriginTotal> ByOrigin { get; set; } = [];
    public List<ReportOrderLine> Orders { get; set; } = [];
}

public class ReportDayTotal
{
    /// <summary>
    /// DateOnly holds just the calendar day, with no time or offset, unlike the DateTimeOffset
    /// range above.
    /// </summary>
    public DateOnly Date { get; set; }
    public int OrdersCount { get; set; }
    public decimal Total { get; set; }
}

public class ReportHourTotal
{
    /// <summary>
    /// Plain int, with no range check on the hour value.
    /// </summary>
    public int Hour { get; set; }
    public int OrdersCount { get; set; }
    public decimal Total { get; set; }
}

public class ReportOriginTotal
{
    public string Origin { get; set; } = string.Empty;
    public int OrdersCount { get; set; }
    public decimal Total { get; set; }
}

public class ReportOrderLine
{
    public int OrderNumber { get; set; }
    public DateTimeOffset CreatedAt { get; set; }
    public string Origin { get; set; } = string.Empty;
    public string Customer { get; set; } = string.Empty;
    public string Payment { get; set; } = string.Empty;
    public string Situation { get; set; } = string.Empty;
    public decimal Total { get; set; }
    public bool Cancelled { get; set; }
}

public class ReportPromotionTotal
{
    public string Promotion { get; set; } = string.Empty;
    public int OrdersCount { get; set; }
    public decimal Quantity { get; set; }
    public decimal Discount { get; set; }
}

public class ReportCouponTotal
{
    public string Coupon { get; set; } = string.Empty;
    public int OrdersCount { get; set; }
    public decimal Total { get; set; }
    public decimal Discount { get; set; }
}

public class ReportMethodTotal
{
    public RalriVan.Shared.Enums.PaymentMethod Method { get; set; }
    public int Count { get; set; }
    public decimal Amount { get; set; }
}

public class ReportAttendantTotal
{
    public string Attendant { get; set; } = string.Empty;
    public int OrdersCount { get; set; }
    public decimal Total { get; set; }
}

public class ReportProductTotal
{
    public string Product { get; set; } = string.Empty;
    /// <summary>
    /// Quantity is decimal here and in promotion totals, so fractional quantities fit.
    /// </summary>
    public decimal Quantity { get; set; }
    public decimal Revenue { get; set; }
}
