/*
 * Three outcomes of an automatic cash close, numbered 1 to 3.
 */
namespace RalriVan.Shared.Enums;

public enum CashAutoCloseOutcome
{
    NothingToClose = 1,
    Postponed = 2,
    Closed = 3
}
