/*
 * Holds banner query options: a nullable active flag plus two boolean switches.
 */
namespace RalriVan.Shared.Models.Banner;

public class BannerFilterRequest
{
    public bool? Active { get; set; }

    public bool OnlyInPeriod { get; set; }

    public bool OrderByPriority { get; set; }
}
