// Stand-in for the backend API, written for RalriVan: a cash register shift and its movements.
using RalriVan.Shared.Enums;
using RalriVan.Shared.Exceptions;
using RalriVan.Shared.Models.CashRegister;
using RalriVan.Shared.Rules;

namespace DegustApi.Store;

/// <summary>
/// One shift of the drawer, from opening to closing: the float, the notes, the people, the count,
/// the movements, and the payments approved (Sales) and refunded (Refunds) while it was open, which
/// the payment endpoints hand to <see cref="AddSale"/> and <see cref="AddRefund"/>. Every total is
/// computed from these lists when the register is read.
/// </summary>
public sealed class CashRegisterRecord
{
    public Guid Id { get; init; } = Guid.NewGuid();
    public CashRegisterStatus Status { get; set; } = CashRegisterStatus.Open;
    public decimal InitialAmount { get; init; }
    public string? OpenedByName { get; init; }
    public DateTimeOffset OpenedAt { get; init; }
    public string? OpeningNote { get; init; }
    public bool AutoOpened { get; init; }
    public string? ClosedByName { get; set; }
    public DateTimeOffset? ClosedAt { get; set; }
    public string? ClosingNote { get; set; }
    public decimal? CountedAmount { get; set; }
    public bool AutoClosed { get; set; }
    public List<CashMovementRecord> Movements { get; } = [];
    public List<CashSaleResponse> Sales { get; } = [];
    public List<CashRefundResponse> Refunds { get; } = [];

    /// <summary>
    /// A payment approved now (in person at once, Pix when the provider confirms); orderCode is the
    /// order's number as text. A payment already listed is not listed again.
    /// </summary>
    public void AddSale(Guid paymentId, PaymentMethod method, decimal amount, string orderCode, DateTimeOffset at, string? operatorName)
    {
        if (Sales.All(s => s.PaymentId != paymentId))
            Sales.Add(new CashSaleResponse(paymentId, method, amount, orderCode, at, operatorName));
    }

    /// <summary>An approved payment given back now.</summary>
    public void AddRefund(Guid paymentId, PaymentMethod method, decimal amount, string? orderCode, DateTimeOffset at)
    {
        if (Refunds.All(r => r.PaymentId != paymentId))
            Refunds.Add(new CashRefundResponse(paymentId, method, amount, orderCode, at));
    }

    public CashRegisterResponse ToResponse()
    {
        decimal Sum<T>(IEnumerable<T> lines, Func<T, bool> which, Func<T, decimal> amount) => lines.Where(which).Sum(amount);

        var cashSales = Sum(Sales, s => CashRegisterStore.KindOf(s.Method) == CashKind.Cash, s => s.Amount);
        var cardSales = Sum(Sales, s => CashRegisterStore.KindOf(s.Method) == CashKind.Card, s => s.Amount);
        var pixSales = Sum(Sales, s => CashRegisterStore.KindOf(s.Method) == CashKind.Pix, s => s.Amount);
        var cashRefunds = Sum(Refunds, r => CashRegisterStore.KindOf(r.Method) == CashKind.Cash, r => r.Amount);
        var cardRefunds = Sum(Refunds, r => CashRegisterStore.KindOf(r.Method) == CashKind.Card, r => r.Amount);
        var pixRefunds = Sum(Refunds, r => CashRegisterStore.KindOf(r.Method) == CashKind.Pix, r => r.Amount);
        var supplies = Sum(Movements, m => m.Type == CashMovementType.Supply, m => m.Amount);
        var withdrawals = Sum(Movements, m => m.Type == CashMovementType.Withdrawal, m => m.Amount);
        var expenses = Sum(Movements, m => m.Type == CashMovementType.Outflow, m => m.Amount);
        var expected = InitialAmount + cashSales - cashRefunds + supplies - withdrawals - expenses;

        return new CashRegisterResponse(
            Id, Status, InitialAmount, OpenedByName, OpenedAt, OpeningNote,
            ClosedByName, ClosedAt, ClosingNote, CountedAmount,
            CountedAmount is { } counted ? counted - expected : null,
            AutoOpened, AutoClosed,
            cashSales, cardSales, pixSales, cashSales + cardSales + pixSales,
            cashRefunds, cardRefunds, pixRefunds, cashRefunds + cardRefunds + pixRefunds,
            supplies, withdrawals, expenses, expected,
            [.. Movements.OrderByDescending(m => m.CreatedAt).Select(m => m.ToResponse())],
            [.. Sales.OrderByDescending(s => s.At)],
            [.. Refunds.OrderByDescending(r => r.At)]);
    }
}

