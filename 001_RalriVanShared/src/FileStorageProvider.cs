/*
 * File storage choices: local storage (1) or Cloudinary (2).
 */
namespace RalriVan.Shared;

public enum FileStorageProvider
{
    Local = 1,
    Cloudinary = 2
}
