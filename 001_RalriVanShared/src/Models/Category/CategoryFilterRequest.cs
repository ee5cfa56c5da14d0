/*
 * Holds paging and optional filter values for category queries, defaulting to page 1, size 10.
 */
namespace RalriVan.Shared.Models.Category;

public record CategoryFilterRequest(
    int PageIndex = 1,
    int PageSize = 10,
    bool? Active = null,
    string? Name = null,
    DateTimeOffset? CreatedFrom = null,
    DateTimeOffset? CreatedTo = null
);
