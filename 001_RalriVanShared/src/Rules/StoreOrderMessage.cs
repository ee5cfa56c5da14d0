/*
 * Builds the WhatsApp text for app orders and a link that opens it to the store's phone. Text
 * writes the order number and store name, the creation time in Brazil time, the fulfillment, the
 * items with their options and notes, the total, the payments, the change and the order note, then
 * the tracking URL. The asterisks are WhatsApp bold markers.
 */
using System.Globalization;
using System.Text;
using RalriVan.Shared.Enums;
using RalriVan.Shared.Models.Order;

namespace RalriVan.Shared.Rules;

public static class StoreOrderMessage
{
    private static readonly CultureInfo Culture = new("pt-BR");

    /// <summary>
    /// Only App orders that are not cancelled get a message; for any other order Link returns null
    /// without building the text.
    /// </summary>
    public static bool Applies(OrderCustomerResponse order) =>
        order.Source == OrderSource.App && order.Status != OrderStatus.Cancelled;

    public static string? Link(string? storePhone, string storeName, OrderCustomerResponse order, string trackingUrl) =>
        Applies(order) ? OrderTrackingLinks.WhatsApp(storePhone, Text(storeName, order, trackingUrl)) : null;

    public static string Text(string? storeName, OrderCustomerResponse order, string trackingUrl)
    {
        var text = new StringBuilder();
        text.Append("*Pedido nº ").Append(order.OrderNumber).Append('*');

        // A blank or null store name just leaves out the " · " separator.
        if (!string.IsNullOrWhiteSpace(storeName))
        {
            text.Append(" · ").Append(storeName.Trim());
        }

        // Shown in Brazil time, whatever the server's local zone.
        text.AppendLine()
            .AppendLine(StoreRules.ToBrazil(order.CreatedAt).ToString("dd/MM/yyyy 'às' HH:mm", Culture));

        if (!string.IsNullOrWhiteSpace(order.Fulfillment))
        {
            text.AppendLine(order.Fulfillment);
        }

        text.AppendLine();

        foreach (var item in order.Items)
        {
            text.Append(Quantity(item.Quantity)).Append("x ").AppendLine(item.Name);

            // Null Options is treated as empty. An option's quantity is printed only when it is
            // above one.
            foreach (var option in item.Options ?? [])
            {
                text.Append("   + ");

                if (option.Quantity > 1)
                {
                    text.Append(Quantity(option.Quantity)).Append("x ");
                }

                text.AppendLine(option.Name);
            }

            if (!string.IsNullOrWhiteSpace(item.Observation))
            {
                text.Append("   Obs.: ").AppendLine(item.Observation.Trim());
            }
        }

        text.AppendLine()
            .Append("*Total: ").Append(order.TotalAmount.ToString("C", Culture)).AppendLine("*");

        if (order.PaymentMethods is { Count: > 0 } payments)
        {
            // Each payment method is named through PaymentMethodNames.ForCustomer, and the names
            // are joined with " + ".
            text.Append("Pagamento: ").AppendLine(string.Join(" + ", payments.Select(PaymentMethodNames.ForCustomer)));
        }

        if (order.ChangeFor is { } change)
        {
            text.Append("Troco para ").AppendLine(change.ToString("C", Culture));
        }

        if (!string.IsNullOrWhiteSpace(order.Observation))
        {
            text.Append("Obs.: ").AppendLine(order.Observation.Trim());
        }

        return text.AppendLine().Append("Acompanhar: ").Append(trackingUrl).ToString();
    }

    /// <summary>
    /// Whole values print without decimals through an int cast, so 2.000 prints as "2". Fractions
    /// keep up to three places with a comma, so 1.5 prints as "1,5".
    /// </summary>
    private static string Quantity(decimal value)
    {
        return value == decimal.Truncate(value)
            ? ((int)value).ToString(Culture)
            : value.ToString("0.###", Culture);
    }
}
