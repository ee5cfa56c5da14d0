/*
 * Loads the company's Pix settings when the panel starts, lets the user edit the key, receiver
 * name, city and upfront flag, saves them, and can show a counter QR code. `saved` holds the last
 * copy returned by the service, while the edit fields may drift from it until a save succeeds and
 * Apply copies the response back into both.
 */
using RalriVan.Components.Shared;
using RalriVan.Services.Config.Interfaces;
using RalriVan.Services.Notification.Interfaces;
using RalriVan.Services.Printing;
using Microsoft.AspNetCore.Components;
using Syncfusion.Blazor.Buttons;
using Syncfusion.Blazor.Inputs;
using Syncfusion.Blazor.Spinner;
using RalriVan.Shared.Models.Company;
using RalriVan.Shared.Rules;

namespace RalriVan.Components.Pages.Gateway;

/// <summary>
/// Chave Pix única da empresa, usada também para gerar o QR do balcão.
/// </summary>
public partial class PixKeyPanel
{
  [Inject] private ICompanyService CompanyService { get; set; } = null!;
  [Inject] private IToastService Toast { get; set; } = null!;
  [Inject] private IPrintService PrintService { get; set; } = null!;

  private QrCodeDialog qrDialog = null!;

  private bool loading = true;
  private CompanyPixResponse? saved;
  private string key = null!;
  private string receiverName = null!;
  private string receiverCity = null!;
  private bool upfront;
  private Dictionary<string, string>? fieldErrors;
  private bool saving;

  protected override async Task OnInitializedAsync()
  {
    var result = await CompanyService.GetPixAsync();
    if (result.Success && result.Data is not null)
      Apply(result.Data);
    else
      Toast.Error(result.ErrorMessage ?? "Não foi possível carregar a chave Pix.");
    // Cleared whether the load succeeded or failed, so the panel leaves its loading state either
    // way.
    loading = false;
  }

  private void Apply(CompanyPixResponse pix)
  {
    saved = pix;
    key = pix.Key;
    receiverName = pix.ReceiverName;
    receiverCity = pix.ReceiverCity;
    upfront = pix.Upfront;
  }

  private async Task SaveAsync()
  {
    // Ignores repeat clicks while a save is in flight; the finally block resets the flag even if
    // the call throws.
    if (saving) return;
    saving = true;
    fieldErrors = null;
    try
    {
      var request = new UpdateCompanyPixRequest(key, receiverName, receiverCity, upfront);
      var result = await CompanyService.UpdatePixAsync(request);
      if (!result.Success || result.Data is null)
      {
        // Replaces the errors cleared above and leaves the user's edits in place.
        fieldErrors = result.FieldErrors;
        Toast.Error(result.ErrorMessage ?? "Não foi possível salvar a chave Pix.");
        return;
      }

      Apply(result.Data);
      // Descarta os dados da empresa guardados pela impressão, para que usem a chave nova.
      PrintService.InvalidateCompanyData();
      // A successful save whose response is not Configured is reported as a removal.
      Toast.Success(result.Data.Configured ? "Chave Pix salva." : "Chave Pix removida.");
    }
    finally { saving = false; }
  }

  private void ShowCounterQr()
  {
    // Reads the saved copy, not the edit fields, so unsaved edits never reach the QR; with nothing
    // configured it returns without showing anything.
    var pix = saved;
    if (pix is null || !pix.Configured) return;
    qrDialog.Show("Pix", PixBrCode.Build(pix.Key, pix.ReceiverName, pix.ReceiverCity));
  }
}
