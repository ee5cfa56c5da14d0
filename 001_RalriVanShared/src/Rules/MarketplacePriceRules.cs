/*
 * Turns an iFood price into a marketplace price: WithMargin raises it by a percentage rounded to
 * cents, and Price applies the chosen PriceRounding on top of that result. Prices at or below
 * zero, and a zero margin, pass through unchanged. RoundingName gives the label for each option,
 * with None and any unlisted value falling back to the default label.
 */
using System;
using System.Collections.Generic;
using RalriVan.Shared.Enums;

namespace RalriVan.Shared.Rules;

public static class MarketplacePriceRules
{
    /// <summary>Teto imposto ao marketplace, mantendo a margem do iFood no aplicativo.</summary>
    public const decimal MaxMarginPercent = 200m;

    /// <summary>Limite de <c>IFactory.MarketPlace.Rules</c> na Item Options API.</summary>
    public const int MaxRules = 500;
    public const PriceRounding DefaultRounding = PriceRounding.Cents90;

    public static IReadOnlyList<PriceRounding> Roundings { get; } =
    [
        PriceRounding.None,
        PriceRounding.Cents90,
        PriceRounding.Cents99,
        PriceRounding.WholeUp,
    ];

    public static string RoundingName(PriceRounding rounding) => rounding switch
    {
        PriceRounding.Cents90 => "Terminar em ,90",
        PriceRounding.Cents99 => "Terminar em ,99",
        PriceRounding.WholeUp => "Real inteiro acima",
        _ => "Sem arredondar",
    };

    /// <summary>Preço do iFood acrescido da margem, antes do arredondamento.</summary>
    public static decimal WithMargin(decimal price, decimal marginPercent)
        => price <= 0 || marginPercent == 0
            ? price
            : Math.Round(price * (1 + marginPercent / 100m), 2, MidpointRounding.AwayFromZero);

    /// <summary>Preço acrescido da margem e arredondado conforme o critério escolhido.</summary>
    public static decimal Price(decimal price, decimal marginPercent, PriceRounding rounding)
    {
        // This returns before rounding, so a zero margin keeps the price as is even when Cents90
        // is chosen.
        if (price <= 0 || marginPercent == 0)
        {
            return price;
        }

        var raised = WithMargin(price, marginPercent);
        return rounding switch
        {
            PriceRounding.Cents90 => EndingIn(raised, 0.90m),
            PriceRounding.Cents99 => EndingIn(raised, 0.99m),
            PriceRounding.WholeUp => Math.Ceiling(raised),
            _ => raised,
        };
    }

    private static decimal EndingIn(decimal value, decimal cents)
    {
        var candidate = Math.Floor(value) + cents;
        // Example: 12.34 with 0.90 gives 12.90, while 12.95 gives 12.90 then 13.90. The result is
        // never below the value.
        return candidate >= value ? candidate : candidate + 1;
    }
}
