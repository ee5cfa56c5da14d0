// Stand-in for the backend API, written for RalriVan: GET /files/{id}, the images the app
// uploaded (product, option, banner, logo, cover photos).
using DegustApi.Errors;
using DegustApi.Store;

namespace DegustApi.Endpoints;

/// <summary>
/// The app shows imageUrl/logoUrl/coverUrl in an &lt;img&gt; of a page served from elsewhere, so
/// the address given out is absolute (this server's scheme and host) and needs no token.
/// </summary>
public static class FileEndpoints
{
    private const string Path = "/files";

    public static IEndpointRouteBuilder MapFileEndpoints(this IEndpointRouteBuilder app)
    {
        app.MapGet(Path + "/{id:guid}", (Guid id, DataStore store) =>
            store.Read(s => s.Files.FirstOrDefault(f => f.Id == id)) is { } file
                ? Results.File(file.Data, file.ContentType)
                : ApiErrors.NotFound("Imagem não encontrada."))
            .AllowAnonymous();
        return app;
    }

    /// <summary>Keeps an uploaded file and gives the address it is served at.</summary>
    public static async Task<string> SaveAsync(IFormFile file, HttpRequest request, DataStore store)
    {
        using var buffer = new MemoryStream();
        await file.CopyToAsync(buffer);
        var record = new FileRecord(Guid.NewGuid(),
            string.IsNullOrWhiteSpace(file.ContentType) ? "application/octet-stream" : file.ContentType,
            buffer.ToArray());
        store.Write(s => s.Files.Add(record));
        return $"{request.Scheme}://{request.Host}{Path}/{record.Id}";
    }
}
