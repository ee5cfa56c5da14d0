/*
 * Immutable record holding the counted amount and a note for closing a cash register.
 */
namespace RalriVan.Shared.Models.CashRegister;

public record CloseCashRegisterRequest(decimal CountedAmount, string ClosingNote);
