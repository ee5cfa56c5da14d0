/*
 * Renders a modal dialog, built directly as a render tree, that links a payment method to one of
 * the gateways the parent passes in, with a priority. Open resets the form to Pix, to the first
 * gateway that supports Pix and to priority 1, then shows the dialog. Changing the method picks
 * the first gateway that supports the new one. SaveAsync sends a create request through the
 * method-gateway service and shows a toast and per-field errors on failure. On success it hides
 * the dialog and passes a message to OnSaved, while visible, isSaving and fieldErrors carry state
 * between the render methods and the handlers.
 */
using System.Linq.Expressions;
using RalriVan.Components.Shared;
using RalriVan.Models;
using RalriVan.Services.MethodGateway.Interfaces;
using RalriVan.Services.Notification.Interfaces;
using RalriVan.Shared.Enums;
using RalriVan.Shared.Models.Gateway;
using RalriVan.Shared.Models.MethodGateway;
using RalriVan.Shared.Rules;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Syncfusion.Blazor.Buttons;
using Syncfusion.Blazor.DropDowns;
using Syncfusion.Blazor.Inputs;
using Syncfusion.Blazor.Popups;
using Syncfusion.Blazor.Spinner;

namespace RalriVan.Components.Pages.Gateway;

public class LinkMethodModal : ComponentBase
{
    /// <summary>
    /// Added as a valueless attribute to each div and label rendered here, so style rules scoped to
    /// this component match them; the Syncfusion components inside are not given it.
    /// </summary>
    private const string ScopeAttribute = "b-169ekvk5ef";

    [Inject] private IToastService Toast { get; set; } = default!;
    [Inject] private IMethodGatewayService MethodGatewayService { get; set; } = default!;

    /// <summary>
    /// Gateways to choose from, filtered per method by GatewayOptionsFor; when the list is empty,
    /// Open returns without showing the dialog.
    /// </summary>
    [Parameter] public List<GatewayResponse> Gateways { get; set; } = new();
    /// <summary>
    /// Receives the success message after a link is created; the parent decides how to show it and
    /// what to reload.
    /// </summary>
    [Parameter] public EventCallback<string> OnSaved { get; set; }

    /// <summary>
    /// Rebuilt on every access, pairing each linkable method with its full display name; the
    /// dropdown reads Label as text and Method as value.
    /// </summary>
    private List<MethodOption> methodOptions =>
        RalriVan.Utilities.PaymentLabels.LinkableMethods
            .Select(m => new MethodOption(m, RalriVan.Shared.Enums.PaymentMethodNames.Full(m)))
            .ToList();

    // Lista acompanha o método escolhido (vínculo: método é de um gateway)
    private List<GatewayOption> gatewayOptions => GatewayOptionsFor(linkMethod);

    /// <summary>
    /// Keeps gateways whose type supports the method, inactive ones included, and labels each with
    /// its state; e.g. an active gateway named Main gives "Main (ativo)". Returns an empty list
    /// when no gateway supports the method.
    /// </summary>
    private List<GatewayOption> GatewayOptionsFor(PaymentMethod method) => Gateways
        .Where(g => GatewayMethods.Supports(g.Type, method))
        .Select(g => new GatewayOption(g.Id, g.Name + " (" + (g.Active ? "ativo" : "inativo") + ")"))
        .ToList();

    /// <summary>
    /// Set by Open, cleared by Close, and updated through VisibleChanged when the dialog closes
    /// itself.
    /// </summary>
    private bool visible;
    /// <summary>
    /// True while a create request is running; it stops re-entry into SaveAsync and disables the
    /// submit button.
    /// </summary>
    private bool isSaving;
    /// <summary>
    /// Errors from the last failed create, keyed "Method", "GatewayId" and "Priority" for the three
    /// FieldError components; null shows none.
    /// </summary>
    private Dictionary<string, string>? fieldErrors;

    private PaymentMethod linkMethod = PaymentMethod.Pix;
    /// <summary>
    /// Guid.Empty means no gateway is selected, and SaveAsync rejects it with a warning.
    /// </summary>
    private Guid linkGatewayId;
    private int linkPriority = 1;

