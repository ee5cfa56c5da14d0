/*
 * Builds the owner's setup checklist on every call. It fetches the active server's company record
 * and product list in parallel and tests their fields, and it reads two local flags from
 * Preferences. Both flags are keyed by the endpoint's StorageKey, so each server keeps its own
 * "shared" and "dismissed" state. MarkShared and Dismiss write their flag and then raise Changed
 * so listeners can reload the steps. GetStepsAsync itself raises nothing.
 */
using RalriVan.Services.Config.Interfaces;
using RalriVan.Services.Connection;
using RalriVan.Services.Product.Interfaces;
using RalriVan.Services.Setup.Interfaces;
using Microsoft.Maui.Storage;

namespace RalriVan.Services.Setup;

/// <summary>
/// Avaliação em tempo real no servidor ativo, derivada dos dados existentes:
/// empresa com nome + telefone + endereço; horário de atendimento;
/// ≥1 produto no cardápio; delivery ligado; logo; + "Cardápio compartilhado"
/// persistido localmente por servidor.
/// </summary>
public class SetupGuideService : ISetupGuideService
{
    private readonly ICompanyService _companyService;
    private readonly IProductService _productService;
    private readonly IServerEndpoint _endpoint;

    public SetupGuideService(ICompanyService companyService, IProductService productService, IServerEndpoint endpoint)
    {
        _companyService = companyService;
        _productService = productService;
        _endpoint = endpoint;
    }

    /// <summary>
    /// The key is rebuilt from StorageKey on every access, so if the endpoint's StorageKey changes,
    /// later reads and writes use that server's flag.
    /// </summary>
    private string SharedKey => "setup-shared-" + _endpoint.StorageKey;
    private string DismissedKey => "setup-dismissed-" + _endpoint.StorageKey;

    public bool Dismissed => Preferences.Get(DismissedKey, false);

    public event Action? Changed;

    public async Task<IReadOnlyList<SetupStep>> GetStepsAsync()
    {
        var companyTask = _companyService.GetCompanyAsync();
        var productsTask = _productService.ListAllAsync();
        // Both requests run at the same time. If either one throws, WhenAll rethrows and no list
        // is returned, so reading Result after it never blocks.
        await Task.WhenAll(companyTask, productsTask);

        var company = companyTask.Result;

        // A null company makes every company-based step false instead of throwing. Name is used
        // only when TradeName is null: TradeName "" with Name "Loja" still fails StoreData.
        return
        [
            new SetupStep(SetupStepKind.StoreData,
                company != null
                    && !string.IsNullOrWhiteSpace(company.TradeName ?? company.Name)
                    && !string.IsNullOrWhiteSpace(company.Phone)
                    && !string.IsNullOrWhiteSpace(company.Address)),
            new SetupStep(SetupStepKind.OpeningHours, company?.OpeningShifts is { Count: > 0 }),
            new SetupStep(SetupStepKind.Menu, productsTask.Result is { Count: > 0 }),
            new SetupStep(SetupStepKind.Delivery, company?.IsDeliveryEnabled ?? false),
            new SetupStep(SetupStepKind.Branding, !string.IsNullOrWhiteSpace(company?.LogoUrl)),
            new SetupStep(SetupStepKind.ShareMenu, Preferences.Get(SharedKey, false)),
        ];
    }

    public void MarkShared()
    {
        Preferences.Set(SharedKey, true);
        Changed?.Invoke();
    }

    public void Dismiss()
    {
        Preferences.Set(DismissedKey, true);
        Changed?.Invoke();
    }
}
