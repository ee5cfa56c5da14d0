/*
 * Company block reasons: disabled (1) or overdue payment (2).
 */
namespace RalriVan.Shared.Enums;

public enum CompanyBlockReason
{
    Disabled = 1,
    OverduePayment = 2
}
