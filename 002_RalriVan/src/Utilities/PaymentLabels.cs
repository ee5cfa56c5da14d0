namespace RalriVan.Utilities;

using RalriVan.Shared.Enums;

/// <summary>
/// The <see cref="PaymentMethod"/> values that can be linked to a spot, in the order the selector
/// shows them.
/// </summary>
public static class PaymentLabels
{
    /// <summary>The ones that can back a spot.</summary>
    public static readonly PaymentMethod[] LinkableMethods =
    [
        PaymentMethod.Pix,
        PaymentMethod.Tap,
        PaymentMethod.CreditCard,
        PaymentMethod.Online,
    ];
}
