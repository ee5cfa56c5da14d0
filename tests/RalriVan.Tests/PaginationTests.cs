/*
 * Serializes a Pagination<T> with System.Text.Json web defaults, which use camelCase names, and
 * reads it back, checking that the derived paging fields survive the round trip.
 */
using System.Text.Json;
using RalriVan.Shared.Models;

namespace RalriVan.Tests;

public class PaginationTests
{
    [Fact]
    public void Pagination_round_trips_through_json()
    {
        var web = new JsonSerializerOptions(JsonSerializerDefaults.Web);
        var json = JsonSerializer.Serialize(new Pagination<string>(["a", "b"], 21, 2, 10), web);

        var page = JsonSerializer.Deserialize<Pagination<string>>(json, web)!;

        Assert.Equal(["a", "b"], page.Items);
        // TotalPages of 3 comes from 21 items at 10 per page (21/10 rounded up), so page 2 has a
        // page on each side.
        Assert.Equal((21, 2, 10, 3), (page.TotalCount, page.CurrentPage, page.PageSize, page.TotalPages));
        Assert.True(page.HasPrevious);
        Assert.True(page.HasNext);

        // This is hand-written camelCase JSON for page 3 of 3, so there is no next page.
        var last = JsonSerializer.Deserialize<Pagination<int>>("""{"currentPage":3,"totalPages":3,"pageSize":10,"totalCount":21,"items":[7]}""", web)!;
        Assert.Equal([7], last.Items);
        Assert.False(last.HasNext);
    }
}
