using System.ComponentModel.DataAnnotations;
using System.Reflection;
using RalriVan.Shared.Enums;

namespace RalriVan.Shared.Rules;

/// <summary>Regras da entrega feita por um parceiro (Uber, iFood).</summary>
public static class PartnerDeliveryRules
{
    /// <summary>O envio ainda está vivo no parceiro: procurando, a caminho, coletado, na rota.</summary>
    public static bool IsActive(PartnerDeliveryStatus? status)
        => status is PartnerDeliveryStatus.Searching or PartnerDeliveryStatus.GoingToPickup
            or PartnerDeliveryStatus.PickedUp or PartnerDeliveryStatus.InTransit;

    /// <summary>O entregador já está com o pedido.</summary>
    public static bool IsPickedUp(PartnerDeliveryStatus? status)
        => status is PartnerDeliveryStatus.PickedUp or PartnerDeliveryStatus.InTransit or PartnerDeliveryStatus.Delivered;

    /// <summary>Nome do parceiro para mostrar; vazio sem parceiro.</summary>
    public static string Name(DeliveryPartner? partner)
        => partner is not { } p ? string.Empty
            : typeof(DeliveryPartner).GetField(p.ToString())?.GetCustomAttribute<DisplayAttribute>()?.Name ?? p.ToString();
}
