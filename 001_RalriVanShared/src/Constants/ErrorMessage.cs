/*
 * Generic Portuguese messages not tied to one feature: an internal failure, missing app settings,
 * a failed transaction, an unexpected error, and a delete or insert blocked by linked or duplicate
 * records.
 */
namespace RalriVan.Shared.Constants;

public static class ErrorMessage
{
    public const string InternalError = "Algo deu errado. Por favor, tente novamente mais tarde.";
    public const string AppConfigurationMessage = "Não foi possível obter as configurações da aplicação.";
    public const string TransactionNotExecute = "A transação não pôde ser executada.";
    public const string Unexpected = "Não foi possível concluir. Tente de novo; se continuar, fale com o suporte.";

    /// <summary>
    /// Tells the user that links to other records or orders block the delete.
    /// </summary>
    public const string RecordInUse =
        "Este registro está ligado a outros cadastros ou pedidos e não pode ser excluído.";

    public const string RecordDuplicated = "Já existe um registro com esses dados.";
}
