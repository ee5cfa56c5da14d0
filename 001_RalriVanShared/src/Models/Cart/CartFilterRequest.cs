/*
 * Positional record of query options for listing carts; every parameter has a default, so callers
 * may pass none and get page 1 of size 10.
 */
namespace RalriVan.Shared.Models.Cart;

public record CartFilterRequest(int PageIndex = 1,
                                int PageSize = 10,
                                bool? Converted = null,
                                string? Customer = null,
                                DateTimeOffset? CreatedFrom = null,
                                DateTimeOffset? CreatedTo = null);
