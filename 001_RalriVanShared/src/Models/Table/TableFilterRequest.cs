/*
 * Paging defaults to page one with ten rows; other filters default to null.
 */
using RalriVan.Shared.Enums;

namespace RalriVan.Shared.Models.Table
{
    public record TableFilterRequest(int PageIndex = 1, int PageSize = 10, int? Number = null, TableStatus? Status = null, bool? IsActive = null, OrderStatus? OrderStatus = null);
}
