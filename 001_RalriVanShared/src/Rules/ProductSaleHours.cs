using RalriVan.Shared.Models.Company;

namespace RalriVan.Shared.Rules;

/// <summary>The product-level sale hours reading: when a product's own turns are listed, it is sold only within them.
/// No turns listed sells any open hour, which keeps every product from before this field as it was.</summary>
public static class ProductSaleHours
{
    /// <summary>Whether it can be sold at the given Brazil-clock moment.</summary>
    public static bool IsOnSale(IReadOnlyCollection<OpeningShiftResponse> hours, DateTime brazilNow)
        => hours == null || hours.Count == 0 || OpeningHoursRules.IsOpenAt(hours, brazilNow);
}
