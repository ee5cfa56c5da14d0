/*
 * Banner update input shaped like the creation payload, except initializers must also set Active;
 * the same two image slots and caption default apply.
 */
using Microsoft.AspNetCore.Http;

namespace RalriVan.Shared.Models.Banner;

public class UpdateBannerRequest
{
    public required string Title { get; set; }
    public string? Subtitle { get; set; }

    public required int Order { get; set; }
    /// <summary>
    /// Required, so every update states the active flag explicitly.
    /// </summary>
    public required bool Active { get; set; }

    public IFormFile? ImageFile { get; set; }
    public Stream? ImageStream { get; set; }
    public string? FileName { get; set; }
    public string? ContentType { get; set; }

    public required DateOnly StartDate { get; set; }
    public DateOnly? EndDate { get; set; }

    public Guid? LinkedProductId { get; set; }
    public bool ShowCaption { get; set; } = true;
}
