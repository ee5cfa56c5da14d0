namespace RalriVan.Shared.Rules;

using RalriVan.Shared.Enums;

/// <summary>Regras compartilhadas entre os canais marketplace (iFood e 99Food) para o fluxo de entrega.</summary>
public static class MarketplaceDeliveryRules
{
    /// <summary>
    /// Indica se a plataforma (logística do iFood ou 99 entrega) é a responsável pela entrega.
    /// </summary>
    public static bool PlatformDelivers(OrderSource source, string? iFoodDeliveredBy, DeliveryPartner? partner, PartnerDeliveryStatus? partnerStatus, Food99DeliveryType? food99DeliveryType)
        => source switch
        {
            OrderSource.IFood => IFoodShippingRules.DeliveredByIFood(iFoodDeliveredBy, partner, partnerStatus),
            OrderSource.Food99 => food99DeliveryType == Food99DeliveryType.Platform,
            _ => false
        };
}
