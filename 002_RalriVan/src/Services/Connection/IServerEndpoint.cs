namespace RalriVan.Services.Connection;

/// <summary>
/// Endereco base do servidor (API + SignalR).
/// </summary>
public interface IServerEndpoint
{
    bool IsConfigured { get; }

    /// <summary>
    /// Base address shared by the API calls and the SignalR hub.
    /// </summary>
    string BaseUrl { get; }

    string StorageKey { get; }

    /// <summary>
    /// Accepts either a short code or a full URL.
    /// </summary>
    void Save(string codeOrUrl);

    /// <summary>
    /// Maps a code or URL to the base URL form without saving it.
    /// </summary>
    string Normalize(string codeOrUrl);

    void Clear();
}
