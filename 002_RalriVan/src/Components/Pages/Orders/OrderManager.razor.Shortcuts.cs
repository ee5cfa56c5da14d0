using RalriVan.Components.Shared;
using RalriVan.Models;
using RalriVan.Shared.Enums;
using RalriVan.Shared.Models.Order;
using RalriVan.Shared.Rules;
using RalriVan.Utilities;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;

namespace RalriVan.Components.Pages.Orders;

public partial class OrderManager
{
// Ações rápidas de um pedido pendente: aceitar (Em preparação) ou recusar
private static List<OrderStatus> QuickTargets(OrderResponse o)
{
    if (o.Status != OrderStatus.Pending || OrderDisplay.AwaitsIFoodCancellation(o))
        return [];
    // Only Em preparação and Cancelado are offered, and only if the status rules allow them.
    return PickerTargets(o).Where(s => s is OrderStatus.InPreparation or OrderStatus.Cancelled).ToList();
}

// Próximo status do card; pendente fica só com as ações rápidas
private static OrderStatus? NextStatus(OrderResponse o)
{
    if (o.Status == OrderStatus.Pending || OrderDisplay.AwaitsIFoodCancellation(o))
        return null;
    // Skips cancellation and any step needing a pickup code, so the card button takes the first
    // plain forward step.
    return PickerTargets(o).Where(s => s != OrderStatus.Cancelled
        && !OrderDisplay.AwaitsPickupCode(o, s)).Cast<OrderStatus?>().FirstOrDefault();
}

// Botão do próprio card, sem passar pelo modal de comanda
private async Task QuickMoveAsync(OrderResponse o, OrderStatus target)
{
    // O flash cai do card na primeira ação, em qualquer caminho de avanço.
    _flash.Remove(o.Id);
    await MoveOrderAsync(o, target);
}

private void OpenDetails(OrderResponse o)
{
    // Opening the details counts as the first action and ends the new-order highlight.
    _flash.Remove(o.Id);
    detailsOrder = o;
    showDetails = true;
}

// Status pra onde o pedido pode ir, sem o atual.
private static List<OrderStatus> PickerTargets(OrderResponse o) =>
    OrderDisplay.GetSelectableStatuses(o).Where(s => s != o.Status).ToList();
}
