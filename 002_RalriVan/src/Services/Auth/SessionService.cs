namespace RalriVan.Services.Auth;

/// <summary>
/// Encerra a sessão local (impressão automática, hub de notificações, trava da empresa)
/// antes do logout.
/// </summary>
public class SessionService : RalriVan.Services.Auth.Interfaces.ISessionService
{
    private readonly RalriVan.Services.Auth.Interfaces.IAuthService _authService;
    private readonly RalriVan.Services.Printing.IAutoPrintService _autoPrint;
    private readonly RalriVan.Services.Notification.Interfaces.INotificationHubService _hub;
    private readonly RalriVan.Services.Offline.ICompanyGate _companyGate;

    public SessionService(
        RalriVan.Services.Auth.Interfaces.IAuthService authService,
        RalriVan.Services.Printing.IAutoPrintService autoPrint,
        RalriVan.Services.Notification.Interfaces.INotificationHubService hub,
        RalriVan.Services.Offline.ICompanyGate companyGate)
    {
        _authService = authService;
        _autoPrint = autoPrint;
        _hub = hub;
        _companyGate = companyGate;
    }

    /// <summary>
    /// Stops local session work without signing out, so it can also run when the session ends for
    /// other reasons.
    /// </summary>
    public async Task EndAsync()
    {
        // Auto-print stops first so no order is printed for the leaving account while the hub is
        // closing.
        _autoPrint.Stop();
        await _hub.StopAsync();
        // Limpa a trava da empresa da conta que está saindo:
        // um usuário de outra empresa não pode herdar a trava anterior.
        _companyGate.Report(null);
    }

    public async Task LogoutAsync()
    {
        // Local work ends before the token is cleared, so the hub and printer never run with a
        // cleared session.
        await EndAsync();
        await _authService.LogoutAsync();
    }
}
