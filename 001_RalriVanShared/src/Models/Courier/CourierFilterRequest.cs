/*
 * Paging request defaulting to index 1, size 10, no name filter.
 */
namespace RalriVan.Shared.Models.Courier
{
    public record CourierFilterRequest(
        int PageIndex = 1,
        int PageSize = 10,
        string? Name = null);
}
