/*
 * Cash movement kinds: supply, withdrawal and outflow, numbered 1 to 3.
 */
namespace RalriVan.Shared.Enums;

public enum CashMovementType
{
    Supply = 1,
    Withdrawal = 2,
    Outflow = 3
}
