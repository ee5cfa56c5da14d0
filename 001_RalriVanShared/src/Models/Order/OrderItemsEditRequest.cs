/*
 * Carries a batch of edits to order products, each setting a quantity and optionally listing side
 * item ids to remove.
 */
namespace RalriVan.Shared.Models.Order;

public record OrderItemsEditRequest(
    List<OrderItemEdit> Items
);

public record OrderItemEdit(
    Guid OrderProductId,
    decimal Quantity,
    List<Guid>? RemoveSideItemIds = null
);
