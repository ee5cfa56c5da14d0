/*
 * Banner creation input; object initializers must set Title, Order and StartDate, and an image can
 * be given as an IFormFile or a Stream plus FileName and ContentType.
 */
using Microsoft.AspNetCore.Http;

namespace RalriVan.Shared.Models.Banner;

/// <summary>
/// Payload de criação de banner
/// </summary>
public class CreateBannerRequest
{
    public required string Title { get; set; }
    public string? Subtitle { get; set; }

    public required int Order { get; set; }

    // OPCIONAL
    public IFormFile? ImageFile { get; set; }
    public Stream? ImageStream { get; set; }
    public string? FileName { get; set; }
    public string? ContentType { get; set; }

    public required DateOnly StartDate { get; set; }
    public DateOnly? EndDate { get; set; }

    public Guid? LinkedProductId { get; set; }
    /// <summary>
    /// True unless the sender sets it to false.
    /// </summary>
    public bool ShowCaption { get; set; } = true;
}
