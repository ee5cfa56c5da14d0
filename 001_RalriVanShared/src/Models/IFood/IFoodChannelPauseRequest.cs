/*
 * Immutable record pairing optional product and option ids with sales channels.
 */
using RalriVan.Shared.Enums;

namespace RalriVan.Shared.Models.IFood;

public record IFoodChannelPauseRequest(
    Guid? ProductId,
    Guid? OptionId,
    List<IFoodSalesChannel> Channels
);
