/*
 * Immutable record holding Id, PathMedia and FileSize; a long lets sizes exceed int range.
 */
namespace RalriVan.Shared.Models.Media;

public record MediaResponse(
    Guid Id,
    string PathMedia,
    long FileSize);
