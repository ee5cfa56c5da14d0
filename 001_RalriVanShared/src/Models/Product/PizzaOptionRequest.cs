/*
 * Option request whose Id may be null, with a list of nullable prices; Active defaults to true.
 */
using System;
using System.Collections.Generic;

namespace RalriVan.Shared.Models.Product
{
    public record PizzaOptionRequest(
    Guid? Id,
    string Name,
    List<decimal?> Prices,
    bool Active = true
);
}
