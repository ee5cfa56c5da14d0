// Stand-in for the backend API, written for RalriVan: an uploaded image (product, option,
// banner, logo, cover), served back at /files/{id}.
namespace DegustApi.Store;

/// <summary>The bytes and type the app sent; the responses carry its address, not the bytes.</summary>
public sealed record FileRecord(Guid Id, string ContentType, byte[] Data);
