/*
 * Immutable record holding the starting amount and a note for opening a cash register.
 */
namespace RalriVan.Shared.Models.CashRegister;

public record OpenCashRegisterRequest(decimal InitialAmount, string OpeningNote);
