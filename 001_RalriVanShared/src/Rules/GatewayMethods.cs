using RalriVan.Shared.Enums;

namespace RalriVan.Shared.Rules;

/// <summary>Quais formas de pagamento cada provedor cobra, para vincular método a gateway.</summary>
public static class GatewayMethods
{
    /// <summary>
    /// Mercado Pago charges Pix, cards (CardPaymentTypes), links and the online menu; SumUp takes
    /// only Pix and card, by tap too; InfinitePay is the link gateway (GatewayResponse.IsLink) and
    /// charges by tap. Any other pair is refused.
    /// </summary>
    public static bool Supports(GatewayType gateway, PaymentMethod method) => gateway switch
    {
        GatewayType.MercadoPago => method is PaymentMethod.Pix or PaymentMethod.CreditCard or PaymentMethod.DebitCard
            or PaymentMethod.Link or PaymentMethod.Online,
        GatewayType.SumUp => method is PaymentMethod.Pix or PaymentMethod.CreditCard or PaymentMethod.DebitCard
            or PaymentMethod.Tap,
        GatewayType.InfinitePay => method is PaymentMethod.Tap or PaymentMethod.Link,
        _ => false
    };
}
