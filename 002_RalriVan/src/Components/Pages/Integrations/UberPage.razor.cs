/*
 * Runs the Uber delivery integration page: after a role check it loads the integration status from
 * IUberApiService and mirrors it into credential fields and two toggles. The status field is the
 * shared state, and Show and ShowSettings rebuild the form from it after loads and saves. Saving
 * credentials, removing them and saving settings each check connectivity first, set busy while the
 * request runs, and report failures through toasts. Removal asks for confirmation and then reloads
 * the whole status.
 */
using RalriVan.Models;
using RalriVan.Services.Auth.Interfaces;
using RalriVan.Services.Notification.Interfaces;
using RalriVan.Services.Offline;
using RalriVan.Services.Uber.Interfaces;
using RalriVan.Shared.Models.Uber;
using RalriVan.Utilities;
using Microsoft.AspNetCore.Components;
using Microsoft.Maui.ApplicationModel.DataTransfer;

namespace RalriVan.Components.Pages.Integrations;

public partial class UberPage
{
    [Inject]
    IToastService Toast
    {
        get;
        set;
    } = default!;

    [Inject]
    IConnectivityService Connectivity
    {
        get;
        set;
    } = default!;

    [Inject]
    IUberApiService UberService
    {
        get;
        set;
    } = default!;

    [Inject]
    NavigationManager Navigation
    {
        get;
        set;
    } = default!;

    [Inject]
    IAuthService AuthService
    {
        get;
        set;
    } = default!;

    bool authorized;
    bool loading = true;
    bool busy;
    string? loadError;
    string customerId = string.Empty;
    string clientId = string.Empty;
    string clientSecret = string.Empty;
    string signingKey = string.Empty;
    Dictionary<string, string>? fieldErrors;

    UberStatusResponse? status;

    bool pincode;
    bool proofPhoto;

    protected override async Task OnInitializedAsync()
    {
        // When EnsureAsync returns false, no status request is made and authorized stays false.
        authorized = await RoleAccess.EnsureAsync(AuthService, Navigation);
        if (authorized)
        {
            await LoadAsync();
        }
    }

    async Task LoadAsync()
    {
        // Both flags are reset because this also runs again after credentials are removed, and an
        // earlier error must not linger.
        loading = true;
        loadError = null;

        // Offline, the service is not called and status keeps its previous value.
        if (!Connectivity.IsOnline)
        {
            loadError = "Sem conexão com o servidor.";
            loading = false;
            return;
        }

        var result = await UberService.GetStatusAsync();

        if (result.Success)
        {
            Show(result.Data);
        }
        else
        {
            loadError = result.ErrorMessage;
        }

        loading = false;
    }

    // Os dois segredos voltam em branco para a ficha.
    void Show(UberStatusResponse? response)
    {
        status = response;
        customerId = response?.CustomerId ?? string.Empty;
        clientId = response?.ClientId ?? string.Empty;
        clientSecret = string.Empty;
        signingKey = string.Empty;

        ShowSettings();
    }

    void ShowSettings()
    {
        // With no status loaded, both toggles read false.
        pincode = status?.Pincode ?? false;
        proofPhoto = status?.ProofPhoto ?? false;
    }

    async Task SaveCredentialsAsync()
    {
        if (!Connectivity.IsOnline)
        {
            Toast.Error("Sem conexão com o servidor.");
            return;
        }

        busy = true;
        // Clearing the errors first keeps those from an earlier attempt from showing beside the
        // new result.
        fieldErrors = null;

        try
        {
            // The two secrets are sent exactly as typed; after any Show they are blank until the
            // user types them again.
            var result = await UberService.SaveCredentialsAsync(new UberCredentialsRequest(customerId, clientId, clientSecret, signingKey));

            if (result.Success)
            {
                Show(result.Data);
                Toast.Success("Uber Entregas conectada.");
            }
            else
            {
                // The result may carry no field errors, in which case only the toast explains the
                // failure.
                fieldErrors = result.FieldErrors;
                Toast.Error(result.ErrorMessage ?? "Não foi possível falar com a Uber agora. Tente de novo.");
            }
        }
        finally
        {
            // The finally block clears busy even when the request throws.
            busy = false;
        }
    }

    async Task RemoveCredentialsAsync()
    {
        if (!Connectivity.IsOnline)
        {
            Toast.Error("Sem conexão com o servidor.");
            return;
        }

        var confirmed = await Toast.ConfirmAsync(
            "A loja deixa de chamar entregadores da Uber.",
            "Desconectar Uber",
            "Desconectar",
            "Voltar"
        );

        // Nothing is sent when the confirmation returns false.
        if (!confirmed)
        {
            return;
        }

        busy = true;

        try
        {
            var result = await UberService.RemoveCredentialsAsync();

            if (result.Success)
            {
                // Reloading fetches a fresh status so the fields and toggles match the
                // disconnected state; if that reload fails, the message appears in loadError
                // rather than in a toast.
                await LoadAsync();
            }
            else
            {
                Toast.Error(result.ErrorMessage ?? "Não foi possível falar com a Uber agora. Tente de novo.");
            }
        }
        finally
        {
            busy = false;
        }
    }

    // Cada interruptor chama isto ao mudar. Sem conexão ou com erro, os dois voltam ao que o backend devolveu.
    async Task SaveSettingsAsync()
    {
        if (!Connectivity.IsOnline)
        {
            Toast.Error("Sem conexão com o servidor.");
            ShowSettings();
            return;
        }

        busy = true;

        try
        {
            var result = await UberService.SaveSettingsAsync(new UberSettingsRequest(pincode, proofPhoto));

            if (result.Success)
            {
                // The returned status replaces the old one, so ShowSettings below sets the toggles
                // to the backend's values, which may differ from what was sent.
                status = result.Data;
            }
            else
            {
                Toast.Error(result.ErrorMessage ?? "Não foi possível falar com a Uber agora. Tente de novo.");
            }

            ShowSettings();
        }
        finally
        {
            busy = false;
        }
    }

    async Task CopyWebhookAsync()
    {
        // Returns silently when there is no status or it has no WebhookUrl.
        if (status?.WebhookUrl is not { } url)
        {
            return;
        }

        await Clipboard.Default.SetTextAsync(url);

        Toast.Success("Link copiado.");
    }
}