/// <summary>A supply, withdrawal or outflow; ClientRequestId makes a resend return the first one.</summary>
public sealed record CashMovementRecord(
    Guid Id,
    CashMovementType Type,
    decimal Amount,
    string Description,
    string? CreatedByName,
    DateTimeOffset CreatedAt,
    Guid? ClientRequestId)
{
    public CashMovementResponse ToResponse() => new(Id, Type, Amount, Description, CreatedByName, CreatedAt);
}

/// <summary>Which drawer total a payment method counts in; methods paid outside the store count in none.</summary>
public enum CashKind { None, Cash, Card, Pix }

/// <summary>
/// The register as the rest of the stand-in sees it. One register is open at a time. The
/// company's CashAutoCloseTime closes an open register the first time it is looked at after that
/// time has passed (CashAutoCloseRules.LastDue), with no count; CashAutoOpen lets a payment taken
/// in person open one by itself. Call these inside DataStore.Write. A payment taken in person:
/// <c>s.CashRegisterForPayment(operator, now).AddSale(...)</c>; one approved later (Pix) or
/// refunded: <c>s.OpenCashRegister(now)?.AddSale(...)</c> / <c>AddRefund(...)</c>.
/// </summary>
public static class CashRegisterStore
{
    public static CashKind KindOf(PaymentMethod method) => method switch
    {
        PaymentMethod.Cash => CashKind.Cash,
        PaymentMethod.CreditCard or PaymentMethod.DebitCard or PaymentMethod.CreditCardMachine
            or PaymentMethod.DebitCardMachine or PaymentMethod.Tap => CashKind.Card,
        PaymentMethod.Pix or PaymentMethod.PixMachine or PaymentMethod.PixKey => CashKind.Pix,
        _ => CashKind.None,
    };

    /// <summary>The register open at <paramref name="now"/>, if any (an overdue one is closed first).</summary>
    public static CashRegisterRecord? OpenCashRegister(this DataStore store, DateTimeOffset now)
    {
        var open = store.CashRegisters.FirstOrDefault(c => c.Status == CashRegisterStatus.Open);
        if (open is not null && store.Company.CashAutoCloseTime is { } time
            && CashAutoCloseRules.LastDue(time, now) is var due && due > open.OpenedAt)
        {
            open.Status = CashRegisterStatus.Closed;
            open.ClosedAt = due;
            open.AutoClosed = true;
            open = null;
        }
        return open;
    }

    public static CashRegisterRecord Open(this DataStore store, decimal initialAmount, string? note, string? openedBy, bool auto, DateTimeOffset now)
    {
        if (store.OpenCashRegister(now) is not null)
            CashRegisterException.ThrowAlreadyOpen();
        if (initialAmount < 0)
            CashRegisterException.ThrowNegativeOpeningAmount();

        var register = new CashRegisterRecord
        {
            InitialAmount = initialAmount,
            OpeningNote = string.IsNullOrWhiteSpace(note) ? null : note.Trim(),
            OpenedByName = openedBy,
            OpenedAt = now,
            AutoOpened = auto,
        };
        store.CashRegisters.Add(register);
        return register;
    }

    /// <summary>
    /// The register a payment taken in person goes to: the open one, or one opened now with no
    /// float when the company opens it automatically; else 409 caixa_fechado.
    /// </summary>
    public static CashRegisterRecord CashRegisterForPayment(this DataStore store, string? operatorName, DateTimeOffset now) =>
        store.OpenCashRegister(now)
        ?? (store.Company.CashAutoOpen
            ? store.Open(0, null, operatorName, auto: true, now)
            : throw CashRegisterException.ThrowClosedForPayment());
}
