using RalriVan.Components.Shared;
using RalriVan.Models;
using RalriVan.Shared.Enums;
using RalriVan.Shared.Models.Order;
using RalriVan.Shared.Rules;
using RalriVan.Utilities;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.ApplicationModel.DataTransfer;

namespace RalriVan.Components.Pages.Orders;

/// <summary>
/// Ações de pedido/delivery: dialog de entrega do parceiro e entregador
/// (responder endereço, cancelar, validar retirada, compartilhar acompanhamento) e impressão.
/// </summary>
public partial class OrderManager
{
    // Os modais e diálogos avisam aqui quando mudam um pedido: recarrega o board.
    private async Task OnChanged()
    {
        await LoadBoard();
    }

    private void OpenPartnerDelivery(OrderResponse o)
    {
        actionOrder = o;

        // Os dados da entrega do parceiro carregam à parte e aparecem quando chegam.
        partnerDelivery = null;
        showActions = true;
        StateHasChanged();

        if (o.DeliveryPartner is not null && Connectivity.IsOnline)
            _ = LoadPartnerDeliveryAsync(o.Id);
    }

    private async Task LoadPartnerDeliveryAsync(Guid orderId)
    {
        var delivery = await PartnerDeliveryService.GetAsync(orderId);
        // The dialog may have been switched to another order while loading; a late answer for the
        // old one is dropped.
        if (actionOrder?.Id != orderId) return;

        partnerDelivery = delivery;
        await InvokeAsync(StateHasChanged);
    }

    // Aceita ou recusa a mudança de endereço reportada pelo parceiro.
    private async Task ActionAnswerAddressChange(bool accept)
    {
        var o = actionOrder;
        if (o is null) return;

        if (!Connectivity.IsOnline)
        {
            Toast.Error("Sem conexão com o servidor.");
            return;
        }

        deliveryBusy = true;
        try
        {
            var result = await PartnerDeliveryService.AnswerAddressChangeAsync(o.Id, accept);
            if (!result.Success)
            {
                Toast.Error(result.ErrorMessage ?? "Não foi possível responder a mudança de endereço.");
                return;
            }

            showActions = false;
            Toast.Success(accept ? "Novo endereço aceito." : "Mudança de endereço recusada.");
            await LoadBoard();
        }
        finally
        {
            deliveryBusy = false;
        }
    }

    // Cancela o entregador chamado para o pedido, com confirmação.
    private async Task CancelCourier(OrderResponse o)
    {
        if (deliveryBusy) return;

        if (!Connectivity.IsOnline)
        {
            Toast.Error("Sem conexão com o servidor.");
            return;
        }

        deliveryBusy = true;
        try
        {
            // The busy flag is set before the confirmation, so a repeated click during the prompt
            // is ignored.
            var confirmed = await Toast.ConfirmAsync(
                $"Cancelar a entrega com {o.CourierName}?",
                "Cancelar entregador",
                okText: "Cancelar entrega",
                cancelText: "Voltar");
            if (!confirmed) return;

            var result = await CourierService.CancelAsync(o.Id);
            if (!result.Success)
            {
                Toast.Error(result.ErrorMessage ?? "Não foi possível cancelar o entregador.");
                return;
            }

            Toast.Success("Entrega cancelada. O entregador foi avisado.");
            await LoadBoard();
        }
        finally
        {
            deliveryBusy = false;
        }
    }

    private void ValidatePickup(OrderResponse o)
    {
        if (!Connectivity.IsOnline)
        {
            Toast.Error("Sem conexão com o servidor.");
            return;
        }

        pickupCodeDialog.Open(o.Id);
    }

    // O link pelo WhatsApp só vale com o pedido ativo e o telefone do cliente.
    private static bool CanSendTrackingWhatsApp(OrderResponse o) =>
        OrderDisplay.IsActive(o)
        && OrderTrackingLinks.HasCustomerPhone(o.Source)
        && !string.IsNullOrWhiteSpace(o.Customer?.Phone);

    // Compartilha o link de acompanhamento: abre o WhatsApp quando há link pronto, senão copia o link.
    private async Task ShareTracking(OrderResponse o)
    {
        trackingBusy = true;
        try
        {
            var tracking = await OrderService.GetTrackingLinkAsync(o.Id);
            // A failed call or a success without data both show the error toast.
            if (!tracking.Success || tracking.Data is null)
            {
                Toast.Error(tracking.ErrorMessage ?? "Não foi possível gerar o link de acompanhamento.");
                return;
            }

            if (tracking.Data.WhatsAppUrl is { } openUrl)
            {
                // Launch or clipboard errors are caught below and shown as a toast, so sharing
                // never throws out of the click.
                await Launcher.Default.OpenAsync(new Uri(openUrl));
            }
            else
            {
                await Clipboard.Default.SetTextAsync(tracking.Data.Url);
                Toast.Success("Link copiado.");
            }
        }
        catch (Exception exception)
        {
            Toast.Error($"Não foi possível compartilhar o link. {RalriVan.Utilities.ErrorText.Of(exception)}");
        }
        finally
        {
            trackingBusy = false;
        }
    }

    // Cancela a entrega do parceiro: com motivos disponíveis pede um deles; sem motivos, só confirma.
    private async Task CancelPartner(OrderResponse o)
    {
        if (deliveryBusy) return;

        if (!Connectivity.IsOnline)
        {
            Toast.Error("Sem conexão com o servidor.");
            return;
        }

        deliveryBusy = true;
        try
        {
            var partnerName = PartnerDeliveryRules.Name(o.DeliveryPartner);

            var options = await PartnerDeliveryService.GetCancelReasonsAsync(o.Id);
            if (!options.Success || options.Data is null)
            {
                Toast.Error(options.ErrorMessage ?? "Não foi possível cancelar a entrega.");
                return;
            }

            string? reasonCode = null;
            // An empty reason list means the partner takes no reason; the cancel is sent with a
            // null code after a plain confirm.
            if (options.Data.Count > 0)
            {
                var answer = await reasonDialog.ChooseAsync(
                    options.Data.Select(r => new ReasonOption(r.Code, r.Description)).ToList(),
                    $"Cancelar entrega {partnerName}",
                    "Cancelar entrega");

                reasonCode = answer?.Code;

                // Fechar sem escolher motivo é desistência: a entrega continua.
                if (reasonCode is null) return;
            }
            else
            {
                var confirmed = await Toast.ConfirmAsync(
                    $"Cancelar a entrega {partnerName} deste pedido?",
                    $"Cancelar {partnerName}",
                    okText: "Cancelar entrega",
                    cancelText: "Voltar");

                if (!confirmed) return;
            }

            var result = await PartnerDeliveryService.CancelAsync(o.Id, reasonCode);
            if (!result.Success)
            {
                Toast.Error(result.ErrorMessage ?? "Não foi possível cancelar a entrega.");
                return;
            }

            Toast.Success("Cancelamento da entrega enviado.");
            await LoadBoard();
        }
        finally
        {
            deliveryBusy = false;
        }
    }

    // Impressão pedida pelos detalhes do pedido: abre o seletor de impressora.
    private void StartPrint(OrderResponse o)
    {
        printerPicker.Open(o);
    }
}
