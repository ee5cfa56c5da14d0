/*
 * Paging record that defaults to PageIndex 1, PageSize 10 and a null Name, with no range checks
 * here.
 */
namespace RalriVan.Shared.Models.Item;

public record ItemFilterRequest(int PageIndex = 1, int PageSize = 10, string? Name = null);
