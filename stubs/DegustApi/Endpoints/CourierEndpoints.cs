// Stand-in for the backend API, written for RalriVan: /api/v1/courier (the store's own couriers,
// their statement and settlement; the courier app's availability, POST /stub/courier/{courierId}/availability).
using DegustApi.Security;
using DegustApi.Store;
using RalriVan.Shared.Constants;
using RalriVan.Shared.Enums;
using RalriVan.Shared.Exceptions;
using RalriVan.Shared.Models.Courier;
using RalriVan.Shared.Models.Errors;
using RalriVan.Shared.Rules;

namespace DegustApi.Endpoints;

/// <summary>
/// Couriers by name. A delivery is an order the courier went out with (OrderRecord.CourierId;
/// sending one is the order dispatch's) that was delivered, not cancelled, and not yet in a
/// settlement. Its fee is the courier's PayAmount (FixedPerDelivery) or the order's freight
/// (Freight); the cash collected is what the customer pays in cash at the door. Balance is cash
/// minus fees: above zero the courier hands money back, below zero the store pays. Paid from the
/// cash register, the fees leave the open register as an outflow.
/// </summary>
public static class CourierEndpoints
{
    private const string Required = "Obrigatório.";

    public static IEndpointRouteBuilder MapCourierEndpoints(this IEndpointRouteBuilder app)
    {
        var courier = app.MapGroup("/api/v1/courier");

        courier.MapPost("/search", (CourierFilterRequest filter, DataStore store) => store.Read(s =>
            Paging.Page(s.Couriers
                    .Where(c => string.IsNullOrWhiteSpace(filter.Name) || c.Name.Contains(filter.Name.Trim(), StringComparison.OrdinalIgnoreCase))
                    .OrderBy(c => c.Name, StringComparer.CurrentCultureIgnoreCase)
                    .Select(c => Response(s, c)),
                filter.PageIndex, filter.PageSize)));

        courier.MapGet("/active", (DataStore store) => store.Read(s =>
            s.Couriers.Where(c => c.Active).OrderBy(c => c.Name, StringComparer.CurrentCultureIgnoreCase)
                .Select(c => Response(s, c)).ToList()));

        courier.MapPost("", (CreateCourierRequest request, DataStore store, TimeProvider clock) => store.Write(s =>
        {
            var errors = Check(s, null, request.Name, request.Phone, request.PayAmount);
            if (!CourierRules.IsStrongPassword(request.Password))
                errors.Add(new(nameof(CreateCourierRequest.Password), CourierRules.PasswordRuleMessage));
            ThrowIfAny(errors, "Não foi possível cadastrar o entregador.");
            var c = new CourierRecord
            {
                Name = request.Name.Trim(),
                Phone = CourierRules.PhoneDigits(request.Phone),
                Vehicle = Text(request.Vehicle),
                Plate = Text(request.Plate),
                PasswordHash = PasswordHasher.Hash(request.Password),
                PayMode = request.PayMode,
                PayAmount = request.PayAmount,
                CreatedAt = clock.GetUtcNow(),
            };
            s.Couriers.Add(c);
            return Response(s, c);
        }));

        courier.MapPatch("/{id:guid}", (Guid id, UpdateCourierRequest request, DataStore store, TimeProvider clock) => store.Write(s =>
        {
            var c = Find(s, id);
            var errors = Check(s, id, request.Name, request.Phone, request.PayAmount);
            if (!string.IsNullOrEmpty(request.Password) && !CourierRules.IsStrongPassword(request.Password))
                errors.Add(new(nameof(UpdateCourierRequest.Password), CourierRules.PasswordRuleMessage));
            ThrowIfAny(errors, "Não foi possível salvar o entregador.");
            c.Name = request.Name.Trim();
            c.Phone = CourierRules.PhoneDigits(request.Phone);
            c.Vehicle = Text(request.Vehicle);
            c.Plate = Text(request.Plate);
            c.Active = request.Active;
            if (!string.IsNullOrEmpty(request.Password))
                c.PasswordHash = PasswordHasher.Hash(request.Password);
            c.PayMode = request.PayMode;
            c.PayAmount = request.PayAmount;
            c.UpdatedAt = clock.GetUtcNow();
            return Response(s, c);
        }));

        courier.MapGet("/{courierId:guid}/statement", (Guid courierId, DataStore store) => store.Read(s =>
        {
            var c = Find(s, courierId);
            var items = Pending(s, c).Select(x => x.Item).ToList();
            var (fees, cash) = (items.Sum(i => i.Fee), items.Sum(i => i.CashCollected));
            return new CourierStatementResponse(c.Id, c.Name, c.PayMode, c.PayAmount, items.Count, fees, cash, cash - fees, items);
        }));

        courier.MapPost("/{courierId:guid}/settle", (Guid courierId, SettleCourierRequest request, HttpContext http, DataStore store, TimeProvider clock) => store.Write(s =>
        {
            var now = clock.GetUtcNow();
            var c = Find(s, courierId);
            var pending = Pending(s, c);
            if (pending.Count == 0)
                CourierException.ThrowNothingToSettle();
            var (fees, cash) = (pending.Sum(x => x.Item.Fee), pending.Sum(x => x.Item.CashCollected));
            if (request.PaidFromCashRegister && fees > 0)
            {
                var register = s.OpenCashRegister(now) ?? throw CourierException.ThrowCashRegisterClosed();
                register.Movements.Add(new CashMovementRecord(Guid.NewGuid(), CashMovementType.Outflow, fees,
                    $"Acerto do entregador {c.Name} ({pending.Count} entregas)", CurrentUser.Of(http.User, s).Name, now, null));
            }
            var settlement = new CourierSettlementRecord(Guid.NewGuid(), c.Id, [.. pending.Select(x => x.OrderId)],
                fees, cash, cash - fees, request.PaidFromCashRegister, now);
            s.CourierSettlements.Add(settlement);
            return new CourierSettlementResponse(settlement.Id, c.Name, pending.Count, fees, cash, settlement.Balance, now);
        }));

        // The courier app: the courier goes on or off duty there (SetCourierAvailabilityRequest).
        app.MapGroup("/stub").AllowAnonymous().MapPost("/courier/{courierId:guid}/availability",
            (Guid courierId, SetCourierAvailabilityRequest request, DataStore store) => store.Write(s =>
            {
                var c = Find(s, courierId);
                c.Available = request.Available;
                return Response(s, c);
            }));

        return app;
    }

