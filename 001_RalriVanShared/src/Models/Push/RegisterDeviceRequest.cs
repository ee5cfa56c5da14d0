/*
 * Carries a device token together with an app string, both supplied when registering a device.
 */
namespace RalriVan.Shared.Models.Push;

public record RegisterDeviceRequest(
    string Token,
    string App);
