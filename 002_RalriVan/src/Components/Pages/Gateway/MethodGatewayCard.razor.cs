using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Syncfusion.Blazor.Buttons;
using RalriVan.Shared.Models.MethodGateway;

namespace RalriVan.Components.Pages.Gateway;

/// Linha de um vínculo gateway→empresa: o nome do gateway é o rótulo principal e o tipo
/// aparece ao lado quando informado e diferente do nome. A prioridade fica à esquerda.
public partial class MethodGatewayCard : ComponentBase
{
    /// <summary>
    /// Always supplied by the parent; the markup reads Link.Active and Link.Priority with no null
    /// check, while Gateway may be null.
    /// </summary>
    [Parameter, EditorRequired] public MethodGatewayResponse Link { get; set; } = null!;

    /// Rótulo do tipo do gateway; vazio para mostrar apenas o nome.
    [Parameter] public string GatewayTypeLabel { get; set; } = "";

    /// <summary>
    /// Both callbacks receive the same Link back, so the parent finds the row to change without its
    /// own lookup.
    /// </summary>
    [Parameter] public EventCallback<MethodGatewayResponse> OnToggleActive { get; set; }
    [Parameter] public EventCallback<MethodGatewayResponse> OnDelete { get; set; }
}
