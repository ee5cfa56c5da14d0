/*
 * Ties an order ID to a push subscription's endpoint together with its P256dh and Auth strings.
 */
namespace RalriVan.Shared.Models.Push;

public record PushSubscribeRequest(
    Guid OrderId,
    string Endpoint,
    string P256dh,
    string Auth);
