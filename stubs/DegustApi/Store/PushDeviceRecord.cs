// Stand-in for the backend API, written for RalriVan: a staff device registered for push.
namespace DegustApi.Store;

/// <summary>
/// One platform token, registered by the user signed in on the device under the app it names
/// ("pdv"). The token is the key: registering it again moves it to the caller.
/// </summary>
public sealed class PushDeviceRecord
{
    public required string Token { get; init; }
    public required string App { get; set; }
    public required Guid UserId { get; set; }
    public DateTimeOffset RegisteredAt { get; set; }
}
