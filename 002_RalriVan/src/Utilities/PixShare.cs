/*
 * StaticCode turns a company's PIX settings, an amount and an order number into a code via
 * PixBrCode, and WhatsAppUrl wraps such a code in a WhatsApp link for the order's customer.
 */
namespace RalriVan.Utilities;

using RalriVan.Shared.Models.Company;
using RalriVan.Shared.Models.Order;
using RalriVan.Shared.Rules;

/// <summary>
/// Builds the "pay by PIX" message the cashier hands over.
/// </summary>
public static class PixShare
{
    /// <summary>
    /// Null unless there is an order, a non-blank code and an order source that OrderTrackingLinks
    /// treats as having a customer phone.
    /// </summary>
    public static string? WhatsAppUrl(OrderResponse? order, string? code)
    {
        if (order is null || string.IsNullOrWhiteSpace(code) || !OrderTrackingLinks.HasCustomerPhone(order.Source))
            return null;
        return OrderTrackingLinks.WhatsApp(order.Customer?.Phone, code);
    }

    public static string StaticCode(CompanyPixResponse pix, decimal amount, int orderNumber) =>
        PixBrCode.ForOrder(pix.Key, pix.ReceiverName, pix.ReceiverCity, amount, orderNumber);
}
