/*
 * Maps cash movement types to Portuguese labels, and any unlisted value falls back to its enum
 * name.
 */
namespace RalriVan.Shared.Enums;

public static class CashMovementTypeNames
{
    public static string Of(CashMovementType type) => type switch
    {
        CashMovementType.Supply => "Suprimento",
        CashMovementType.Withdrawal => "Sangria",
        CashMovementType.Outflow => "Saída",
        _ => type.ToString()
    };
}
