/*
 * Product search criteria with paging; left at defaults, it asks for page 1 of size 10 with every
 * filter null.
 */
using RalriVan.Shared.Enums;
using System;

namespace RalriVan.Shared.Models.Product;

/// <summary>
/// Category is a long and CategoryId a Guid, so the two are set independently of each other.
/// </summary>
public record ProductFilterRequest(
    int PageIndex = 1,
    int PageSize = 10,
    string? Name = null,
    long? Category = null,
    DateTimeOffset? CreatedFrom = null,
    DateTimeOffset? CreatedTo = null,
    bool? Active = null,
    Guid? CategoryId = null,
    ProductIntegrationFilter? Integration = null

);
