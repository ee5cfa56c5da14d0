/*
 * The register is Open (1) or Closed (2); zero names no state.
 */
namespace RalriVan.Shared.Enums;

public enum CashRegisterStatus
{
    Open = 1,
    Closed = 2
}
