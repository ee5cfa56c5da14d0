/*
 * Renders a modal dialog for creating, editing or deleting a side-dish option group, and sends the
 * form to the side-dish service. A parent opens it through OpenNew or OpenEdit, and both first
 * reset every form field. The dialog fields write straight into private form fields through their
 * ValueChanged callbacks. Saving chooses between UpdateAsync and CreateAsync from isEditing and
 * editingId. On success the component closes the dialog, invokes OnSaved so the parent reloads its
 * list, and raises a menu-updated notice. On failure it keeps the dialog open and shows the
 * per-field errors returned by the service.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using RalriVan.Models;
using RalriVan.Services.Menu;
using RalriVan.Services.Notification.Interfaces;
using RalriVan.Services.SideDish.Interfaces;
using RalriVan.Shared.Enums;
using RalriVan.Shared.Models.Item;
using RalriVan.Shared.Models.SideDish;
using RalriVan.Shared.Rules;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Syncfusion.Blazor.Buttons;
using Syncfusion.Blazor.DropDowns;
using Syncfusion.Blazor.Inputs;
using Syncfusion.Blazor.Popups;

namespace RalriVan.Components.Shared;

public class SideDishEditor : ComponentBase
{
    [Inject] private ISideDishService SideDishService { get; set; } = default!;
    [Inject] private IToastService Toast { get; set; } = default!;
    [Inject] private IMenuLinkService MenuLink { get; set; } = default!;

    /// <summary>
    /// Only OpenNew and OpenEdit set this to true; Close and the dialog's VisibleChanged callback
    /// set it back to false.
    /// </summary>
    private bool showModal;
    private bool isEditing;
    /// <summary>
    /// Together with isEditing this decides whether saving sends an update or a create, and whether
    /// the footer shows the delete button.
    /// </summary>
    private Guid? editingId;

    private string formName = string.Empty;
    private int formMin;
    /// <summary>
    /// Both counts are sent unchanged; the numeric boxes only stop values below 0, and any range
    /// errors come back under the MinSelection and MaxSelection keys.
    /// </summary>
    private int formMax;
    /// <summary>
    /// No input edits this; it only carries the loaded group's Active value into the update
    /// request, and the create request has no such field.
    /// </summary>
    private bool formActive = true;
    private bool formHighlight;
    private bool formRepeat;
    private OptionGroupKind formKind = OptionGroupKinds.Default;
    private List<Guid> selectedItemIds = new();
    /// <summary>
    /// Null means no errors. It is cleared when a save starts and replaced by the service's
    /// FieldErrors when a save fails.
    /// </summary>
    private Dictionary<string, string>? fieldErrors;
    /// <summary>
    /// This blocks re-entry into both SaveSideDish and DeleteAsync and disables the delete and save
    /// buttons while a call runs.
    /// </summary>
    private bool isSaving;

    /// <summary>
    /// This is built once per component instance from OptionGroupKinds.All, so the dropdown shows
    /// one option per kind with its display name.
    /// </summary>
    private readonly List<KindOption> kindOptions = OptionGroupKinds.All
        .Select(k => new KindOption(OptionGroupKinds.Name(k), k)).ToList();

    /// <summary>Catálogo de complementos disponíveis para vincular (carregado pelo pai).</summary>
    [Parameter, EditorRequired] public List<ItemResponse> Items { get; set; } = new();

    /// <summary>Disparado após salvar/excluir o grupo para o pai recarregar a lista.</summary>
    [Parameter] public EventCallback OnSaved { get; set; }

    /// <summary>
    /// The field settings refer to the properties Text and Value by string, so renaming them breaks
    /// the dropdown binding.
    /// </summary>
    public record KindOption(string Text, OptionGroupKind Value);

    /// <summary>
    /// The Syncfusion dialog receives its body and footer as the Content and FooterTemplate of a
    /// DialogTemplates child.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<SfDialog>(0);
        builder.AddComponentParameter(1, "Width", "520px");
        builder.AddComponentParameter(2, "IsModal", true);
        builder.AddComponentParameter(3, "ShowCloseIcon", true);
        builder.AddComponentParameter(4, "Header", isEditing ? "Editar grupo" : "Novo grupo");
        builder.AddComponentParameter(5, "Visible", showModal);
        builder.AddComponentParameter(6, "VisibleChanged",
            EventCallback.Factory.Create<bool>(this, value => showModal = value));
        builder.AddAttribute(7, "ChildContent", (RenderFragment)(templates =>
        {
            templates.OpenComponent<DialogTemplates>(0);
            templates.AddAttribute(1, "Content", (RenderFragment)BuildContent);
            templates.AddAttribute(2, "FooterTemplate", (RenderFragment)BuildFooter);
            templates.CloseComponent();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// The sequence numbers are fixed literals. Each helper call takes one sequence and opens a
    /// region, so the numbering inside the helper can restart at 0 without clashing.
    /// </summary>
    private void BuildContent(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "cg-form");

        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "cg-field");
        builder.AddMarkupContent(4, "<label>Nome</label>");
        builder.OpenComponent<SfTextBox>(5);
        builder.AddComponentParameter(6, "Placeholder", "Ex.: Adicionais, Molhos, Escolha a bebida");
        builder.AddComponentParameter(7, "Value", formName);
        builder.AddComponentParameter(8, "ValueChanged",
            EventCallback.Factory.Create<string>(this, value => formName = value));
        // ValueExpression lets the Syncfusion input identify the bound field, as is required when
        // binding through Value and ValueChanged by hand.
        builder.AddComponentParameter(9, "ValueExpression", (Expression<Func<string>>)(() => formName));
        builder.CloseComponent();
        AddFieldError(builder, 10, "Name");
        builder.CloseElement();

        builder.OpenElement(11, "div");
        builder.AddAttribute(12, "class", "og-row");
        AddCountField(builder, 13, "Mínimo", formMin, value => formMin = value, () => formMin, "MinSelection");
        AddCountField(builder, 14, "Máximo", formMax, value => formMax = value, () => formMax, "MaxSelection");
        builder.CloseElement();
        // The hint tells users how the server reads the counts: a minimum of 1 makes the group
        // required, and a maximum of 0 means no limit.
        builder.AddMarkupContent(15, "<small class=\"field-label\">Mínimo 1 torna o grupo obrigatório · máximo 0 = sem limite.</small>");

        builder.OpenElement(16, "div");
        builder.AddAttribute(17, "class", "cg-field");
        builder.AddMarkupContent(18, "<label>Tipo</label>");
        builder.OpenComponent<SfDropDownList<OptionGroupKind, KindOption>>(19);
        builder.AddComponentParameter(20, "DataSource", (IEnumerable<KindOption>)kindOptions);
        builder.AddComponentParameter(21, "Value", formKind);
        builder.AddComponentParameter(22, "ValueChanged",
            EventCallback.Factory.Create<OptionGroupKind>(this, value => formKind = value));
        builder.AddComponentParameter(23, "ValueExpression", (Expression<Func<OptionGroupKind>>)(() => formKind));
        builder.AddAttribute(24, "ChildContent", (RenderFragment)(settings =>
        {
            settings.OpenComponent<DropDownListFieldSettings>(0);
            settings.AddComponentParameter(1, "Text", "Text");
            settings.AddComponentParameter(2, "Value", "Value");
            settings.CloseComponent();
        }));
        builder.CloseComponent();
        builder.CloseElement();

        AddSwitch(builder, 25, "Destacar no pedido", "Em negrito na cozinha e no cupom.",
            formHighlight, value => formHighlight = value, () => formHighlight);
        AddSwitch(builder, 26, "Repetir a mesma opção", "Ex.: 2× Leite Ninho.",
            formRepeat, value => formRepeat = value, () => formRepeat);

        builder.OpenElement(27, "div");
        builder.AddAttribute(28, "class", "cg-field");
        builder.AddMarkupContent(29, "<label>Complementos</label>");
        // The selected value is a list of item Ids; the field settings show each ItemResponse by
        // Name and bind its Id.
        builder.OpenComponent<SfMultiSelect<List<Guid>, ItemResponse>>(30);
        builder.AddComponentParameter(31, "DataSource", (IEnumerable<ItemResponse>)Items);
        builder.AddComponentParameter(32, "Placeholder", "Escolha complementos já cadastrados");
        builder.AddComponentParameter(33, "Value", selectedItemIds);
        builder.AddComponentParameter(34, "ValueChanged",
            EventCallback.Factory.Create<List<Guid>>(this, value => selectedItemIds = value));
        builder.AddComponentParameter(35, "ValueExpression", (Expression<Func<List<Guid>>>)(() => selectedItemIds));
        builder.AddAttribute(36, "ChildContent", (RenderFragment)(settings =>
        {
            settings.OpenComponent<MultiSelectFieldSettings>(0);
            settings.AddComponentParameter(1, "Text", "Name");
            settings.AddComponentParameter(2, "Value", "Id");
            settings.CloseComponent();
        }));
        builder.CloseComponent();
        AddFieldError(builder, 37, "Items");
        builder.CloseElement();

        builder.CloseElement();
    }

    /// <summary>
    /// Cancel is never disabled, so the dialog can be hidden while a save or delete is still
    /// running.
    /// </summary>
    private void BuildFooter(RenderTreeBuilder builder)
    {
        if (isEditing)
        {
            builder.OpenComponent<SfButton>(0);
            builder.AddComponentParameter(1, "CssClass", "e-flat e-danger cg-delete");
            builder.AddComponentParameter(2, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, DeleteAsync));
            builder.AddComponentParameter(3, "Disabled", isSaving);
            builder.AddAttribute(4, "ChildContent", (RenderFragment)(content => content.AddContent(0, "Excluir")));
            builder.CloseComponent();
        }

        builder.OpenComponent<SfButton>(5);
        builder.AddComponentParameter(6, "CssClass", "e-flat");
        builder.AddComponentParameter(7, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Close));
        builder.AddAttribute(8, "ChildContent", (RenderFragment)(content => content.AddContent(0, "Cancelar")));
        builder.CloseComponent();
        builder.AddContent(9, " ");

        builder.OpenComponent<SfButton>(10);
        builder.AddComponentParameter(11, "CssClass", "e-primary");
        builder.AddComponentParameter(12, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, SaveSideDish));
        builder.AddComponentParameter(13, "Disabled", isSaving);
        builder.AddAttribute(14, "ChildContent",
            (RenderFragment)(content => content.AddContent(0, isSaving ? "Salvando..." : "Salvar")));
        builder.CloseComponent();
    }

    /// <summary>
    /// Each FieldError gets the whole error dictionary plus the key it reports on, such as "Name"
    /// or "Items".
    /// </summary>
    private void AddFieldError(RenderTreeBuilder builder, int sequence, string field)
    {
        builder.OpenRegion(sequence);
        builder.OpenComponent<FieldError>(0);
        builder.AddComponentParameter(1, "For", field);
        builder.AddComponentParameter(2, "Errors", fieldErrors);
        builder.CloseComponent();
        builder.CloseRegion();
    }

    /// <summary>
    /// This renders a labelled integer box with its error slot. The caller supplies a setter and an
    /// expression over the same field, so the box reads, writes and validates one form value.
    /// </summary>
    private void AddCountField(RenderTreeBuilder builder, int sequence, string label, int value,
        Action<int> setValue, Expression<Func<int>> valueExpression, string errorKey)
    {
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "cg-field");
        builder.OpenElement(2, "label");
        builder.AddContent(3, label);
        builder.CloseElement();
        builder.OpenComponent<SfNumericTextBox<int>>(4);
        builder.AddComponentParameter(5, "Min", 0);
        builder.AddComponentParameter(6, "Format", "N0");
        builder.AddComponentParameter(7, "Value", value);
        builder.AddComponentParameter(8, "ValueChanged", EventCallback.Factory.Create<int>(this, setValue));
        builder.AddComponentParameter(9, "ValueExpression", valueExpression);
        builder.CloseComponent();
        AddFieldError(builder, 10, errorKey);
        builder.CloseElement();
        builder.CloseRegion();
    }

    /// <summary>
    /// This renders a label, a hint and a switch. The switch binds through CheckedChanged and
    /// CheckedExpression in the same way the count fields bind.
    /// </summary>
    private void AddSwitch(RenderTreeBuilder builder, int sequence, string label, string hint,
        bool value, Action<bool> setValue, Expression<Func<bool>> valueExpression)
    {
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "og-switch");
        builder.OpenElement(2, "div");
        builder.OpenElement(3, "span");
        builder.AddAttribute(4, "class", "og-switch-label");
        builder.AddContent(5, label);
        builder.CloseElement();
        builder.AddContent(6, " ");
        builder.OpenElement(7, "small");
        builder.AddAttribute(8, "class", "field-label");
        builder.AddContent(9, hint);
        builder.CloseElement();
        builder.CloseElement();
        builder.OpenComponent<SfSwitch<bool>>(10);
        builder.AddComponentParameter(11, "Checked", value);
        builder.AddComponentParameter(12, "CheckedChanged", EventCallback.Factory.Create<bool>(this, setValue));
        builder.AddComponentParameter(13, "CheckedExpression", valueExpression);
        builder.CloseComponent();
        builder.CloseElement();
        builder.CloseRegion();
    }

    /// <summary>
    /// This clears the edit identity, every form value and any errors, but it leaves showModal and
    /// isSaving untouched.
    /// </summary>
    private void ResetForm()
    {
        isEditing = false;
        editingId = null;
        formName = string.Empty;
        formMin = 0;
        formMax = 0;
        formActive = true;
        formHighlight = false;
        formRepeat = false;
        formKind = OptionGroupKinds.Default;
        selectedItemIds = new List<Guid>();
        fieldErrors = null;
    }

    /// <summary>
    /// Because the form is reset first, a new group never inherits values from a group edited
    /// earlier.
    /// </summary>
    public void OpenNew()
    {
        ResetForm();
        showModal = true;
        StateHasChanged();
    }

    public void OpenEdit(SideDishResponse sideDish)
    {
        ResetForm();
        isEditing = true;
        editingId = sideDish.Id;
        // A null name becomes an empty string, so the whitespace check in SaveSideDish still
        // applies to it.
        formName = sideDish.Name ?? string.Empty;
        formMin = sideDish.MinSelection;
        formMax = sideDish.MaxSelection;
        formActive = sideDish.Active;
        formHighlight = sideDish.Highlight;
        formRepeat = sideDish.RepeatOptions;
        formKind = sideDish.Kind;
        // The Ids are copied into a new list, so changes in the multi-select do not alter
        // sideDish.Items. A null Items collection gives an empty selection.
        selectedItemIds = sideDish.Items?.Select(i => i.Id).ToList() ?? new List<Guid>();
        showModal = true;
        StateHasChanged();
    }

    /// <summary>
    /// isSaving is set before the confirmation is awaited, so a second click while the prompt is
    /// open returns at the guard. Each early return inside the try still reaches the finally block,
    /// which clears the flag.
    /// </summary>
    private async Task DeleteAsync()
    {
        if (isSaving || editingId is null) return;

        isSaving = true;
        try
        {
            if (!await Toast.ConfirmAsync($"Excluir o grupo \"{formName}\"?")) return;

            var result = await SideDishService.DeleteAsync(editingId.Value);
            if (!result.Success)
            {
                Toast.Error(result.ErrorMessage ?? "Não foi possível concluir a operação.");
                return;
            }

            // On success the dialog closes first, then the parent reloads, then the menu notice is
            // raised.
            Close();
            await OnSaved.InvokeAsync();
            MenuLink.NotifyUpdated("Grupo excluído.");
        }
        finally
        {
            isSaving = false;
        }
    }

    private void Close() => showModal = false;

    /// <summary>
    /// The name check runs before any state changes, so a blank or whitespace-only name only shows
    /// a warning. The name is trimmed when it is sent.
    /// </summary>
    private async Task SaveSideDish()
    {
        if (isSaving) return;
        if (string.IsNullOrWhiteSpace(formName))
        {
            Toast.Warning("O nome do grupo é obrigatório.");
            return;
        }

        // The mode is captured before the awaits, and it picks between the two success messages.
        var wasEditing = isEditing;
        isSaving = true;
        fieldErrors = null;
        // This renders the disabled button and its "Salvando..." label before the service call is
        // awaited.
        StateHasChanged();

        try
        {
            ApiResult<SideDishResponse?> result;

            // If editingId is missing the code falls through to a create, even when isEditing is
            // true.
            if (isEditing && editingId != null)
            {
                var request = new UpdateSideDishRequest(
                    formName.Trim(), formMin, formMax, formActive, selectedItemIds, formHighlight, formKind, formRepeat);
                result = await SideDishService.UpdateAsync(editingId.Value, request);
            }
            else
            {
                var request = new CreateSideDishRequest(
                    formName.Trim(), formMin, formMax, selectedItemIds, formHighlight, formKind, formRepeat);
                result = await SideDishService.CreateAsync(request);
            }

            if (!result.Success)
            {
                Toast.Error(result.ErrorMessage ?? "Não foi possível concluir a operação.");
                // The dialog stays open and these errors feed every FieldError slot, so the user
                // can correct the fields and retry.
                fieldErrors = result.FieldErrors;
                return;
            }

            MenuLink.NotifyUpdated(wasEditing ? "Grupo atualizado." : "Grupo criado.");
            Close();
            await OnSaved.InvokeAsync();
        }
        finally
        {
            isSaving = false;
            // This re-renders after both success and failure, which re-enables the buttons and
            // shows the field errors or the closed dialog.
            StateHasChanged();
        }
    }
}
