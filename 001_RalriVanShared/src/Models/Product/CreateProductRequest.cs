/*
 * Immutable request for creating a product, with its uploaded image, category id and side-dish
 * ids; SendToKitchen defaults to true and SaleChannels to All when omitted.
 */
using RalriVan.Shared.Enums;
using Microsoft.AspNetCore.Http;
using System;
using System.Collections.Generic;

namespace RalriVan.Shared.Models.Product
{
    public record CreateProductRequest(
       string Name,
       string Description,
       decimal Price,
       IFormFile ImageFile,
       Guid CategoryId,
       List<Guid> SideDish,
       bool SendToKitchen = true,
       SaleChannel SaleChannels = SaleChannel.All
   );

}
