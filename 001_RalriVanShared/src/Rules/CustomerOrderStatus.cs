using RalriVan.Shared.Enums;

namespace RalriVan.Shared.Rules;

/// <summary>Nome do status do pedido do ponto de vista do cliente: "Aguardando confirmação", "Em preparo", "Pronto", "Saiu para entrega"/"Pronto para retirar", "Entregue"/"Retirado"/"Entregue na mesa". Modalidade é a do próprio pedido (Source + IsDelivery), nunca a da empresa.</summary>
public static class CustomerOrderStatus
{
    /// <summary>Modalidade do pedido — a do cliente, não a da empresa.</summary>
    public static CustomerOrderKind KindOf(OrderSource source, bool isDelivery) =>
        source == OrderSource.Table ? CustomerOrderKind.Table :
        isDelivery ? CustomerOrderKind.Delivery :
        CustomerOrderKind.Pickup;

    /// <summary>Nome do status do pedido para o cliente.</summary>
    public static string Label(OrderStatus status, CustomerOrderKind kind) => status switch
    {
        OrderStatus.Pending => "Aguardando confirmação",
        OrderStatus.InPreparation => "Em preparo",
        OrderStatus.ReadyForDelivery => kind == CustomerOrderKind.Pickup ? "Pronto para retirar" : "Pronto",
        OrderStatus.OutForDelivery => kind == CustomerOrderKind.Delivery ? "Saiu para entrega" : "Pronto para retirar",
        OrderStatus.Delivered or OrderStatus.Finished =>
            kind == CustomerOrderKind.Pickup ? "Retirado" :
            kind == CustomerOrderKind.Table ? "Entregue na mesa" : "Entregue",
        OrderStatus.Cancelled => "Cancelado",
        _ => status.ToString(),
    };

    /// <summary>Etapas da barra de progresso, na ordem em que a modalidade passa por elas.</summary>
    public static IReadOnlyList<string> Steps(CustomerOrderKind kind) => kind switch
    {
        CustomerOrderKind.Delivery => ["Recebido", "Em preparo", "Pronto", "A caminho", "Entregue"],
        CustomerOrderKind.Pickup => ["Recebido", "Em preparo", "Pronto para retirar", "Retirado"],
        _ => ["Recebido", "Em preparo", "Pronto", "Entregue na mesa"],
    };

    /// <summary>Índice (em <see cref="Steps"/>) da etapa atual — etapas anteriores ficam concluídas, as seguintes, pendentes.</summary>
    public static int StepIndex(OrderStatus status, CustomerOrderKind kind) => status switch
    {
        OrderStatus.InPreparation => 1,
        OrderStatus.ReadyForDelivery => 2,
        OrderStatus.OutForDelivery => kind == CustomerOrderKind.Delivery ? 3 : 2,
        OrderStatus.Delivered or OrderStatus.Finished => Steps(kind).Count,
        _ => 0,
    };
}
