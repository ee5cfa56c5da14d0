namespace RalriVan.Shared.Rules;

/// <summary>
/// Totais do pedido — regra única do cálculo de valores.
/// </summary>
public static class OrderTotals
{
    /// <summary>Total (bruto) de uma linha do pedido: (preço unitário - desconto unitário) × quantidade.</summary>
    public static decimal Line(decimal unitPrice, decimal unitDiscount, decimal quantity) =>
        Math.Round((unitPrice - unitDiscount) * quantity, 2, MidpointRounding.AwayFromZero);

    /// <summary>Preço líquido unitário: preço unitário menos o desconto unitário do item no pedido.</summary>
    public static decimal UnitNet(decimal unitPrice, decimal unitDiscount) => unitPrice - unitDiscount;

    /// <summary>Total do desconto de uma linha do pedido: desconto unitário × quantidade.</summary>
    public static decimal LineDiscount(decimal unitDiscount, decimal quantity) => unitDiscount * quantity;

    /// <summary>O desconto unitário da linha jamais passa do preço unitário nem é negativo.</summary>
    public static decimal ClampUnitDiscount(decimal unitDiscount, decimal unitPrice) =>
        Math.Clamp(unitDiscount, 0, Math.Max(0, unitPrice));

    /// <summary>O desconto do pedido jamais fica fora da faixa entre zero e o total sem desconto.</summary>
    public static decimal ClampDiscount(decimal? discount, decimal subTotal, decimal? freight) =>
        Math.Clamp(discount ?? 0, 0, Math.Max(0, subTotal + (freight ?? 0)));

    /// <summary>Total do pedido: subtotal + frete - desconto do pedido.</summary>
    public static decimal Total(decimal subTotal, decimal? freight, decimal? discount) =>
        subTotal + (freight ?? 0) - (discount ?? 0);
}
