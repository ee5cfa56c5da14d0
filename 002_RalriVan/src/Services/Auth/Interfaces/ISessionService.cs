/*
 * Declares two asynchronous session operations, EndAsync and LogoutAsync, neither returning a
 * value.
 */
namespace RalriVan.Services.Auth.Interfaces;

public interface ISessionService
{
    Task EndAsync();
    Task LogoutAsync();
}
