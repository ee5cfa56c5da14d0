/*
 * Builds map URLs from coordinates: a Google Maps search link for a point, and an OpenStreetMap
 * embed whose box covers the point and an optional destination. Numbers are formatted with the
 * invariant culture so that decimals always use a dot inside the URL.
 */
namespace RalriVan.Shared.Rules;


public static class MapLinks
{
    /// <summary>
    /// Padding in degrees added on every side of the box.
    /// </summary>
    private const double Margin = 0.004;

    public static string Search(double latitude, double longitude)
        => FormattableString.Invariant($"https://www.google.com/maps/search/?api=1&query={latitude},{longitude}");

    /// <summary>
    /// For the point (-23.5, -46.6) and destination (-23.51, -46.62), the box runs south -23.514,
    /// north -23.496, west -46.624, east -46.596. The marker stays on the first point, and without
    /// a destination the box is the point ±0.004.
    /// </summary>
    public static string Embed(double latitude, double longitude, double? destinationLatitude = null, double? destinationLongitude = null)
    {
        var south = Coordinate(Math.Min(latitude, destinationLatitude ?? latitude) - Margin);
        var north = Coordinate(Math.Max(latitude, destinationLatitude ?? latitude) + Margin);
        var west = Coordinate(Math.Min(longitude, destinationLongitude ?? longitude) - Margin);
        var east = Coordinate(Math.Max(longitude, destinationLongitude ?? longitude) + Margin);

        return FormattableString.Invariant($"https://www.openstreetmap.org/export/embed.html?bbox={west},{south},{east},{north}&layer=mapnik&marker={latitude},{longitude}");
    }

    /// <summary>
    /// Rounds to six decimal places to keep the URL short.
    /// </summary>
    private static double Coordinate(double value) => Math.Round(value, 6);
}
