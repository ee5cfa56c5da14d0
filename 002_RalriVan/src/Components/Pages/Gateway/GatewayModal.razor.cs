/*
 * Drives a modal form for creating or editing a gateway. A parent opens it with OpenCreate or
 * OpenEdit, which reset the form state, fill it and show the modal. OnTypeChanged swaps the
 * selected descriptor, whose Fields decide which configuration values are required, and clears any
 * values already typed. SaveAsync checks the name, the descriptor and the required fields, drops
 * blank values, then calls the service's update or create. On failure it shows the error and keeps
 * the modal open; on success it closes and passes a message to OnSaved.
 */
using RalriVan.Models;
using RalriVan.Services.Gateway.Interfaces;
using RalriVan.Services.Notification.Interfaces;
using RalriVan.Shared.Enums;
using RalriVan.Shared.Models.Gateway;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;

namespace RalriVan.Components.Pages.Gateway; 

public partial class GatewayModal : ComponentBase
{
    [Inject]
    private IToastService Toast { get; set; } = null!;

    [Inject]
    private IGatewayService GatewayService { get; set; } = null!;
    
    [Parameter]
    public List<GatewayDescriptorResponse> Available { get; set; } = [];

    [Parameter]
    public EventCallback<string> OnSaved { get; set; }

    private bool                                 visible           = false;
    private bool                                 isEditing         = false;
    /// <summary>
    /// Set only in edit mode; SaveAsync takes the update path only when isEditing is true and this
    /// has a value.
    /// </summary>
    private Guid?                                editingId         = null;
    
    private GatewayType                          selectedType;
    private GatewayDescriptorResponse?           selectedDescriptor;
    private string                               formName          = string.Empty;
    /// <summary>
    /// Holds values keyed by the descriptor field Key, read and written through GetConfig and
    /// SetConfig.
    /// </summary>
    private Dictionary<string, string>           formConfigs       = new();
    private bool                                 formAvailableOnline;
    private bool                                 formAvailableOnPos;
    /// <summary>
    /// Null means no errors; filled from a failed service result for display next to the fields.
    /// </summary>
    private Dictionary<string, string>?          fieldErrors;
    private bool                                 isSaving          = false;

    /// <summary>
    /// Abre o modal no modo criação, com o primeiro gateway disponível selecionado.
    /// </summary>
    public void OpenCreate()
    {
        // Without descriptors there is nothing to preselect, so the modal just stays closed.
        if (Available.Count == 0)
            return;

        isEditing     = false;
        editingId     = null;
        fieldErrors   = null;

        selectedType = Available[0].Type;
        selectedDescriptor = Available[0];

        formName          = selectedDescriptor.Name;
        formConfigs       = [];
        formAvailableOnline = false;
        formAvailableOnPos  = false;
        visible           = true;
        
        // Forces a render, since the call can come from another component's handler, which would
        // not re-render this one.
        StateHasChanged();
    }
    
    public void OpenEdit(GatewayResponse gateway)
    {
        isEditing   = true;
        editingId   = gateway.Id;
        fieldErrors = null;

        selectedType       = gateway.Type;
        // Null when the gateway's type is missing from Available; SaveAsync then refuses with the
        // "select a gateway" warning.
        selectedDescriptor = Available.FirstOrDefault(d => d.Type == gateway.Type);
        
        formName          = gateway.Name;
        // A copy, so typing in the form does not change the gateway object passed in until a save
        // succeeds.
        formConfigs       = gateway.Configurations is null 
            ? [] 
            : new Dictionary<string, string>(gateway.Configurations);
        formAvailableOnline = gateway.AvailableOnline;
        formAvailableOnPos  = gateway.AvailableOnPos;
        visible           = true;
        StateHasChanged();
    }

    private void OnTypeChanged(Syncfusion.Blazor.DropDowns.ChangeEventArgs<GatewayType, GatewayDescriptorResponse> args)
    {
        selectedType       = args.Value;
        selectedDescriptor = Available.FirstOrDefault(d => d.Type == selectedType);

        // Reseta configs sempre que troca de tipo — campos do GiraGiro
        // não fazem sentido pra iFood e vice-versa.
        formConfigs = [];

        // Fills the name only when it is empty, so a name the user typed survives a type change.
        if (selectedDescriptor is not null && string.IsNullOrWhiteSpace(formName))
            formName = selectedDescriptor.Name;
    }
    
    private void Close()
    {
        visible = false;
    }
    
    private string GetConfig(string key)
        => formConfigs.TryGetValue(key, out var v) ? v : string.Empty;

    /// <summary>
    /// A null value is stored as an empty string; SaveAsync later drops such entries.
    /// </summary>
    private void SetConfig(string key, string value)
        => formConfigs[key] = value ?? string.Empty;
    
    private async Task SaveAsync()
    {
        // Stops a second click from starting another request while one is still pending.
        if (isSaving)
            return;
        
        fieldErrors = null;

        if (string.IsNullOrWhiteSpace(formName))
        {
            Toast.Warning("Informe um nome para o gateway.");
            return;
        }

        if (selectedDescriptor is null)
        {
            Toast.Warning("Selecione um gateway.");
            return;
        }

        foreach (var f in selectedDescriptor.Fields.Where(f => f.Required))
        {
            if (string.IsNullOrWhiteSpace(GetConfig(f.Key)))
            {
                // In edit mode a blank required secret is accepted: editing a gateway and leaving
                // a secret key empty passes, and the key is left out of the request.
                if (!isEditing || !f.Secret)
                {
                    Toast.Warning($"O campo \"{f.Label}\" é obrigatório.");
                    return;
                }
            }
        }

        // Example: {a:"x", b:" "} becomes {a:"x"}.
        var cleanConfigs = formConfigs
            .Where(kv => !string.IsNullOrWhiteSpace(kv.Value))
            .ToDictionary(kv => kv.Key, kv => kv.Value);

        isSaving = true;

        try
        {
            ApiResult<GatewayResponse> result;
            if (isEditing && editingId is not null)
            {
                // Update sends Active as null and sends Configurations as null when no values
                // remain; create always sends Active true and a dictionary that may be empty.
                result = await GatewayService.UpdateAsync(
                    editingId.Value,
                    new UpdateGatewayRequest(
                        Name:               formName,
                        Active:             null,
                        AvailableOnline:    formAvailableOnline,
                        AvailableOnPos:     formAvailableOnPos,
                        Configurations:     cleanConfigs.Count > 0 ? cleanConfigs : null
                    )
                );
            }
            else
            {
                result = await GatewayService.CreateAsync(new CreateGatewayRequest(
                    Type:           selectedDescriptor.Type,
                    Name:           formName,
                    Active:         true,
                    AvailableOnline: formAvailableOnline,
                    AvailableOnPos:  formAvailableOnPos,
                    Configurations:  cleanConfigs
                ));
            }

            if (!result.Success)
            {
                Toast.Error(result.ErrorMessage ?? "Não foi possível salvar o gateway.");
                // Returns before closing so the user can fix the flagged fields.
                fieldErrors = result.FieldErrors;
                return;
            }

            var savedMessage = isEditing 
                ? "Gateway atualizado." 
                : "Gateway configurado!";
            
            Close();
            await OnSaved.InvokeAsync(savedMessage);
        }
        finally
        {
            // Runs even when the service call throws, so the form never stays locked in the saving
            // state.
            isSaving = false;   
        }
    }
}
