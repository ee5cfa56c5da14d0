/*
 * Describes one paged, filtered order query; every criterion is optional, and paging defaults to
 * page 1 with 10 entries.
 */
using RalriVan.Shared.Enums;

namespace RalriVan.Shared.Models.Order;

public record OrderFilterRequest(
        int PageIndex = 1,
        int PageSize = 10,
        string? SearchTerm = null,
        string? Status = null,
        string? Source = null,
        string? Payment = null,
        DateTimeOffset? DateFrom = null,
        DateTimeOffset? DateTo = null);
