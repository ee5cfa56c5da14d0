namespace RalriVan.Shared.Enums;

/// <summary>
/// Provedor de pagamento que emite os eventos de pagamento.
/// Diferente do PaymentMethod, que é a forma de cobrança gravada no pagamento.
/// </summary>
public enum GatewayType
{
    /// <summary>
    /// The numbers are not contiguous; keep each value fixed because stored events refer to it.
    /// </summary>
    MercadoPago = 1,
    SumUp = 6,
    InfinitePay = 7
}
