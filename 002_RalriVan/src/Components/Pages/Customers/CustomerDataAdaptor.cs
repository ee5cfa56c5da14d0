/*
 * Turns each grid read request into a paged customer search. It converts skip and take into a
 * one-based page and reads the filter values from the request parameters. It then queries the
 * customer service from a new service scope and returns the rows in the shape the grid expects.
 */
using RalriVan.Components.Shared;
using RalriVan.Models;
using RalriVan.Services.Customer.Interfaces;
using RalriVan.Shared.Models.Customer;
using Microsoft.Extensions.DependencyInjection;
using Syncfusion.Blazor;
using Syncfusion.Blazor.Data;

namespace RalriVan.Components.Pages.Customers;

/// <summary>
/// Adapta o Grid server-side (paginação + busca) para <see cref="ICustomerService.SearchAsync"/>.
/// </summary>
public class CustomerDataAdaptor : DataAdaptor
{
    public override async Task<object> ReadAsync(DataManagerRequest dm, string key = null!)
    {
        var take = dm.Take > 0 ? dm.Take : 10;
        // Skip becomes a one-based page number. For example, Skip 20 with Take 10 gives page 3.
        // When Take is missing, the page size falls back to 10 rows.
        var page = take > 0 ? dm.Skip / take + 1 : 1;
        var name = GridParams.Str(dm.Params, "name");
        var phone = GridParams.Str(dm.Params, "phone");
        var segment = GridParams.Enum<RalriVan.Shared.Enums.CustomerSegment>(dm.Params, "segment");
        var inactiveDays = GridParams.Int(dm.Params, "inactiveDays");

        // A new scope is created for each read and is disposed when the method returns, after the
        // awaited search has finished.
        using var scope = Microsoft.Maui.IPlatformApplication.Current!.Services.CreateScope();
        var service = scope.ServiceProvider.GetRequiredService<ICustomerService>();

        var result = await service.SearchAsync(new CustomerFilterRequest(page, take, name, phone, segment, inactiveDays));
        // A null result or a null Items list becomes an empty list with a total of zero.
        var items = result?.Items?.ToList() ?? new List<CustomerListItemResponse>();
        var total = result?.TotalCount ?? 0;

        return dm.RequiresCounts
            ? new DataResult { Result = items, Count = total }
            : items;
    }
}
