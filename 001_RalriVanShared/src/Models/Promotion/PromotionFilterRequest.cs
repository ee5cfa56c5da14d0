/*
 * Paging and filter values for listing promotions, defaulting to page 1, size 10, and null Name
 * and Active.
 */
namespace RalriVan.Shared.Models.Promotion;

public record PromotionFilterRequest(
    int PageIndex = 1,
    int PageSize = 10,
    string? Name = null,
    bool? Active = null);
