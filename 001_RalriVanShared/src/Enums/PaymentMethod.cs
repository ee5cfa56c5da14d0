namespace RalriVan.Shared.Enums;

/// <summary>
/// Forma de pagamento gravada em um pagamento.
/// </summary>
public enum PaymentMethod
{
    /// <summary>
    /// The Machine variants are charged on a card machine, separate from CreditCard, DebitCard and
    /// Pix. Keep the numbers, since saved payments store them.
    /// </summary>
    Cash = 1,
    CreditCard = 2,
    DebitCard = 3,
    Pix = 4,
    CreditCardMachine = 5,
    DebitCardMachine = 6,
    PixMachine = 7,
    /// <summary>Pagamento por aproximação.</summary>
    Tap = 8,
    /// <summary>Link de pagamento enviado ao cliente.</summary>
    Link = 9,
    /// <summary>Pago no cardápio online.</summary>
    Online = 10,
    /// <summary>Pix por chave.</summary>
    PixKey = 11
}
