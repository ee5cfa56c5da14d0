/*
 * Carries optional notes and tip for an edit; either may be null.
 */
namespace RalriVan.Shared.Models.Uber;

public record UberDeliveryEditRequest(string? Notes, decimal? Tip);
