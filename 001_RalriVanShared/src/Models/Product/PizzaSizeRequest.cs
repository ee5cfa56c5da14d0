/*
 * Input shape for a pizza size; Id is nullable and Active defaults to true.
 */
using System;

namespace RalriVan.Shared.Models.Product;

public record PizzaSizeRequest(Guid? Id, string Name, int Slices, int MaxFlavors, bool Active = true);
