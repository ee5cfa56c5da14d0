/*
 * Holds a menu banner's display data, with optional titles and an optional linked product.
 */
namespace RalriVan.Shared.Models.Menu;

public record MenuBannerResponse(
    string? Title,
    string? Subtitle,
    string ImageUrl,
    bool ShowCaption,
    Guid? LinkedProductId);