    private static CourierResponse Response(DataStore s, CourierRecord c) =>
        c.ToResponse(s.Orders.Count(o => o.CourierId == c.Id && o.Status != OrderStatus.Cancelled && CourierRules.IsActive(o.CourierStatus)));

    /// <summary>The courier's delivered orders not yet settled, oldest first.</summary>
    private static List<(Guid OrderId, CourierStatementItemResponse Item)> Pending(DataStore s, CourierRecord c)
    {
        var settled = s.CourierSettlements.Where(x => x.CourierId == c.Id).SelectMany(x => x.OrderIds).ToHashSet();
        return s.Orders
            .Where(o => o.CourierId == c.Id && !settled.Contains(o.Id) && o.Status != OrderStatus.Cancelled
                && o.CourierStatus is not (CourierAssignmentStatus.Rejected or CourierAssignmentStatus.Cancelled)
                && (o.CourierStatus == CourierAssignmentStatus.Delivered || o.Status is OrderStatus.Delivered or OrderStatus.Finished))
            .OrderBy(o => o.UpdatedAt ?? o.CreatedAt)
            .Select(o => (o.Id, new CourierStatementItemResponse(
                o.OrderNumber,
                o.UpdatedAt,
                c.PayMode == CourierPayMode.Freight ? o.Freight ?? 0m : c.PayAmount,
                s.Payments.Where(p => p.OrderId == o.Id && p.Method == PaymentMethod.Cash
                    && p.Status is PaymentStatus.Pending or PaymentStatus.Approved).Sum(p => p.Amount))))
            .ToList();
    }

    private static List<ErrorDetail> Check(DataStore s, Guid? id, string? name, string? phone, decimal payAmount)
    {
        var errors = new List<ErrorDetail>();
        if (string.IsNullOrWhiteSpace(name))
            errors.Add(new(nameof(CreateCourierRequest.Name), Required));
        if (!CourierRules.IsValidPhone(phone))
            errors.Add(new(nameof(CreateCourierRequest.Phone), "Informe o telefone com DDD."));
        else if (s.Couriers.Any(c => c.Id != id && c.Phone == CourierRules.PhoneDigits(phone)))
            errors.Add(new(nameof(CreateCourierRequest.Phone), "Já existe um usuário com este telefone."));
        if (payAmount < 0)
            errors.Add(new(nameof(CreateCourierRequest.PayAmount), "Informe um valor igual ou maior que zero."));
        return errors;
    }

    private static void ThrowIfAny(List<ErrorDetail> errors, string message)
    {
        if (errors.Count > 0)
            throw new ValidationException(new ErrorResponse(
                errors.Count == 1 ? errors[0].Message : message, ErrorRespondCode.BAD_REQUEST, errors));
    }

    private static CourierRecord Find(DataStore s, Guid id) =>
        s.Couriers.FirstOrDefault(c => c.Id == id) ?? throw CourierException.ThrowNotFound();

    private static string? Text(string? text) => string.IsNullOrWhiteSpace(text) ? null : text.Trim();
}
