namespace RalriVan.Shared.Constants;

/// <summary>
/// Portuguese messages for managing coupons and for each reason a coupon is refused when an order
/// is placed.
/// </summary>
public static class CouponErrorMessage
{
    public const string CouponNotFound = "Cupom não encontrado.";
    public const string CodeAlreadyExists = "Já existe um cupom com esse código.";
    public const string CouponInUse = "Este cupom já foi usado em pedidos. Desative em vez de excluir.";
    public const string Invalid = "Cupom inválido ou vencido.";
    /// <summary>
    /// Composite format: {0:N2} prints the minimum with two decimals in the current culture, so 30
    /// becomes "30,00" under pt-BR.
    /// </summary>
    public const string MinimumOrderValue = "Este cupom vale para pedidos a partir de R$ {0:N2} em produtos.";
    public const string UsesExhausted = "Este cupom já atingiu o limite de usos.";
    public const string AlreadyUsedByCustomer = "Você já usou este cupom.";
    public const string FirstOrderOnly = "Este cupom vale só para o primeiro pedido.";
    public const string DeliveryOnly = "Este cupom de frete grátis vale só para entrega.";
    /// <summary>
    /// Says coupons apply only to delivery or pickup orders placed through the menu.
    /// </summary>
    public const string NotAllowedHere = "Cupom vale só para pedidos de entrega ou retirada pelo cardápio.";
}
