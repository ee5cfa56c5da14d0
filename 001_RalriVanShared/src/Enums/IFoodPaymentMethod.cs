namespace RalriVan.Shared.Enums;

/// <summary>Forma de pagamento declarada em um pedido do iFood.</summary>
public enum IFoodPaymentMethod
{
    /// <summary>
    /// This is separate from PaymentMethod and keeps the form the iFood order declares.
    /// </summary>
    Cash = 1,
    Credit = 2,
    Debit = 3,
    MealVoucher = 4,
    FoodVoucher = 5,
    GiftCard = 6,
    DigitalWallet = 7,
    Pix = 8,
    Other = 9
}
