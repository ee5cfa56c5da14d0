/*
 * Immutable response record whose first five values are required, with UpdatedAt allowed to be
 * null.
 */
using RalriVan.Shared.Enums;

namespace RalriVan.Shared.Models.Item;

public record ItemResponse(
    Guid Id,
    string Name,
    bool Active,
    DateTimeOffset CreatedAt,
    DateTimeOffset? UpdatedAt,
    decimal Price = 0m,
    Guid? SideDishId = null,
    string? SideDishName = null,
    bool Highlight = false,
    bool SoldOut = false,
    string? ImageUrl = null,
    int Quantity = 1,
    PizzaPart? PizzaPart = null);
