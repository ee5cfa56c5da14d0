/*
 * Immutable record tying a size id, item id and PizzaPart to one decimal price.
 */
using RalriVan.Shared.Enums;
using System;

namespace RalriVan.Shared.Models.Product
{
    public record PizzaPriceResponse(Guid SizeId, Guid ItemId, PizzaPart Part, decimal Price);
}