    /// <summary>
    /// Sequence numbers are fixed literals so the renderer can match frames between renders; the
    /// dialog body and footer come from BuildContent and BuildFooter through DialogTemplates.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<SfDialog>(0);
        builder.AddComponentParameter(1, "Width", "min(480px, 94vw)");
        builder.AddComponentParameter(2, "IsModal", true);
        builder.AddComponentParameter(3, "ShowCloseIcon", true);
        builder.AddComponentParameter(4, "Header", "Vincular método a um gateway");
        builder.AddComponentParameter(5, "Visible", visible);
        // Keeps visible in step when the dialog closes from its close icon, so a later render
        // passes false rather than a stale true.
        builder.AddComponentParameter(6, "VisibleChanged",
            EventCallback.Factory.Create<bool>(this, value => visible = value));
        builder.AddAttribute(7, "ChildContent", (RenderFragment)(dialog =>
        {
            dialog.OpenComponent<DialogTemplates>(8);
            dialog.AddAttribute(9, "Content", (RenderFragment)BuildContent);
            dialog.AddAttribute(66, "FooterTemplate", (RenderFragment)BuildFooter);
            dialog.CloseComponent();
        }));
        builder.CloseComponent();
    }

    private void BuildContent(RenderTreeBuilder content)
    {
        content.OpenElement(10, "div");
        content.AddAttribute(11, "class", "gw-form");
        content.AddAttribute(12, ScopeAttribute);

        // Método de pagamento
        content.OpenElement(13, "div");
        content.AddAttribute(14, "class", "gw-field");
        content.AddAttribute(15, ScopeAttribute);
        content.AddMarkupContent(16, "<label " + ScopeAttribute + ">Método de pagamento</label>");
        // ValueChanged only writes linkMethod; the ValueChange event below also replaces the
        // gateway selection to match the new method.
        content.OpenComponent<SfDropDownList<PaymentMethod, MethodOption>>(17);
        content.AddComponentParameter(18, "DataSource", methodOptions);
        content.AddComponentParameter(19, "Value", linkMethod);
        content.AddComponentParameter(20, "ValueChanged",
            EventCallback.Factory.Create<PaymentMethod>(this, value => linkMethod = value));
        content.AddComponentParameter(21, "ValueExpression", (Expression<Func<PaymentMethod>>)(() => linkMethod));
        content.AddAttribute(22, "ChildContent", (RenderFragment)(dropDown =>
        {
            dropDown.OpenComponent<DropDownListEvents<PaymentMethod, MethodOption>>(23);
            dropDown.AddComponentParameter(24, "ValueChange",
                EventCallback.Factory.Create<ChangeEventArgs<PaymentMethod, MethodOption>>(this, OnMethodChanged));
            dropDown.CloseComponent();
            dropDown.OpenComponent<DropDownListFieldSettings>(26);
            dropDown.AddComponentParameter(27, "Text", "Label");
            dropDown.AddComponentParameter(28, "Value", "Method");
            dropDown.CloseComponent();
        }));
        content.CloseComponent();
        content.OpenComponent<FieldError>(30);
        content.AddComponentParameter(31, "For", "Method");
        content.AddComponentParameter(32, "Errors", fieldErrors);
        content.CloseComponent();
        content.CloseElement();

        // Gateway
        content.OpenElement(34, "div");
        content.AddAttribute(35, "class", "gw-field");
        content.AddAttribute(36, ScopeAttribute);
        content.AddMarkupContent(37, "<label " + ScopeAttribute + ">Gateway</label>");
        // Options come from gatewayOptions, so on each render they follow the current linkMethod.
        content.OpenComponent<SfDropDownList<Guid, GatewayOption>>(38);
        content.AddComponentParameter(39, "DataSource", gatewayOptions);
        content.AddComponentParameter(40, "Value", linkGatewayId);
        content.AddComponentParameter(41, "ValueChanged",
            EventCallback.Factory.Create<Guid>(this, value => linkGatewayId = value));
        content.AddComponentParameter(42, "ValueExpression", (Expression<Func<Guid>>)(() => linkGatewayId));
        content.AddAttribute(43, "ChildContent", (RenderFragment)(dropDown =>
        {
            dropDown.OpenComponent<DropDownListFieldSettings>(44);
            dropDown.AddComponentParameter(45, "Text", "Label");
            dropDown.AddComponentParameter(46, "Value", "Id");
            dropDown.CloseComponent();
        }));
        content.CloseComponent();
        content.OpenComponent<FieldError>(48);
        content.AddComponentParameter(49, "For", "GatewayId");
        content.AddComponentParameter(50, "Errors", fieldErrors);
        content.CloseComponent();
        content.CloseElement();

        // Prioridade
        content.OpenElement(52, "div");
        content.AddAttribute(53, "class", "gw-field");
        content.AddAttribute(54, ScopeAttribute);
        content.AddMarkupContent(55, "<label " + ScopeAttribute + ">Prioridade</label>");
        // Min keeps the input at 1 or above, and SaveAsync also clamps the value it sends.
        content.OpenComponent<SfNumericTextBox<int>>(56);
        content.AddComponentParameter(57, "Min", 1);
        content.AddComponentParameter(58, "Format", "n0");
        content.AddComponentParameter(59, "Value", linkPriority);
        content.AddComponentParameter(60, "ValueChanged",
            EventCallback.Factory.Create<int>(this, value => linkPriority = value));
        content.AddComponentParameter(61, "ValueExpression", (Expression<Func<int>>)(() => linkPriority));
        content.CloseComponent();
        content.OpenComponent<FieldError>(63);
        content.AddComponentParameter(64, "For", "Priority");
        content.AddComponentParameter(65, "Errors", fieldErrors);
        content.CloseComponent();
        content.CloseElement();

        content.CloseElement();
    }

    private void BuildFooter(RenderTreeBuilder footer)
    {
        footer.OpenComponent<SfButton>(67);
        footer.AddComponentParameter(68, "CssClass", "e-flat");
        footer.AddComponentParameter(69, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Close));
        footer.AddAttribute(70, "ChildContent", (RenderFragment)(button => button.AddContent(71, "Cancelar")));
        footer.CloseComponent();

        footer.OpenComponent<SfButton>(73);
        footer.AddComponentParameter(74, "CssClass", "e-primary");
        footer.AddComponentParameter(75, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, SaveAsync));
        // Disabled while saving; together with the guard in SaveAsync, this keeps a second click
        // from sending a duplicate request.
        footer.AddComponentParameter(76, "Disabled", isSaving);
        footer.AddAttribute(77, "ChildContent",
            (RenderFragment)(button => button.AddContent(78, isSaving ? "Salvando..." : "Vincular")));
        footer.CloseComponent();
    }

    /// <summary>
    /// Entry point for the parent to show the dialog. StateHasChanged is needed because a call from
    /// outside this component's own event handlers does not trigger a render by itself.
    /// </summary>
    public void Open()
    {
        if (Gateways.Count == 0)
        {
            return;
        }

        fieldErrors = null;
        linkMethod = PaymentMethod.Pix;
        var candidates = GatewayOptionsFor(linkMethod);
        // E.g. if the first gateway in Gateways does not support Pix but the second does, the
        // second is preselected; if none supports Pix, the id stays empty.
        linkGatewayId = candidates.Count > 0 ? candidates[0].Id : Guid.Empty;
        linkPriority = 1;
        visible = true;
        StateHasChanged();
    }

    /// <summary>
    /// Recomputes the candidates for the new method and selects the first, or Guid.Empty when there
    /// are none, so the previous gateway is not kept for a method it may not support.
    /// </summary>
    private void OnMethodChanged(ChangeEventArgs<PaymentMethod, MethodOption> args)
    {
        linkMethod = args.Value;
        var candidates = GatewayOptionsFor(linkMethod);
        linkGatewayId = candidates.Count > 0 ? candidates[0].Id : Guid.Empty;
    }

    /// <summary>
    /// Only hides the dialog; the form values stay until the next Open resets them.
    /// </summary>
    private void Close()
    {
        visible = false;
    }

    private async Task SaveAsync()
    {
        if (isSaving)
        {
            return;
        }

        // Clears errors from an earlier attempt before the new one is checked.
        fieldErrors = null;

        if (linkGatewayId == Guid.Empty)
        {
            Toast.Warning("Selecione um gateway.");
            return;
        }

        isSaving = true;
        try
        {
            // Links are created active; a priority below 1, e.g. 0, is sent as 1.
            var created = await MethodGatewayService.CreateAsync(new CreateMethodGatewayRequest(
                linkMethod, linkGatewayId, Active: true, Priority: linkPriority < 1 ? 1 : linkPriority));

            // On failure the dialog stays open, shows the service's message or a default, and
            // attaches its field errors to the inputs.
            if (!created.Success)
            {
                Toast.Error(created.ErrorMessage ?? "Não foi possível vincular o método.");
                fieldErrors = created.FieldErrors;
                return;
            }

            // The dialog is hidden before the parent is told, and the parent receives the success
            // text.
            Close();
            await OnSaved.InvokeAsync("Método vinculado ao gateway.");
        }
        finally
        {
            // Reset in finally so an exception from the service does not leave the button disabled
            // and the guard stuck.
            isSaving = false;
        }
    }

    /// <summary>
    /// Row shapes for the two dropdowns; their property names must match the Text and Value names
    /// given in DropDownListFieldSettings.
    /// </summary>
    private sealed record MethodOption(PaymentMethod Method, string Label);
    private sealed record GatewayOption(Guid Id, string Label);
}
