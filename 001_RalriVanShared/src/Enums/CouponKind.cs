/*
 * Coupon kinds, numbered 1 to 3, with Portuguese Display names: percent, amount in reais, and free
 * delivery.
 */
using System.ComponentModel.DataAnnotations;

namespace RalriVan.Shared.Enums;

public enum CouponKind
{
    [Display(Name = "Porcentagem")]
    Percent = 1,

    [Display(Name = "Valor em reais")]
    Amount = 2,

    [Display(Name = "Frete grátis")]
    FreeDelivery = 3
}
