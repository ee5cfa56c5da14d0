// Stand-in for the backend API, written for RalriVan: one page of a "…/search" list.
using RalriVan.Shared.Exceptions;
using RalriVan.Shared.Models;

namespace DegustApi.Store;

/// <summary>
/// Pages the way the app's PaginationResult reads them: {currentPage, totalPages, pageSize,
/// totalCount, items}, 1-based, totalCount counted after the filters, totalPages rounded up.
/// The caller filters and orders (newest first unless the endpoint says otherwise) before this.
/// </summary>
public static class Paging
{
    public static Pagination<T> Page<T>(IEnumerable<T> filtered, int pageIndex, int pageSize)
    {
        if (pageIndex < 1)
            PaginationException.ThrowInvalidPageIndex();
        if (pageSize < 1)
            PaginationException.ThrowInvalidPageSize();

        var all = filtered as IReadOnlyList<T> ?? filtered.ToList();
        var items = all.Skip((pageIndex - 1) * pageSize).Take(pageSize).ToList();
        return new Pagination<T>(items, all.Count, pageIndex, pageSize);
    }
}
