/*
 * Immutable positional record describing one order for the menu, with its amounts, item lines and
 * payments. Freight and Discount are nullable, so either may be absent.
 */
using RalriVan.Shared.Enums;

namespace RalriVan.Shared.Models.Menu
{
    public record MenuOrderResponse(
        Guid Id,
        int OrderNumber,
        OrderStatus Status,
        decimal SubTotal,
        decimal? Freight,
        decimal? Discount,
        decimal TotalAmount,
        List<MenuOrderItemResponse> OrderProducts,
        List<MenuOrderPaymentResponse> Payments
    );
};
