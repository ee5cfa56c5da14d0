/*
 * Holds one page of results plus paging metadata. The parameterized constructor derives TotalPages
 * from count and page size, while the empty constructor leaves every count at zero, so HasNext and
 * HasPrevious stay false until set.
 */
using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace RalriVan.Shared.Models;

public class Pagination<T>
{
    public int CurrentPage { get; set; }

    public int TotalPages { get; set; }

    public int PageSize { get; set; }

    public int TotalCount { get; set; }

    public List<T> Items { get; set; } = [];

    public bool HasPrevious => CurrentPage > 1;

    public bool HasNext => CurrentPage < TotalPages;

    public Pagination()
    {
    }

    /// <summary>
    /// Used by System.Text.Json, which binds parameters to properties by name.
    /// </summary>
    [JsonConstructor]
    public Pagination(List<T> items, int totalCount, int currentPage, int pageSize)
    {
        Items = items;
        TotalCount = totalCount;
        CurrentPage = currentPage;
        PageSize = pageSize;
        // For 25 items with page size 10, 25 / 10.0 = 2.5 rounds up to 3 pages.
        TotalPages = (int)Math.Ceiling(totalCount / (double)pageSize);
    }
}
