/*
 * Feeds a Syncfusion grid by turning its paging and its "name" and "active" parameters into a user
 * search, then returning that page of users.
 */
using RalriVan.Models;
using RalriVan.Services.User.Interfaces;
using RalriVan.Shared.Models.User;
using Microsoft.Extensions.DependencyInjection;
using Syncfusion.Blazor;
using Syncfusion.Blazor.Data;
using RalriVan.Components.Shared;

namespace RalriVan.Components.Pages.Users;

public class UserDataAdaptor : DataAdaptor
{
    public override async Task<object> ReadAsync(DataManagerRequest dm, string key = null!)
    {
        int take = dm.Take > 0 ? dm.Take : 10;
        // Converts the grid's row offset into a 1-based page number, e.g. Skip 20 with Take 10
        // gives page 3.
        int skip = take > 0 ? (dm.Skip / take) + 1 : 1;
        string? name = GridParams.Str(dm.Params, "name");
        bool? active = GridParams.Bool(dm.Params, "active");

        // A new scope is made for each read so the user service is disposed once the search
        // finishes.
        var scope = IPlatformApplication.Current!.Services.CreateScope();
        using (scope)
        {
            var service = scope.ServiceProvider.GetRequiredService<IUserService>();
            PaginationResult<ApplicationUserResponse>? result = await service.SearchAsync(
                new ApplicationUserFilterRequest(skip, take, active, name, null, null));

            var data = result?.Items?.ToList() ?? new List<ApplicationUserResponse>();
            int totalCount = result?.TotalCount ?? 0;

            // An empty list and a count of 0 are returned when the search yields no result.
            return dm.RequiresCounts
                ? new DataResult { Result = data, Count = totalCount }
                : (object)data;
        }
    }
}
