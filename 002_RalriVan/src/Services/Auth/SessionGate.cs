/*
 * Passes each ReportExpired call on to Expired subscribers, and does nothing when there are none.
 */
namespace RalriVan.Services.Auth;

public class SessionGate : ISessionGate
{
    public event Action? Expired;

    public void ReportExpired() => Expired?.Invoke();
}
