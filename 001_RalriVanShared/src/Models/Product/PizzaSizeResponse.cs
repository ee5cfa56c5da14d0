/*
 * Output shape for a pizza size, keyed by item Id, with slice and flavor limits.
 */
using System;

namespace RalriVan.Shared.Models.Product;

public record PizzaSizeResponse(Guid ItemId, int Slices, int MaxFlavors);
