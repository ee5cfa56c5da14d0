/*
 * Push notification payload: title, body, channel and optional string data.
 */
namespace RalriVan.Shared.Models.Push;

public record DevicePushMessage(
    string Title,
    string Body,
    string ChannelId,
    IReadOnlyDictionary<string, string>? Data = null);
