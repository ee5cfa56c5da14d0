/*
 * Portuguese messages for creating and changing orders. They cover cart state, items and
 * quantities, tables, edits blocked by status or by the delivery platforms, store hours and
 * minimum order value, kitchen items, status changes, sales channels, and a limit on orders per
 * phone.
 */
namespace RalriVan.Shared.Constants;

public static class OrderErrorMessage
{
    public const string OrderNotFound = "Pedido não encontrado.";
    public const string CartNotFound = "Carrinho não encontrado.";
    public const string TrackingLinkUnavailable = "O endereço do cardápio da loja não está configurado.";
    public const string CartEmpty = "O carrinho está vazio.";
    /// <summary>
    /// Covers a cart that has already been turned into an order.
    /// </summary>
    public const string CartAlreadyConverted = "Este carrinho já foi convertido em pedido.";
    public const string NoItemsInOrder = "O pedido deve conter pelo menos um item.";
    public const string ProductNotFound = "Produto não encontrado.";
    public const string InvalidQuantity = "Quantidade deve ser maior que zero.";
    public const string TableNotFound = "Mesa não encontrada.";
    public const string TableInactive = "Esta mesa está inativa. Não é possível fazer pedidos.";
    public const string TableUnavailable = "Esta mesa não está disponível no momento.";
    public const string CannotModifyCancelledOrder = "Não é possível modificar um pedido cancelado.";
    public const string CannotModifyFinalizedOrder = "Não é possível modificar um pedido finalizado.";
    /// <summary>
    /// Platform limits as worded: iFood allows no item edits, while 99Food allows only removing
    /// items.
    /// </summary>
    public const string CannotEditIFoodItems = "O iFood não permite alterar os itens do pedido. Para mudar, cancele o pedido.";

    public const string CannotReplaceFood99Items =
        "A 99Food só permite tirar itens do pedido; incluir ou trocar itens não é possível.";

    /// <summary>
    /// Pizza option changes require removing the pizza and adding it again.
    /// </summary>
    public const string CannotEditPizzaOptions =
        "Para trocar sabor, tamanho ou borda, tire a pizza e lance de novo.";
    public const string DeliveryDisabled = "As entregas estão desativadas no momento.";
    public const string StoreClosed = "O estabelecimento está fechado no momento.";
    public const string StoreClosedToday = "O estabelecimento não funciona neste dia da semana.";
    /// <summary>
    /// Both hours formats put the hours text in {0}; OutsideBusinessHours presents it as today's
    /// hours.
    /// </summary>
    public const string OutsideSaleHours = "Fora do horário de venda: {0}.";
    public const string OutsideBusinessHours = "Fora do horário de funcionamento. Hoje atendemos: {0}.";
    /// <summary>
    /// {0:N2} prints the minimum with two decimals in the current culture, so 20 becomes "20,00"
    /// under pt-BR.
    /// </summary>
    public const string BelowMinimumOrder = "O valor mínimo do pedido para entrega é R$ {0:N2}.";
    public const string PausedToday = "Esgotado hoje: {0}.";
    /// <summary>
    /// Kitchen items must be marked ready before the order moves forward.
    /// </summary>
    public const string KitchenItemsPending = "Há itens em preparo na cozinha. Marque-os como prontos antes de avançar este pedido.";
    /// <summary>
    /// Takes the starting status in {0} and the target status in {1}.
    /// </summary>
    public const string InvalidStatusTransition = "Não é possível mudar o pedido de {0} para {1}.";
    /// <summary>
    /// Takes the channel in {0} and the items not sold there in {1}.
    /// </summary>
    public const string NotSoldInChannel = "Não disponível para {0}: {1}.";
    public const string TooManyRecentOrders = "Este telefone já fez vários pedidos agora há pouco. Aguarde alguns minutos ou fale com a loja.";
}
