namespace RalriVan.Shared.Rules;

/// <summary>
/// Textos em português das disputas (negociação de cancelamento) do iFood. Os códigos chegam como o
/// iFood manda; um código desconhecido aparece como veio.
/// </summary>
public static class IFoodDisputeDisplay
{
    /// <summary>O momento do pedido em que o cliente abriu a disputa.</summary>
    public static string TypeText(string? handshakeType) => handshakeType?.ToUpperInvariant() switch
    {
        "PREPARATION_TIME" => "Cancelamento durante o preparo",
        "DELAY" => "Cancelamento por atraso na entrega",
        "AFTER_DELIVERY" => "Cancelamento após a entrega",
        "AFTER_DELIVERY_PARTIALLY" => "Cancelamento parcial após a entrega",
        _ => handshakeType ?? ""
    };

    /// <summary>O que o cliente pede.</summary>
    public static string ActionText(string? action) => action?.ToUpperInvariant() switch
    {
        "CANCELLATION" => "Cancelamento do pedido",
        "PARTIAL_CANCELLATION" => "Cancelamento de itens",
        "PROPOSED_AMOUNT_REFUND" => "Reembolso de valor",
        _ => action ?? ""
    };

    /// <summary>O que o iFood faz se a loja não responder até o prazo.</summary>
    public static string TimeoutText(string? timeoutAction) => timeoutAction?.ToUpperInvariant() switch
    {
        "ACCEPT_CANCELLATION" => "Sem resposta, o pedido é cancelado",
        "ACCEPT_PARTIAL_CANCELLATION" => "Sem resposta, os itens são cancelados",
        "REJECT_CANCELLATION" => "Sem resposta, o cancelamento é recusado",
        "VOID" => "Sem resposta, a disputa expira",
        _ => timeoutAction ?? ""
    };

    /// <summary>
    /// Motivos de recusa (IFoodDisputeReasons), de tempo adicional e de aceite.
    /// </summary>
    public static string ReasonText(string? reason) => reason?.ToUpperInvariant() switch
    {
        "HIGH_STORE_DEMAND" => "Alta demanda na loja",
        "UNKNOWN_ISSUE" => "Motivo não identificado",
        "CUSTOMER_SATISFACTION" => "Satisfação do cliente",
        "INVENTORY_CHECK" => "Conferência de estoque",
        "SYSTEM_ISSUE" => "Problema no sistema",
        "WRONG_ORDER" => "Pedido errado",
        "PRODUCT_QUALITY" => "Qualidade do produto",
        "LATE_DELIVERY" => "Entrega atrasada",
        "CUSTOMER_REQUEST" => "Pedido do cliente",
        "STORE_SYSTEM_ISSUES" => "Problemas no sistema da loja",
        "STORE_INTERNAL_DIFFICULTIES" => "Dificuldades internas da loja",
        "LACK_OF_DRIVERS" => "Falta de entregadores",
        "OPERATIONAL_ISSUES" => "Problemas operacionais",
        "ORDER_OUT_FOR_DELIVERY" => "Pedido já saiu para entrega",
        "DRIVER_IS_ALREADY_AT_THE_ADDRESS" => "Entregador já está no endereço",
        "OTHER_REASONS" => "Outros motivos",
        "CANCELLATION_ACCEPTANCE_REFUND_TOTAL" => "Aceitar e reembolsar o valor total",
        _ => reason ?? ""
    };
}
