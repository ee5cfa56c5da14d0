/*
 * Decides whether an order may move to a target status and gathers the cancellation or delivery
 * reasons the API needs, asking the user through toasts and an embedded `ReasonDialog`.
 * `PrepareAsync` routes cancellations by order source and delivery partner to one of three reason
 * flows. Every other path ends in at most a confirmation prompt. Every path returns null to abort,
 * or a `StatusChange` that is empty or carries reason codes.
 */
using RalriVan.Models;
using RalriVan.Services.Delivery.Interfaces;
using RalriVan.Services.IFood.Interfaces;
using RalriVan.Services.Notification.Interfaces;
using RalriVan.Services.Offline;
using RalriVan.Shared.Enums;
using RalriVan.Shared.Models.Order;
using Microsoft.AspNetCore.Components;
using RalriVan.Utilities;

namespace RalriVan.Components.Shared;

public class StatusChangeFlow : ComponentBase
{
    [Inject] IToastService Toast { get; set; }
    [Inject] IConnectivityService Connectivity { get; set; }
    [Inject] IPartnerDeliveryService PartnerDeliveryService { get; set; }
    [Inject] IIFoodApiService IFoodService { get; set; }
    ReasonDialog reasonDialog;

    /// <summary>Confirma a mudança de status e coleta o que a API exige.</summary>
    public async Task<StatusChange> PrepareAsync(OrderResponse o, OrderStatus target)
    {
        // Same status means nothing to confirm, so the change proceeds with no reason data.
        if (target == o.Status)
        {
            return new StatusChange();
        }
        if (OrderDisplay.AwaitsPickupCode(o, target))
        {
            Toast.Warning("Valide o código de coleta do entregador iFood antes de avançar o pedido.");
            return null;
        }

        var code = OrderDisplay.OrderCode(o);
        // The order of these checks matters. An OrderSource.Food99 order always uses its own
        // reason list, even if it would also cancel a partner delivery. A partner delivery is
        // handled before the OrderSource.IFood check.
        if (target == OrderStatus.Cancelled && o.Source == OrderSource.Food99)
        {
            return await PrepareFood99CancelAsync(o, code);
        }
        if (target == OrderStatus.Cancelled && OrderDisplay.CancelsPartnerDelivery(o))
        {
            return await PreparePartnerCancelAsync(o, code);
        }
        if (target == OrderStatus.Cancelled && o.Source == OrderSource.IFood)
        {
            return await PrepareIFoodCancelAsync(o, code);
        }

        // Only cancellations that matched no reason flow above get this plain yes/no confirmation.
        if (target == OrderStatus.Cancelled && !await Toast.ConfirmAsync(OrderDisplay.CancelConfirmText(o, code), "Cancelar pedido", "Cancelar pedido", "Voltar"))
        {
            return null;
        }
        // Checked for any target that reaches here. Declining the early-advance prompt aborts the
        // change.
        if (IFoodOrderDisplay.AdvancesBeforePreparation(o, target) && !await Toast.ConfirmAsync(IFoodOrderDisplay.EarlyAdvanceText(o), "Pedido agendado", "Avançar", "Voltar"))
        {
            return null;
        }
        return new StatusChange();
    }

    async Task<StatusChange> PreparePartnerCancelAsync(OrderResponse o, string code)
    {
        // Each reason flow fetches or submits data for the server, so it stops with an error toast
        // while offline.
        if (!EnsureOnline())
        {
            return null;
        }
        var reasons = await PartnerDeliveryService.GetCancelReasonsAsync(o.Id);
        // A failed fetch shows the service's message if it has one, otherwise a generic one.
        if (!reasons.Success || reasons.Data is null)
        {
            Toast.Error(reasons.ErrorMessage ?? "Não foi possível cancelar o pedido.");
            return null;
        }
        // With no reasons offered, a plain confirmation is enough and the change carries no
        // delivery reason.
        if (reasons.Data.Count == 0)
        {
            return await Toast.ConfirmAsync(OrderDisplay.CancelConfirmText(o, code), "Cancelar pedido", "Cancelar pedido", "Voltar") ? new StatusChange() : null;
        }

        var options = reasons.Data.Select(r => new ReasonOption(r.Code, r.Description)).ToList();
        var reason = await reasonDialog.ChooseAsync(options, $"Cancelar pedido #{code} e a entrega {RalriVan.Shared.Rules.PartnerDeliveryRules.Name(o.DeliveryPartner)}", "Cancelar pedido");
        // Only the code is passed on, and only as DeliveryReasonCode; the cancellation reason
        // fields stay null.
        return reason is null ? null : new StatusChange(DeliveryReasonCode: reason.Code);
    }

    async Task<StatusChange> PrepareIFoodCancelAsync(OrderResponse o, string code)
    {
        if (!EnsureOnline())
        {
            return null;
        }
        var reasons = await IFoodService.GetCancellationReasonsAsync(o.Id);
        // An empty list is treated as the cancellation not being available right now, so there is
        // no fallback confirmation here, unlike the partner flow.
        if (reasons.Count == 0)
        {
            Toast.Error("O iFood não liberou o cancelamento deste pedido agora.");
            return null;
        }

        var reason = await reasonDialog.ChooseAsync(reasons, $"Cancelar pedido #{code} no iFood", "Cancelar pedido");
        return reason is null ? null : new StatusChange(reason.Code, reason.Description);
    }

    async Task<StatusChange> PrepareFood99CancelAsync(OrderResponse o, string code)
    {
        if (!EnsureOnline())
        {
            return null;
        }
        var all = RalriVan.Shared.Rules.Food99CancelReasons.For(o.Food99DeliveryType);
        var options = all.Select(r => new ReasonOption(r.Id.ToString(), r.Label)).ToList();
        // The predicate matches options to the rule list by the Id string. For options that
        // require detail, the returned Description is the user's typed text rather than the listed
        // label.
        var reason = await reasonDialog.ChooseAsync(options, $"Cancelar pedido #{code} na 99Food", "Cancelar pedido", option => all.Any(r => r.RequiresDetail && r.Id.ToString() == option.Code));
        return reason is null ? null : new StatusChange(reason.Code, reason.Description);
    }

    /// <summary>
    /// Returns false after showing the error toast, so callers only need to return null.
    /// </summary>
    bool EnsureOnline()
    {
        if (!Connectivity.IsOnline)
        {
            Toast.Error("Sem conexão com o servidor.");
            return false;
        }
        return true;
    }

    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
    {
        __builder.OpenComponent<ReasonDialog>(0);
        __builder.AddComponentReferenceCapture(1, (__value) => { reasonDialog = (ReasonDialog)__value; });
        __builder.CloseComponent();
    }

    /// <param name="CancellationReasonDescription">Motivo personalizado — o parceiro a usa como descrição.</param>
    /// <param name="DeliveryReasonCode">Motivo da entrega parceira — exigido para cancelar a entrega.</param>
    public record StatusChange(string CancellationReasonCode = null, string CancellationReasonDescription = null, string DeliveryReasonCode = null);
}
