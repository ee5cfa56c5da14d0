namespace RalriVan.Shared.Constants;

/// <summary>
/// Portuguese messages for setting up payment gateways and for links between payment methods and
/// gateways.
/// </summary>
public static class GatewayErrorMessage
{
    public const string InvalidIntegrationKey = "Chave de integração inválida.";
    public const string NotFound = "Gateway de pagamento não encontrado.";
    /// <summary>
    /// A gateway with active payment method links cannot be deleted.
    /// </summary>
    public const string HasActiveMethods = "Não é possível excluir um gateway com vínculos de métodos de pagamento ativos.";
    public const string MissingMercadoPagoToken = "Access token do Mercado Pago ausente.";
    /// <summary>
    /// Composite format with two slots, {0} then {1}; for example, arguments "X" and "Y" give "X
    /// não aceita Y.".
    /// </summary>
    public const string MethodNotSupported = "{0} não aceita {1}.";
    public const string LinkAlreadyExists = "Já existe um vínculo entre este método de pagamento e este gateway.";
    public const string LinkNotFound = "Vínculo de método de pagamento não encontrado.";
    /// <summary>
    /// Its single slot, {0}, takes the gateway to name.
    /// </summary>
    public const string ProviderNotImplemented = "Provedor não implementado para o gateway {0}.";
}
