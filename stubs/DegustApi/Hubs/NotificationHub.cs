// Stand-in for the backend API, written for RalriVan: the SignalR hub at /hubs/notifications.
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.SignalR;

namespace DegustApi.Hubs;

/// <summary>
/// Server to client only: the app invokes nothing here, it listens for the events
/// <see cref="HubNotifier"/> sends. Connecting takes the same bearer token as the REST calls.
/// </summary>
[Authorize]
public sealed class NotificationHub : Hub;
