/*
 * Carries only a list of order-product identifiers, with no quantities or other item data.
 */
namespace RalriVan.Shared.Models.Order;

public record OrderItemRequest(List<Guid> OrderProductIds);
