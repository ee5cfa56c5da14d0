namespace RalriVan.Shared.Enums;

/// <summary>
/// Textos dos meios de pagamento do iFood.
/// </summary>
public static class IFoodPaymentNames
{
    /// <summary>"Dinheiro", "Crédito", "PIX"... Bandeira não entra (ver <see cref="Label"/>).</summary>
    public static string Short(IFoodPaymentMethod method) => method switch
    {
        IFoodPaymentMethod.Cash => "Dinheiro",
        IFoodPaymentMethod.Credit => "Crédito",
        IFoodPaymentMethod.Debit => "Débito",
        IFoodPaymentMethod.MealVoucher => "Vale-refeição",
        IFoodPaymentMethod.FoodVoucher => "Vale-alimentação",
        IFoodPaymentMethod.GiftCard => "Cartão-presente",
        IFoodPaymentMethod.DigitalWallet => "Carteira digital",
        IFoodPaymentMethod.Pix => "PIX",
        IFoodPaymentMethod.Other => "Outro",
        _ => method.ToString()
    };

    /// <summary>
    /// Nome da carteira digital ("Apple Pay", "Google Pay", "Samsung Pay").
    /// Carteira desconhecida sai como veio; vazia sai vazia.
    /// </summary>
    public static string Wallet(string wallet) => wallet?.Trim().ToUpperInvariant() switch
    {
        null or "" => "",
        "APPLE_PAY" => "Apple Pay",
        "GOOGLE_PAY" => "Google Pay",
        "SAMSUNG_PAY" => "Samsung Pay",
        _ => wallet.Trim()
    };

    /// <summary>
    /// The first part is the iFood method when given, otherwise the generic Short name. Example:
    /// (any, DigitalWallet, " apple_pay ", "Visa") gives "Carteira digital Apple Pay Visa".
    /// </summary>
    public static string Label(PaymentMethod method, IFoodPaymentMethod? iFoodMethod, string? wallet, string? brand = null)
    {
        List<string> parts = [iFoodMethod.HasValue ? Short(iFoodMethod.Value) : PaymentMethodNames.Short(method)];
        // The wallet name is added only for DigitalWallet, so a stray wallet value on a card
        // payment is ignored.
        if (iFoodMethod == IFoodPaymentMethod.DigitalWallet)
        {
            var name = Wallet(wallet);
            // An empty wallet name adds no part, so Join never yields a double space.
            if (name.Length > 0) parts.Add(name);
        }

        if (!string.IsNullOrWhiteSpace(brand)) parts.Add(brand.Trim());
        return string.Join(" ", parts);
    }
}
