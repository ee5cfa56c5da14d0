using RalriVan.Shared.Enums;

namespace RalriVan.Shared.Models.Coupon;

/// <summary>
/// Dados de um cupom enviados pelo formulário de cupons.
/// </summary>
public interface ICouponRequest
{
    /// <summary>
    /// A null date, minimum order value or MaxUses means that limit is not set.
    /// </summary>
    string Code { get; }
    CouponKind Kind { get; }
    decimal Value { get; }
    decimal? MinimumOrderValue { get; }
    DateOnly? StartDate { get; }
    DateOnly? EndDate { get; }
    int? MaxUses { get; }
    bool OncePerCustomer { get; }
    bool FirstOrderOnly { get; }
}
