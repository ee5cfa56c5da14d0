namespace RalriVan.Shared.Enums;

/// <summary>
/// The names stack: Full falls back to Short and ForCustomer falls back to Full. Renaming a value
/// in Short changes the others unless they override it. Example: ForCustomer(PixMachine) gives "PIX
/// (maquininha)".
/// </summary>
public static class PaymentMethodNames
{
    /// <summary>Nome curto: "Dinheiro", "Crédito", "Crédito (maquininha)"...</summary>
    public static string Short(PaymentMethod method) => method switch
    {
        PaymentMethod.Cash => "Dinheiro",
        PaymentMethod.CreditCard => "Crédito",
        PaymentMethod.DebitCard => "Débito",
        PaymentMethod.Pix => "PIX",
        PaymentMethod.CreditCardMachine => "Crédito (maquininha)",
        PaymentMethod.DebitCardMachine => "Débito (maquininha)",
        PaymentMethod.PixMachine => "PIX (maquininha)",
        PaymentMethod.PixKey => "PIX (chave)",
        PaymentMethod.Tap => "Tap",
        PaymentMethod.Link => "Link",
        PaymentMethod.Online => "Online",
        _ => method.ToString()
    };

    /// <summary>
    /// Nome por extenso: cartão, link e pagamento online; os demais usam o nome curto.
    /// </summary>
    public static string Full(PaymentMethod method) => method switch
    {
        PaymentMethod.CreditCard => "Cartão de crédito",
        PaymentMethod.DebitCard => "Cartão de débito",
        PaymentMethod.Link => "Link de pagamento",
        PaymentMethod.Online => "Pago online",
        _ => Short(method)
    };

    /// <summary>
    /// Nome para mostrar ao cliente. "PIX", nunca "PIX (chave)".
    /// </summary>
    public static string ForCustomer(PaymentMethod method) => method switch
    {
        PaymentMethod.Cash => "Dinheiro em espécie",
        PaymentMethod.PixKey => "PIX",
        _ => Full(method)
    };
}
