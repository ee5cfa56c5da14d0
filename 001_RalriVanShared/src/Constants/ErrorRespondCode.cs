namespace RalriVan.Shared.Constants;

/// <summary>
/// Códigos de erro padronizados que acompanham toda resposta com falha na API.
/// Toda condição de negócio que precisa ser tratada pelo frontend recebe um código próprio
/// aqui.
/// </summary>
public static class ErrorRespondCode
{
    /// <summary>
    /// Values are sent to the frontend, which branches on them; renaming a value breaks clients.
    /// </summary>
    public const string NOT_FOUND = "nao_encontrado";
    public const string VERSION_CONFLICT = "conflito_de_versao";
    public const string ITEM_ALREADY_EXISTS = "item_ja_existe";
    public const string CONFLICT = "conflito";
    public const string BAD_REQUEST = "requisicao_invalida";
    public const string UNAUTHORIZED = "nao_autorizado";
    public const string INTERNAL_ERROR = "erro_interno";
    public const string GENERAL_ERROR = "erro_geral";
    public const string UNPROCESSABLE_ENTITY = "entidade_nao_processavel";
    /// <summary>
    /// Lets the frontend tell a closed cash register apart from a generic conflict.
    /// </summary>
    public const string CASH_REGISTER_CLOSED = "caixa_fechado";
    public const string COMPANY_DISABLED = "empresa_desativada";
    /// <summary>
    /// Paired with CompanyErrorMessage.PaymentOverdueMessage.
    /// </summary>
    public const string COMPANY_PAYMENT_OVERDUE = "pagamento_pendente";
    public const string TABLE_UNAVAILABLE = "mesa_indisponivel";
    public const string ACCOUNT_DISABLED = "conta_desativada";
    public const string OUT_OF_STOCK = "sem_estoque";
}
