/*
 * Declares item management. Image upload takes a Blazor IBrowserFile, which ties this contract to
 * ASP.NET Core Components, and image removal is a call separate from the general update.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using RalriVan.Models;
using RalriVan.Shared.Models.Item;
using Microsoft.AspNetCore.Components.Forms;

namespace RalriVan.Services.Item.Interfaces;

public interface IItemService
{
    Task<List<ItemResponse>> GetAllAsync();
    Task<ApiResult<ItemResponse>> CreateAsync(CreateItemRequest request);
    Task<ApiResult<ItemResponse>> UpdateAsync(System.Guid id, UpdateItemRequest request);
    /// <summary>
    /// Takes the browser file itself, so callers pass the file from the upload component rather
    /// than a stream.
    /// </summary>
    Task<ApiResult<ItemResponse>> UpdateImageAsync(System.Guid id, IBrowserFile image);
    Task<ApiResult<ItemResponse>> RemoveImageAsync(System.Guid id);
    Task<ApiResult<bool>> DeleteAsync(System.Guid id);
}
