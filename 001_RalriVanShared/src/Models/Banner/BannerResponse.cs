/*
 * Mutable banner DTO holding texts, order, active flag, a date window with optional end, optional
 * image and linked product, company id and timestamps.
 */
namespace RalriVan.Shared.Models.Banner;

/// <summary>
/// DTO retornado para a camada cliente
/// </summary>
public class BannerResponse
{
    public long Id { get; set; }
    public string Title { get; set; }
    public string? Subtitle { get; set; }
    public int Order { get; set; }
    public bool Active { get; set; }

    public DateOnly StartDate { get; set; }
    public DateOnly? EndDate { get; set; }

    public long? ImageId { get; set; }
    public string? ImageUrl { get; set; }

    /// <summary>
    /// Starts true, so only an explicit assignment makes it false.
    /// </summary>
    public bool ShowCaption { get; set; } = true;

    public Guid? LinkedProductId { get; set; }

    public long CompanyId { get; set; }

    public DateTimeOffset CreatedAt { get; set; }
    public DateTimeOffset? UpdatedAt { get; set; }
}
