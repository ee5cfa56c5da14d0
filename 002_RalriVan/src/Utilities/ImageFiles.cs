using Microsoft.AspNetCore.Components.Forms;

namespace RalriVan.Utilities;

/// <summary>Prepara as fotos antes do upload: redimensiona no browser (canvas) e nomeia pelo formato.</summary>
public static class ImageFiles
{
    private const string Jpeg = "image/jpeg";
    private const string Png = "image/png";

    public static async Task<IBrowserFile> ShrinkAsync(IBrowserFile file, ImagePurpose purpose)
    {
        // A logo fica em PNG (pode ter transparência); no propósito padrão um PNG continua PNG; o resto vira JPEG.
        var format = purpose == ImagePurpose.Logo || (purpose == default && file.ContentType == Png) ? Png : Jpeg;
        // The same value caps both width and height, so the longest side ends up at most this many
        // pixels.
        var max = purpose switch
        {
            ImagePurpose.Banner => 1600,
            ImagePurpose.Logo => 512,
            _ => 1000,
        };
        // The file is renamed so the extension matches the converted format. For example,
        // "foto.png" turned into JPEG becomes "foto.jpg".
        return new NamedImageFile(
            await file.RequestImageFileAsync(format, max, max),
            Path.ChangeExtension(file.Name, format == Png ? ".png" : ".jpg"));
    }

    /// <summary>Dados de uma imagem (data URL) para a pré-visualização.</summary>
    public static async Task<string> PreviewAsync(IBrowserFile file)
    {
        // Reads the whole file into memory. The size limit passed is the file's own size, so the
        // read never hits the default cap.
        var bytes = new byte[file.Size];
        await file.OpenReadStream(file.Size).ReadExactlyAsync(bytes);
        return $"data:{file.ContentType};base64,{Convert.ToBase64String(bytes)}";
    }

    private sealed class NamedImageFile(IBrowserFile inner, string name) : IBrowserFile
    {
        public string Name => name;
        public DateTimeOffset LastModified => inner.LastModified;
        public long Size => inner.Size;
        public string ContentType => inner.ContentType;
        /// <summary>
        /// The default cap of 512,000 bytes applies unless the caller passes a larger limit.
        /// </summary>
        public Stream OpenReadStream(long maxAllowedSize = 512_000, CancellationToken cancellationToken = default)
            => inner.OpenReadStream(maxAllowedSize, cancellationToken);
    }
}
