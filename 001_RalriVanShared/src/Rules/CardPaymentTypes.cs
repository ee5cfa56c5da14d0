using RalriVan.Shared.Enums;

namespace RalriVan.Shared.Rules;

/// <summary>payment_type_id do Mercado Pago, com crédito como default.</summary>
public static class CardPaymentTypes
{
    /// <summary>
    /// These literals must match the gateway's payment_type_id values exactly.
    /// </summary>
    public const string Credit = "credit_card";
    public const string Debit = "debit_card";
    public const string Prepaid = "prepaid_card";

    /// <summary>
    /// Comparison is case-sensitive, so "Credit_Card" is not known.
    /// </summary>
    public static bool IsKnown(string? value) => value is Credit or Debit or Prepaid;

    /// <summary>Tipo gravado na venda a partir do que o gateway devolveu — quando o gateway não informa um tipo conhecido, o método assume.</summary>
    public static string For(string? paymentTypeId, PaymentMethod method) =>
        IsKnown(paymentTypeId) ? paymentTypeId! : method == PaymentMethod.DebitCard ? Debit : Credit;
}
