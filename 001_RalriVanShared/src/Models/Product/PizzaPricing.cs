/*
 * Holds an optional PizzaProblem alongside prices keyed by Guid.
 */
using RalriVan.Shared.Enums;
using System;
using System.Collections.Generic;
using System.Linq;

namespace RalriVan.Shared.Models.Product
{
    public record PizzaPricing(PizzaProblem? Problem, IReadOnlyDictionary<Guid, decimal> Prices)
    {
        /// <summary>
        /// Summed again on each read; an empty dictionary gives 0.
        /// </summary>
        public decimal Total => Prices.Values.Sum();
    }
}
