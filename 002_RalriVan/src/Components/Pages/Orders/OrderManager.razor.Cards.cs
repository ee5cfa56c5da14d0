using RalriVan.Services.Notification.Interfaces;
using RalriVan.Shared.Enums;
using RalriVan.Shared.Models.Order;
using RalriVan.Utilities;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Syncfusion.Blazor.Buttons;

namespace RalriVan.Components.Pages.Orders;

/// <summary>
/// Card do kanban e os interruptores do cabeçalho (fechado hoje, aceite automático).
/// </summary>
public partial class OrderManager
{
    // Pedidos novos ficam em destaque até a primeira ação no card.
    private readonly HashSet<Guid> _flash = [];

    // Card de um pedido; showStage mostra a etapa no próprio card (lista única).
    private RenderFragment OrderCard(OrderResponse o, bool showStage) => builder => RenderOrderCard(builder, o, showStage);

    private async Task OnClosedChanged(ChangeEventArgs<bool> e)
    {
        savingClosed = true;
        var result = await CompanyService.UpdateClosedAsync(e.Checked);
        savingClosed = false;

        if (!result.Success)
        {
            // O SfSwitch ja trocou o estado de exibicao; volta pro valor anterior na mao
            closedToday = !e.Checked;
            Toast.Error(result.ErrorMessage ?? "Não foi possível alterar o fechamento de hoje.");
            return;
        }

        Toast.Success(e.Checked ? "Loja fechada." : "Loja reaberta.");
    }

    private async Task OnAutoAcceptChanged(ChangeEventArgs<bool> e)
    {
        savingAutoAccept = true;
        var result = await CompanyService.UpdateAutoAcceptOrdersAsync(e.Checked);
        savingAutoAccept = false;

        if (!result.Success)
        {
            // Same revert as the closed switch: the failed save puts the switch back where it was.
            autoAccept = !e.Checked;
            Toast.Error(result.ErrorMessage ?? "Não foi possível alterar o aceite automático.");
            return;
        }

        Toast.Success(e.Checked
            ? "Novos pedidos serão aceitos automaticamente."
            : "Aceite automático desligado.");
    }
}
