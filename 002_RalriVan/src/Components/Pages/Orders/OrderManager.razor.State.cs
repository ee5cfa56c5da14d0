using RalriVan.Models;
using RalriVan.Shared.Enums;
using RalriVan.Shared.Models.Order;
using RalriVan.Utilities;
using OriginKind = RalriVan.Utilities.OrderDisplay.OriginKind;

namespace RalriVan.Components.Pages.Orders;

/// <summary>
/// Configuração estática do board (colunas, status carregados, chips de origem) e o relógio de 30 s.
/// </summary>
public partial class OrderManager
{
    // Colunas do board na ordem do fluxo; o cancelado vem por último
    private static readonly List<Column> columns =
    [
        new(OrderStatus.Pending, "Pendente"),
        new(OrderStatus.InPreparation, "Em preparação"),
        new(OrderStatus.ReadyForDelivery, "Pronto"),
        new(OrderStatus.OutForDelivery, "Saiu p/ entrega"),
        new(OrderStatus.Delivered, "Entregue"),
        new(OrderStatus.Finished, "Finalizado"),
        new(OrderStatus.Cancelled, "Cancelado")
    ];

    // Status carregados pro board, os mesmos das colunas.
    private static readonly OrderStatus[] BoardStatuses =
    [
        OrderStatus.Pending,
        OrderStatus.InPreparation,
        OrderStatus.ReadyForDelivery,
        OrderStatus.OutForDelivery,
        OrderStatus.Delivered,
        OrderStatus.Finished,
        OrderStatus.Cancelled
    ];

    // Chips de origem do topo
    private static readonly List<OriginFilter> filters =
    [
        new(null, "Todos"),
        new(OriginKind.Table, "Mesa"),
        new(OriginKind.Counter, "Balcão"),
        new(OriginKind.Delivery, "Delivery"),
        new(OriginKind.IFood, "iFood"),
        new(OriginKind.Food99, "99Food")
    ];

    private System.Threading.Timer? _clock;

    private sealed record Column(OrderStatus Status, string Label);
    private sealed record OriginFilter(OriginKind? Kind, string Label);
    private sealed record ItemLine(string Qty, string Name);
}
