/*
 * Pairs a PizzaPart with an item id and a quantity that defaults to one.
 */
using RalriVan.Shared.Enums;
using System;

namespace RalriVan.Shared.Models.Product
{
    public record PizzaPick(PizzaPart Part, Guid ItemId, int Quantity = 1);
}
