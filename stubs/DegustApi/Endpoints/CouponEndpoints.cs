// Stand-in for the backend API, written for RalriVan: /api/v1/coupon (discount coupons of the
// Marketing tab).
using DegustApi.Errors;
using DegustApi.Store;
using RalriVan.Shared.Enums;
using RalriVan.Shared.Exceptions;
using RalriVan.Shared.Models.Coupon;
using RalriVan.Shared.Models.Errors;
using RalriVan.Shared.Rules;

namespace DegustApi.Endpoints;

/// <summary>
/// Codes are kept as CouponRules.Normalize gives them (the order endpoints look them up that way)
/// and must pass CouponRules.IsValidCode. Uses are counted from the orders that carry the code and
/// were not cancelled; a used coupon is switched off rather than deleted.
/// </summary>
public static class CouponEndpoints
{
    public static IEndpointRouteBuilder MapCouponEndpoints(this IEndpointRouteBuilder app)
    {
        var coupon = app.MapGroup("/api/v1/coupon");

        coupon.MapPost("/search", (CouponFilterRequest filter, DataStore store) =>
            store.Read(s => Paging.Page(s.Coupons
                .Where(c => string.IsNullOrWhiteSpace(filter.Code) || c.Code.Contains(CouponRules.Normalize(filter.Code), StringComparison.Ordinal))
                .Where(c => filter.Active is null || c.Active == filter.Active)
                .OrderByDescending(c => c.CreatedAt)
                .Select(c => WithUses(s, c))
                .ToList(), filter.PageIndex, filter.PageSize)));

        coupon.MapPost("", (CreateCouponRequest request, DataStore store, TimeProvider clock) =>
        {
            if (Invalid(request) is { } invalid)
                return invalid;
            return Results.Ok(store.Write(s =>
            {
                var code = CouponRules.Normalize(request.Code);
                if (s.Coupons.Any(c => c.Code == code))
                    throw CouponException.ThrowCodeAlreadyExists();
                var c = new CouponResponse(Guid.NewGuid(), code, request.Kind, Value(request), request.MinimumOrderValue,
                    request.StartDate, request.EndDate, request.MaxUses, request.OncePerCustomer, request.FirstOrderOnly,
                    true, 0, clock.GetUtcNow(), null);
                s.Coupons.Add(c);
                return c;
            }));
        });

        coupon.MapPut("/{id:guid}", (Guid id, UpdateCouponRequest request, DataStore store, TimeProvider clock) =>
        {
            if (Invalid(request) is { } invalid)
                return invalid;
            return Results.Ok(store.Write(s =>
            {
                var index = s.Coupons.FindIndex(c => c.Id == id);
                if (index < 0)
                    throw CouponException.ThrowCouponNotFound();
                var code = CouponRules.Normalize(request.Code);
                if (s.Coupons.Any(c => c.Id != id && c.Code == code))
                    throw CouponException.ThrowCodeAlreadyExists();
                s.Coupons[index] = s.Coupons[index] with
                {
                    Code = code, Kind = request.Kind, Value = Value(request), MinimumOrderValue = request.MinimumOrderValue,
                    StartDate = request.StartDate, EndDate = request.EndDate, MaxUses = request.MaxUses,
                    OncePerCustomer = request.OncePerCustomer, FirstOrderOnly = request.FirstOrderOnly, Active = request.Active,
                    UpdatedAt = clock.GetUtcNow(),
                };
                return WithUses(s, s.Coupons[index]);
            }));
        });

        coupon.MapDelete("/{id:guid}", (Guid id, DataStore store) =>
        {
            store.Write(s =>
            {
                var c = s.Coupons.FirstOrDefault(c => c.Id == id) ?? throw CouponException.ThrowCouponNotFound();
                if (s.Orders.Any(o => o.CouponCode == c.Code))
                    throw CouponException.ThrowCouponInUse();
                s.Coupons.Remove(c);
            });
            return Results.NoContent();
        });

        return app;
    }

    private static CouponResponse WithUses(DataStore s, CouponResponse c) =>
        c with { Uses = s.Orders.Count(o => o.CouponCode == c.Code && o.Status != OrderStatus.Cancelled) };

    /// <summary>Free delivery has no value of its own.</summary>
    private static decimal Value(ICouponRequest r) => r.Kind == CouponKind.FreeDelivery ? 0 : r.Value;

    private static IResult? Invalid(ICouponRequest r)
    {
        ErrorDetail? error =
            !CouponRules.IsValidCode(r.Code) ? new("Code", $"Use de {CouponRules.CodeMinLength} a {CouponRules.CodeMaxLength} letras e números, sem espaço nem acento.")
            : !Enum.IsDefined(r.Kind) ? new("Kind", "Escolha o tipo de desconto.")
            : r.Kind != CouponKind.FreeDelivery && r.Value <= 0 ? new("Value", "Informe um valor maior que zero.")
            : r.Kind == CouponKind.Percent && r.Value > 100 ? new("Value", "A porcentagem vai até 100.")
            : r.MinimumOrderValue < 0 ? new("MinimumOrderValue", "O pedido mínimo não pode ser negativo.")
            : r.MaxUses < 1 ? new("MaxUses", "O limite de usos deve ser de pelo menos 1.")
            : r.StartDate is { } from && r.EndDate is { } to && to < from ? new("EndDate", "A data final deve ser igual ou posterior à inicial.")
            : null;
        return error is null ? null : ApiErrors.BadRequest(error.Message, error);
    }
}
