// Stand-in for the backend API, written for RalriVan: /api/v1/cashregister (open, movements,
// close, count, current, search).
using DegustApi.Security;
using DegustApi.Store;
using RalriVan.Shared.Exceptions;
using RalriVan.Shared.Models.CashRegister;

namespace DegustApi.Endpoints;

/// <summary>
/// One register open at a time. Every answer is the register as <see cref="CashRegisterRecord"/>
/// computes it now: float, cash/card/Pix sales and refunds from the payments of the shift,
/// movements, expected cash and, once counted, the difference.
/// </summary>
public static class CashRegisterEndpoints
{
    public static IEndpointRouteBuilder MapCashRegisterEndpoints(this IEndpointRouteBuilder app)
    {
        var cash = app.MapGroup("/api/v1/cashregister");

        // 204: reached, no register open.
        cash.MapGet("/current", (DataStore store, TimeProvider clock) =>
            store.Write(s => s.OpenCashRegister(clock.GetUtcNow()) is { } open
                ? Results.Ok(open.ToResponse())
                : Results.NoContent()));

        cash.MapPost("/open", (OpenCashRegisterRequest request, HttpContext http, DataStore store, TimeProvider clock) =>
            store.Write(s => s.Open(request.InitialAmount, request.OpeningNote,
                CurrentUser.Of(http.User, s).Name, auto: false, clock.GetUtcNow()).ToResponse()));

        cash.MapPost("/movement", (CashMovementRequest request, HttpContext http, DataStore store, TimeProvider clock) =>
            store.Write(s =>
            {
                var user = CurrentUser.Of(http.User, s);
                if (request.ClientRequestId is { } key
                    && s.CashRegisters.SelectMany(c => c.Movements).FirstOrDefault(m => m.ClientRequestId == key) is { } sent)
                    return sent.ToResponse();

                var open = s.OpenCashRegister(clock.GetUtcNow()) ?? throw CashRegisterException.ThrowClosedForMovement();
                if (request.Amount <= 0)
                    CashRegisterException.ThrowInvalidMovementAmount();

                var movement = new CashMovementRecord(Guid.NewGuid(), request.Type, request.Amount,
                    request.Description?.Trim() ?? "", user.Name, clock.GetUtcNow(), request.ClientRequestId);
                open.Movements.Add(movement);
                return movement.ToResponse();
            }));

        cash.MapPost("/close", (CloseCashRegisterRequest request, HttpContext http, DataStore store, TimeProvider clock) =>
            store.Write(s =>
            {
                var user = CurrentUser.Of(http.User, s);
                var open = s.OpenCashRegister(clock.GetUtcNow()) ?? throw CashRegisterException.ThrowNothingToClose();
                if (request.CountedAmount < 0)
                    CashRegisterException.ThrowNegativeCountedAmount();

                open.Status = RalriVan.Shared.Enums.CashRegisterStatus.Closed;
                open.ClosedAt = clock.GetUtcNow();
                open.ClosedByName = user.Name;
                open.CountedAmount = request.CountedAmount;
                open.ClosingNote = string.IsNullOrWhiteSpace(request.ClosingNote) ? null : request.ClosingNote.Trim();
                return open.ToResponse();
            }));

        // The count of a register that closed with none (the automatic close); the counter is who
        // closed it from then on.
        cash.MapPost("/{id:guid}/count", (Guid id, CloseCashRegisterRequest request, HttpContext http, DataStore store, TimeProvider clock) =>
            store.Write(s =>
            {
                var user = CurrentUser.Of(http.User, s);
                s.OpenCashRegister(clock.GetUtcNow());
                var register = s.CashRegisters.FirstOrDefault(c => c.Id == id) ?? throw CashRegisterException.ThrowNotFound();
                if (register.CountedAmount.HasValue)
                    CashRegisterException.ThrowAlreadyCounted();
                if (request.CountedAmount < 0)
                    CashRegisterException.ThrowNegativeCountedAmount();

                register.CountedAmount = request.CountedAmount;
                register.ClosedByName = user.Name;
                if (!string.IsNullOrWhiteSpace(request.ClosingNote))
                    register.ClosingNote = request.ClosingNote.Trim();
                return register.ToResponse();
            }));

        // Newest first; the period is on the opening time.
        cash.MapPost("/search", (CashRegisterFilterRequest filter, DataStore store, TimeProvider clock) =>
            store.Write(s =>
            {
                s.OpenCashRegister(clock.GetUtcNow());
                var found = s.CashRegisters
                    .Where(c => filter.Status is not { } status || c.Status == status)
                    .Where(c => filter.From is not { } from || c.OpenedAt >= from)
                    .Where(c => filter.To is not { } to || c.OpenedAt <= to)
                    .OrderByDescending(c => c.OpenedAt)
                    .Select(c => c.ToResponse());
                return Paging.Page(found, filter.PageIndex, filter.PageSize);
            }));

        return app;
    }
}
