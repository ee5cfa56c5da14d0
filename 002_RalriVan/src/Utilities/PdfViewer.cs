namespace RalriVan.Utilities;

using RalriVan.Models;

using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Storage;

/// <summary>Opens a server-rendered PDF with the device's own viewer.</summary>
public static class PdfViewer
{
    /// <returns>null on success, otherwise a message to show.</returns>
    public static async Task<string?> OpenAsync(ApiResult<byte[]> result, string fileName, string title)
    {
        // A failed call wins over any bytes it carried; a success with no data still falls back to
        // the generic message rather than writing an empty file.
        if (!result.Success || result.Data is not { } bytes)
            return result.ErrorMessage ?? "Não foi possível gerar o PDF.";
        try
        {
            // Cache, not FileSystem.AppData — the viewer is given a path, so the file has to be
            // somewhere the OS can clear again; the next print overwrites it.
            var path = Path.Combine(FileSystem.CacheDirectory, fileName);
            // Written before the launch so the viewer finds a complete file at the path.
            await File.WriteAllBytesAsync(path, bytes);
            // The launcher is marshalled to the main thread; its false means no app took the file,
            // which is told apart from a write failure.
            return await MainThread.InvokeOnMainThreadAsync(() =>
                       Launcher.Default.OpenAsync(
                           new OpenFileRequest(title, new ReadOnlyFile(path, "application/pdf"))))
                   ? null
                   : "O PDF foi gerado, mas não há um leitor de PDF para abrir.";
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or NotSupportedException)
        {
            // Only file and platform errors are turned into a message; anything else still
            // propagates.
            return "Não foi possível abrir o PDF.";
        }
    }
}
