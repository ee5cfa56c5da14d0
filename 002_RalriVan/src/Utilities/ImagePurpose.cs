namespace RalriVan.Utilities;

/// <summary>
/// Para que serve a imagem enviada.
/// </summary>
public enum ImagePurpose
{
    /// <summary>
    /// Each purpose can call for its own size rules when images are checked.
    /// </summary>
    Photo,
    Banner,
    Logo,
}
