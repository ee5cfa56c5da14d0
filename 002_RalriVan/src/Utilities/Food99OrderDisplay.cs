using RalriVan.Shared.Enums;
using RalriVan.Shared.Models.Order;
using static RalriVan.Shared.Enums.Food99DeliveryType;
using static RalriVan.Shared.Enums.Food99FeeType;

namespace RalriVan.Utilities;

/// <summary>Portuguese lines for a 99Food order's optional operational data — a
/// null means the platform didn't send it, and the line hides.</summary>
public static class Food99OrderDisplay
{
    /// <summary>The delivery mode the platform chose.</summary>
    public static string DeliveryText(OrderResponse o) => o.Food99DeliveryType switch
    {
        Pickup => "Retirada pelo cliente",
        Food99DeliveryType.Platform => "Entregador da 99",
        Store => "Entrega própria",
        _ => "—",
    };

    /// <summary>The label for the handover code, which depends on the delivery type.</summary>
    public static string? CodeLabel(OrderResponse o) => o.Food99DeliveryType switch
    {
        Pickup => "Código de retirada",
        Food99DeliveryType.Platform => "Código de coleta",
        _ => null,
    };

    /// <summary>
    /// The code shows only when it is non-blank and the delivery type has a label; delivery by the
    /// store has no label, so its code stays hidden.
    /// </summary>
    public static string? CodeText(OrderResponse o) =>
        string.IsNullOrWhiteSpace(o.Food99HandoverCode) || CodeLabel(o) is not { } label
            ? null
            : label + " " + o.Food99HandoverCode;

    /// <summary>The courier's last pushed event — it only appears when a push arrived.</summary>
    public static string? CourierText(OrderResponse o) => o.Food99CourierStatus switch
    {
        Food99CourierStatus.Assigned => "Entregador designado",
        Food99CourierStatus.ArrivedAtStore => "Entregador chegou na loja",
        Food99CourierStatus.Taken => "Pedido coletado",
        Food99CourierStatus.ArrivedAtCustomer => "Entregador chegou no cliente",
        Food99CourierStatus.Finished => "Entregue",
        Food99CourierStatus.Cancelled => "Entrega cancelada",
        Food99CourierStatus.Reassigned => "Novo entregador designado",
        Food99CourierStatus.Aborted => "Entrega interrompida",
        _ => null,
    };

    /// <summary>The fee line's name.</summary>
    public static string FeeText(Food99FeeType type) => type switch
    {
        SmallOrder => "Taxa de pedido pequeno",
        Tip => "Gorjeta",
        Service => "Taxa de serviço",
        MinimumTopUp => "Complemento do pedido mínimo",
        _ => "Taxa adicional",
    };

    /// <summary>Who paid the subsidies — the platform and the store. Empty when both
    /// are zero or absent.</summary>
    public static IReadOnlyList<(string Line, decimal Value)> SubsidyLines(OrderResponse o)
    {
        // Zero and negative amounts are skipped as well as nulls, so the list can be empty even
        // when both values were sent.
        var lines = new List<(string, decimal)>();
        if (o.Food99PlatformSubsidy is { } platform && platform > 0)
            lines.Add(("pago pela 99Food", platform));
        if (o.Food99StoreSubsidy is { } store && store > 0)
            lines.Add(("pago pela loja", store));
        return lines;
    }

    /// <summary>The disposable-cutlery line. Null when the platform sent no value.</summary>
    public static string? CutleryText(OrderResponse o) =>
        o.Food99NeedCutlery is { } need ? (need ? "Sim" : "Não") : null;

    /// <summary>The virtual phone for contact, when one was sent.</summary>
    public static string? ContactText(OrderResponse o) =>
        string.IsNullOrWhiteSpace(o.Food99VirtualPhone) ? null : o.Food99VirtualPhone;
}
