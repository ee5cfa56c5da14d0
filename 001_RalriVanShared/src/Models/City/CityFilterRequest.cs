/*
 * Carries paging and an optional name filter for city queries, defaulting to page 1, size 10.
 */
namespace RalriVan.Shared.Models.City;

public record CityFilterRequest(int PageIndex = 1, int PageSize = 10, string? Name = null);
