using System.Text.RegularExpressions;
using RalriVan.Shared.Enums;

namespace RalriVan.Shared.Rules;

/// <summary>Cupom de desconto: o código que o cliente digita, o link de divulgação pronto, se ele vale hoje e quanto desconta.</summary>
public static partial class CouponRules
{
    // Digitado e exibido em MAIÚSCULAS.
    public const int CodeMinLength = 3;
    /// <summary>
    /// Limits apply after Normalize, so surrounding spaces do not count.
    /// </summary>
    public const int CodeMaxLength = 30;

    /// <summary>Parâmetro do link do cardápio que aplica o cupom: <c>/?cupom=XXXX</c>.</summary>
    public const string QueryParameter = "cupom";

    /// <summary>
    /// Only ASCII; accented letters upper-cased by Normalize still fail.
    /// </summary>
    [GeneratedRegex("^[A-Z0-9]+$")]
    private static partial Regex CodePattern();

    /// <summary>Como o código é guardado e digitado: maiúsculo, sem espaço de ponta.</summary>
    public static string Normalize(string? code) => (code ?? string.Empty).Trim().ToUpperInvariant();

    /// <summary>Só letras e números, entre 3 e 30 ("PROMOFIM25") — sem espaço nem acento para o link não precisar de escape.</summary>
    public static bool IsValidCode(string? code)
    {
        // Validation runs on the normalized form, so "promo10 " is valid as "PROMO10".
        var normalized = Normalize(code);
        return normalized.Length is >= CodeMinLength and <= CodeMaxLength && CodePattern().IsMatch(normalized);
    }

    /// <summary>O cupom vale hoje: os dois dias inclusive, em aberto quando o campo está vazio.</summary>
    public static bool IsWithinDates(DateOnly? startDate, DateOnly? endDate, DateOnly today) =>
        (startDate is null || today >= startDate) && (endDate is null || today <= endDate);

    /// <summary>O pedido alcança o pedido mínimo sobre os produtos; sem mínimo, sempre vale.</summary>
    public static bool MeetsMinimum(decimal? minimumOrderValue, decimal subTotal) =>
        minimumOrderValue is not { } minimum || subTotal >= minimum;

    /// <summary>Por que esse cupom não vale nesse pedido (modalidade ou pedido mínimo), em linguagem de cliente; null = vale.</summary>
    public static string? Requirement(CouponKind kind, decimal? minimumOrderValue, decimal subTotal, bool isDelivery)
    {
        // The delivery check comes first, so a pickup order with a free-delivery coupon reports
        // that rather than the minimum.
        if (kind == CouponKind.FreeDelivery && !isDelivery) return "Este cupom de frete grátis vale só para entrega.";
        return !MeetsMinimum(minimumOrderValue, subTotal)
            ? string.Format(BrazilCulture.Value, "Este cupom vale para pedidos a partir de R$ {0:N2} em produtos.", minimumOrderValue)
            : null;
    }

    // Frete grátis descontado contra o frete cobrado — o mesmo clamp do pedido vale para o preview.
    public static decimal Discount(CouponKind kind, decimal value, decimal subTotal, decimal freight)
    {
        // Example: 15% on 83.30 is 12.495, rounded away from zero to 12.50.
        var raw = kind switch
        {
            CouponKind.Percent => Math.Round(subTotal * value / 100m, 2, MidpointRounding.AwayFromZero),
            CouponKind.Amount => value,
            CouponKind.FreeDelivery => freight,
            _ => 0m,
        };
        // Raw values may exceed what the order can absorb; ClampDiscount is the single limit
        // shared with order totals.
        return OrderTotals.ClampDiscount(raw, subTotal, freight);
    }

    /// <summary>Link de divulgação: o link do cardápio com o cupom.</summary>
    public static string LinkFor(string menuUrl, string code) =>
        $"{menuUrl.TrimEnd('/')}/?{QueryParameter}={Uri.EscapeDataString(Normalize(code))}";

    /// <summary>Benefício em português: o percentual de desconto, o valor, ou "Frete grátis".</summary>
    public static string Describe(CouponKind kind, decimal value) => kind switch
    {
        CouponKind.Percent => $"{value.ToString("0.##", BrazilCulture.Value)}% de desconto",
        CouponKind.Amount => $"R$ {value.ToString("N2", BrazilCulture.Value)} de desconto",
        _ => "Frete grátis",
    };
}
