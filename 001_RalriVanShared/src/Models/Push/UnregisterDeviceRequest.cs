/*
 * Carries only the device token, with no app value, when unregistering a device.
 */
namespace RalriVan.Shared.Models.Push;

public record UnregisterDeviceRequest(
    string Token);
