namespace RalriVan.Utilities;

using QRCoder;

public static class QrCodeHelper
{
    /// <summary>
    /// Empty or whitespace text yields an empty string instead of a QR of nothing, so callers can
    /// test for it before drawing an image.
    /// </summary>
    public static string ToPngDataUri(string? text, int pixelsPerModule = 10)
    {
        if (string.IsNullOrWhiteSpace(text))
            return string.Empty;
        return "data:image/png;base64," + Convert.ToBase64String(ToPng(text, pixelsPerModule));
    }

    /// <summary>For a native shell that renders its own bitmap instead of taking a data URI.</summary>
    public static byte[] ToPng(string? text, int pixelsPerModule = 10)
    {
        using var generator = new QRCodeGenerator();
        // Error-correction level Q tolerates a partly damaged or glared code, at the cost of a
        // denser symbol for the same text.
        using var data = generator.CreateQrCode(text, QRCodeGenerator.ECCLevel.Q);
        return new PngByteQRCode(data).GetGraphic(pixelsPerModule);
    }
}
