// Stand-in for the backend API, written for RalriVan: who is calling.
using System.Security.Claims;
using DegustApi.Store;
using RalriVan.Shared.Exceptions;

namespace DegustApi.Security;

/// <summary>
/// The signed-in user of a request (attendant of an order, operator of a register, author of a
/// stock movement), read from the claims <see cref="BearerAuthentication"/> set. Call it inside
/// DataStore.Read/Write.
/// </summary>
public static class CurrentUser
{
    public static UserRecord Of(ClaimsPrincipal principal, DataStore store) =>
        Guid.TryParse(principal.FindFirstValue(ClaimTypes.NameIdentifier), out var id) && store.FindUser(id) is { } user
            ? user
            : throw AuthException.ThrowUserNotExist();
}
