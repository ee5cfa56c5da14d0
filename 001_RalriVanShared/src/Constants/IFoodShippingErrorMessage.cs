/*
 * Holds the texts shown when an iFood courier cannot be requested, changed or cancelled for an
 * order. They fall into four groups: iFood's own refusals (distance, hours, area, demand, limits,
 * store state), payment conditions, missing customer or address data, and limits on address
 * changes. Each text tells the store what to check or fix, in the store's own voice.
 */
namespace RalriVan.Shared.Constants;

/// <summary>
/// Mensagens na voz do estabelecimento para a entrega iFood.
/// </summary>
public static class IFoodShippingErrorMessage
{
    /// <summary>
    /// States a 10 km limit between the store and the address for the iFood courier.
    /// </summary>
    public const string DistanceTooHighMessage =
        "O endereço está a mais de 10 km da loja para o entregador iFood.";

    public const string OffOpeningHoursMessage =
        "A entrega iFood está fora do horário de funcionamento.";

    public const string ServiceAreaMessage =
        "O iFood não tem entregador para esse endereço.";

    public const string HighDemandMessage =
        "Os entregadores iFood estão ocupados agora. Tente de novo em alguns minutos.";

    /// <summary>
    /// Points the store to the Partner Portal to switch the service on.
    /// </summary>
    public const string NotEnabledMessage =
        "A entrega iFood não está contratada para esta loja. Ative no Portal do Parceiro.";

    /// <summary>
    /// Covers the store reaching its limit of iFood couriers at the same time.
    /// </summary>
    public const string LimitExceededMessage =
        "A loja atingiu o limite de entregadores iFood ao mesmo tempo.";

    public const string StoreNotFoundMessage =
        "A loja não está cadastrada na área de entrega do iFood.";

    public const string StoreUnavailableMessage =
        "A loja está com pendência no iFood para usar a entrega.";

    public const string PaymentMessage =
        "A forma de pagamento do pedido não permite entregador iFood.";

    public const string UnavailableMessage =
        "Não foi possível falar com a entrega iFood agora. Tente de novo.";

    public const string RejectedMessage =
        "O iFood recusou o pedido de entregador.";

    /// <summary>
    /// Covers iFood rejecting the customer's name or phone and points to the customer record.
    /// </summary>
    public const string CustomerMessage =
        "O iFood recusou o nome ou o telefone do cliente. Confira o cadastro do cliente.";

    /// <summary>
    /// Covers a payment amount that does not match the order total.
    /// </summary>
    public const string PaymentTotalMessage =
        "O valor do pagamento não bate com o total do pedido para o iFood.";

    public const string AddressChangeClosedMessage =
        "Essa mudança de endereço não está mais pendente no iFood.";

    public const string MissingCoordinatesMessage =
        "O endereço do pedido não tem localização no mapa. Corrija o endereço para chamar o iFood.";

    public const string MissingPhoneMessage =
        "Informe um celular válido do cliente para chamar o iFood.";

    /// <summary>
    /// The payment rule as worded: the order must already be paid, or be paid entirely in cash on
    /// delivery.
    /// </summary>
    public const string PaymentNotAllowedMessage =
        "Para o entregador iFood, o pedido precisa estar pago ou ser pago todo em dinheiro na entrega.";

    /// <summary>
    /// Covers a cash order whose discount is larger than the delivery fee.
    /// </summary>
    public const string DiscountAboveFreightMessage =
        "Pedido com desconto maior que a taxa de entrega e pagamento em dinheiro não pode ir pelo iFood.";

    public const string CancelReasonRequiredMessage =
        "Escolha o motivo do cancelamento da entrega iFood.";

    public const string NotCancellableMessage =
        "O iFood não permite mais cancelar esta entrega.";

    /// <summary>
    /// Once the iFood driver has accepted, the call can no longer be cancelled.
    /// </summary>
    public const string DriverAlreadyAcceptedMessage =
        "O entregador iFood já aceitou. Não dá mais para cancelar a chamada.";

    /// <summary>
    /// Each address check names one missing part: map location, postal code, street, neighborhood,
    /// or city and state.
    /// </summary>
    public const string MissingPostalCodeMessage =
        "Não foi possível achar o CEP do endereço. Confira o endereço para chamar o iFood.";

    public const string MissingStreetMessage =
        "Informe a rua do endereço para chamar o iFood.";

    public const string MissingNeighborhoodMessage =
        "Informe o bairro do endereço para chamar o iFood.";

    public const string MissingCityMessage =
        "Não foi possível achar a cidade e o estado do endereço para chamar o iFood.";

    /// <summary>
    /// A changed address must stay within 500 m of the original and inside the same iFood region.
    /// </summary>
    public const string AddressChangeTooFarMessage =
        "O novo endereço fica a mais de 500 m do original. O iFood não permite essa mudança.";

    public const string AddressChangeRegionMessage =
        "O novo endereço fica em outra região do iFood. O iFood não permite essa mudança.";
}
