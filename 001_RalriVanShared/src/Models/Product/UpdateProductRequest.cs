/*
 * Product update payload that includes an uploaded image; kitchen sending defaults to on and sale
 * channels to All.
 */
using Microsoft.AspNetCore.Http;

using RalriVan.Shared.Enums;

namespace RalriVan.Shared.Models.Product;

public record UpdateProductRequest(string Name, string Description, decimal Price, bool Active, IFormFile ImageFile, Guid CategoryId, List<Guid> SideDish, bool SendToKitchen = true, SaleChannel SaleChannels = SaleChannel.All);
