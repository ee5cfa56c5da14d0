/*
 * Describes one product line of an order sync request, with its option choices and a prepared
 * flag.
 */
using RalriVan.Shared.Models.SideDish;

namespace RalriVan.Shared.Models.Order;

/// <summary>
/// AddedAt may be omitted by callers and then defaults to null.
/// </summary>
public record OrderSyncProduct(
    Guid ExternalId,
    Guid ProductId,
    decimal Quantity,
    string? Observation,
    List<OptionChoice> Items,
    bool Prepared,
    DateTimeOffset? AddedAt = null);
