/*
 * Portuguese messages for the cash register lifecycle (opening, closing, counting, cash movements
 * and recording payments), each stating the rule that was broken.
 */
namespace RalriVan.Shared.Constants;

public static class CashRegisterErrorMessage
{
    public const string UserNotIdentified = "Usuário não identificado.";
    public const string AlreadyOpen = "Já existe um caixa aberto. Feche-o antes de abrir outro.";
    /// <summary>
    /// As worded, opening and counted amounts only have to be non-negative, so zero fits them,
    /// while a movement amount must be greater than zero.
    /// </summary>
    public const string NegativeOpeningAmount = "O valor inicial não pode ser negativo.";
    public const string NothingToClose = "Não há caixa aberto para fechar.";
    public const string NegativeCountedAmount = "O valor contado não pode ser negativo.";
    /// <summary>
    /// ClosedForMovement and ClosedForPayment differ only in the action they ask the user to take
    /// once the register is open.
    /// </summary>
    public const string ClosedForMovement = "Não há caixa aberto. Abra o caixa para movimentar.";
    public const string InvalidMovementAmount = "O valor da movimentação deve ser maior que zero.";
    public const string NotFound = "Caixa não encontrado.";
    public const string AlreadyCounted = "Este caixa já foi conferido.";
    public const string ClosedForPayment = "Não há caixa aberto. Abra o caixa para registrar o pagamento.";
}
