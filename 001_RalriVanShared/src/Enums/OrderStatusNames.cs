/*
 * Maps each of seven order statuses to its Portuguese label, and any other value, such as a number
 * cast to the enum, comes back as its ToString text.
 */
namespace RalriVan.Shared.Enums;

public static class OrderStatusNames
{
    public static string Of(OrderStatus status) => status switch
    {
        OrderStatus.Pending => "Pendente",
        OrderStatus.InPreparation => "Em preparação",
        OrderStatus.ReadyForDelivery => "Pronto para entrega",
        OrderStatus.OutForDelivery => "Saiu para entrega",
        OrderStatus.Delivered => "Entregue",
        OrderStatus.Finished => "Finalizado",
        OrderStatus.Cancelled => "Cancelado",
        _ => status.ToString()
    };
}
