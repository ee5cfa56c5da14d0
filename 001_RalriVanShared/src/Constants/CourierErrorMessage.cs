namespace RalriVan.Shared.Constants;

/// <summary>
/// Portuguese messages for registering couriers, sending orders to a courier, stepping through a
/// delivery assignment and settling courier payouts.
/// </summary>
public static class CourierErrorMessage
{
    public const string NotFoundMessage = "Entregador não encontrado.";
    public const string PhoneInUseMessage = "Já existe um usuário com este telefone.";
    public const string InactiveMessage = "Este entregador está desativado.";
    public const string NotDeliveryMessage = "Só pedidos de entrega podem ser enviados a um entregador.";
    public const string InvalidOrderStatusMessage = "Chame o entregador quando o pedido estiver pronto.";
    /// <summary>
    /// Covers an order already held by one of the store's own couriers or by Uber.
    /// </summary>
    public const string AlreadyAssignedMessage = "Este pedido já está com um entregador ou com a Uber.";
    public const string NotAssignedMessage = "Este pedido não está com nenhum entregador.";
    public const string AssignmentNotFoundMessage = "Entrega não encontrada.";
    public const string InvalidStepMessage = "Esta ação não vale para a entrega neste momento.";
    public const string NotCourierMessage = "Este usuário não é um entregador.";
    public const string NothingToSettleMessage = "Não há entregas pendentes de acerto para este entregador.";
    /// <summary>
    /// The settlement period rule shown to users allows at most 62 days, with the start date before
    /// the end date.
    /// </summary>
    public const string InvalidPeriodMessage = "Escolha um período de até 62 dias, com a data inicial antes da final.";
    public const string OrderClosedMessage = "Este pedido foi cancelado ou encerrado pela loja.";
    /// <summary>
    /// Says settling a courier requires an open cash register.
    /// </summary>
    public const string CashRegisterClosedMessage = "Abra o caixa para fazer o acerto do entregador.";
    /// <summary>
    /// Covers an order without an iFood delivery code.
    /// </summary>
    public const string NoDeliveryCodeMessage = "Este pedido não tem código de entrega do iFood.";
}
