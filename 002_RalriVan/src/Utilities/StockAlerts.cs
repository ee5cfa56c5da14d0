namespace RalriVan.Utilities;

using RalriVan.Services.Notification.Interfaces;
using RalriVan.Shared.Models.Order;
using RalriVan.Shared.Rules;

/// <summary>
/// Low-stock is reported, not enforced — the order went through, so the cashier's only job is
/// to make sure somebody knows.
/// </summary>
public static class StockAlerts
{
    public static void Warn(IToastService toast, OrderResponse? order)
    {
        // Null orders and empty or missing warning lists raise no toast.
        if (order?.StockWarnings is not { Count: > 0 } warnings)
            return;
        // All warnings go into one toast, so a multi-item order does not stack several.
        toast.Warning("Estoque baixo: " + string.Join(", ", warnings.Select(StockDisplay.Warning)) + ".");
    }
}
