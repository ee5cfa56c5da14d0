/*
 * Pairs a ReportExpired call with an Expired event that subscribers can handle.
 */
namespace RalriVan.Services.Auth;

public interface ISessionGate
{
    event Action Expired;
    void ReportExpired();
}
