/*
 * Mutable holder for an optional ASP.NET Core IFormFile, so Image may be null.
 */
using Microsoft.AspNetCore.Http;

namespace RalriVan.Shared.Models.Item;

public class UpdateItemImageRequest
{
    public IFormFile? Image { get; set; }
}
