/*
 * Bundles a pizza's price rule with its size and price lists for returning to callers.
 */
using RalriVan.Shared.Enums;
using System.Collections.Generic;

namespace RalriVan.Shared.Models.Product;

public record PizzaResponse(PizzaPriceRule Rule, List<PizzaSizeResponse> Sizes, List<PizzaPriceResponse> Prices);
