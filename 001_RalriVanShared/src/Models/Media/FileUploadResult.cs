/*
 * Immutable record pairing a Name string with a Path string, compared by value.
 */
namespace RalriVan.Shared.Models.Media;

public record FileUploadResult(
    string Name,
    string Path);
