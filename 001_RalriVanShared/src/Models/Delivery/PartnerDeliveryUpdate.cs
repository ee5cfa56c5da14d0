/*
 * One delivery's status change with a provider status string; tracking link, fee and details are
 * optional.
 */
using RalriVan.Shared.Enums;

namespace RalriVan.Shared.Models.Delivery;

public record PartnerDeliveryUpdate(
    string DeliveryId,
    PartnerDeliveryStatus Status,
    string ProviderStatus,
    string? TrackingUrl = null,
    decimal? Fee = null,
    PartnerDeliveryDetails? Details = null);
