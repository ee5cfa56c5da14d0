/*
 * Inbound event whose Id and Code are required; all other fields are nullable.
 */
using System.ComponentModel.DataAnnotations;

namespace RalriVan.Shared.Models.IFood;

public record IFoodInboundEvent(
    [Required] string Id,
    [Required] string Code,
    string? FullCode,
    string? OrderId,
    string? MerchantId,
    string? Raw
);
