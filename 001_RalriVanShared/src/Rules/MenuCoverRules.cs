using System.Globalization;

namespace RalriVan.Shared.Rules;

/// <summary>Foco e zoom da capa do cardápio, compartilhados entre a aba Mídias e o cardápio (web e
/// mobile), para que todo cliente corte a foto do mesmo jeito. Os números são formatados sem depender
/// da cultura do aparelho.</summary>
public static class MenuCoverRules
{
    /// <summary>Foco e zoom neutros, exibidos quando nada foi escolhido.</summary>
    public const decimal DefaultFocus = 50m;
    /// <summary>
    /// A scale of 1 means the photo is shown at its natural cover size.
    /// </summary>
    public const decimal DefaultZoom = 1m;

    /// <summary>Estilo inline da capa: o foco escolhido e o zoom. Sem zoom, a foto passa a cobrir
    /// toda a altura do card exatamente como antes.</summary>
    public static string Style(decimal focusX, decimal focusY, decimal zoom)
    {
        // Any zoom below 1 resets focus and zoom to neutral, so a zoomed-out or zero zoom never
        // leaves empty edges around the photo.
        if (zoom < 1)
        {
            (focusX, focusY, zoom) = (DefaultFocus, DefaultFocus, DefaultZoom);
        }
        // Invariant culture keeps the dot as the decimal separator. A comma would break the CSS on
        // devices set to Portuguese.
        var focus = $"{focusX.ToString("0.##", CultureInfo.InvariantCulture)}% {focusY.ToString("0.##", CultureInfo.InvariantCulture)}%";
        return string.Create(CultureInfo.InvariantCulture,
            $"object-position:{focus};transform-origin:{focus};transform:scale({zoom.ToString("0.###", CultureInfo.InvariantCulture)})");
    }
}
