using RalriVan.Shared.Enums;

namespace RalriVan.Shared.Rules;

/// <summary>Regras da forma de pagamento que não dependem do provedor.</summary>
public static class PaymentMethodRules
{
    /// <summary>
    /// Cobrado na frente do cliente (dinheiro, cartão, maquininha, chave Pix conferida, aproximação):
    /// vale assim que é lançado. Pix por gateway, link e online esperam a confirmação do provedor.
    /// </summary>
    public static bool IsInPerson(PaymentMethod method) => method is PaymentMethod.Cash
        or PaymentMethod.CreditCard or PaymentMethod.DebitCard
        or PaymentMethod.CreditCardMachine or PaymentMethod.DebitCardMachine or PaymentMethod.PixMachine
        or PaymentMethod.PixKey or PaymentMethod.Tap;
}
