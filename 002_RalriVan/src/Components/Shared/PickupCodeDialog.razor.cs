/*
 * A modal dialog where the operator types the pickup code a delivery driver gives, sends it to
 * IIFoodApiService for checking, and raises OnValidated only when the API confirms it. The parent
 * calls Open with an order id, which resets the code, the error and the busy state before showing
 * the dialog. ValidateAsync handles two failures differently. A failed call shows the API's error
 * or a generic message. A successful call that reports a wrong code shows a do-not-deliver
 * warning. In both cases the dialog stays open for another try. The busy flag disables the text
 * box and both buttons while a request is in flight.
 */
namespace RalriVan.Components.Shared;

using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

using Syncfusion.Blazor.Buttons;
using Syncfusion.Blazor.Inputs;
using Syncfusion.Blazor.Popups;

using RalriVan.Services.IFood.Interfaces;
using RalriVan.Services.Notification.Interfaces;

/// <summary>
/// The pickup code the iFood driver gives before the order is handed over. The code is
/// checked by the API rather than compared locally.
/// </summary>
public class PickupCodeDialog : ComponentBase
{
    [Parameter]
    public EventCallback OnValidated { get; set; }

    [Inject]
    private IIFoodApiService IFoodApi { get; set; } = default!;

    [Inject]
    private IToastService Toast { get; set; } = default!;

    private bool visible;
    private bool busy;
    private string? code;
    private string? error;
    /// <summary>
    /// Target of the next validation. It is set by Open and kept until the next Open, so retries
    /// after an error go to the same order.
    /// </summary>
    private Guid orderId;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<SfDialog>(0);
        builder.AddComponentParameter(1, "Header", "Código de coleta");
        builder.AddComponentParameter(2, "IsModal", true);
        builder.AddComponentParameter(3, "ShowCloseIcon", true);
        builder.AddComponentParameter(4, "Width", "340px");
        builder.AddComponentParameter(5, "Visible", this.visible);
        // Keeps visible in step when the dialog hides itself, for example through its close icon.
        builder.AddComponentParameter(6, "VisibleChanged", EventCallback.Factory.Create<bool>(this, value => { this.visible = value; }));
        builder.AddComponentParameter(7, "ChildContent", (RenderFragment)(dialog =>
        {
            dialog.OpenComponent<DialogAnimationSettings>(8);
            dialog.AddComponentParameter(9, "Effect", DialogEffect.None);
            dialog.CloseComponent();
            dialog.AddMarkupContent(10, "\n    ");

            dialog.OpenComponent<DialogTemplates>(11);
            dialog.AddComponentParameter(12, "Content", (RenderFragment)(content =>
            {
                content.OpenElement(13, "div");
                content.AddAttribute(14, "class", "pc-body");
                content.AddMarkupContent(16, "<span class=\"pc-label\">Código informado pelo entregador iFood</span>\n                ");

                content.OpenComponent<SfTextBox>(17);
                content.AddComponentParameter(18, "Value", this.code);
                // Input fires on each keystroke, so code stays current and the Validate button's
                // disabled state updates while the user types.
                content.AddComponentParameter(19, "Input", EventCallback.Factory.Create<Syncfusion.Blazor.Inputs.InputEventArgs>(this, e => { this.code = e.Value; }));
                content.AddComponentParameter(20, "Placeholder", "Código");
                content.AddComponentParameter(21, "Enabled", !this.busy);
                content.CloseComponent();

                if (!string.IsNullOrEmpty(this.error))
                {
                    content.OpenElement(22, "p");
                    content.AddAttribute(23, "class", "pc-error");
                    content.AddContent(25, this.error);
                    content.CloseElement();
                }

                content.CloseElement();
            }));
            dialog.AddComponentParameter(26, "FooterTemplate", (RenderFragment)(footer =>
            {
                footer.OpenComponent<SfButton>(27);
                footer.AddComponentParameter(28, "CssClass", "e-flat");
                footer.AddComponentParameter(29, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Close));
                footer.AddComponentParameter(30, "Disabled", this.busy);
                footer.AddComponentParameter(31, "ChildContent", (RenderFragment)(label => label.AddContent(32, "Voltar")));
                footer.CloseComponent();
                footer.AddMarkupContent(33, "\n            ");

                footer.OpenComponent<SfButton>(34);
                footer.AddComponentParameter(35, "CssClass", "e-primary");
                footer.AddComponentParameter(36, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, ValidateAsync));
                // A whitespace-only code such as "   " keeps Validate disabled. ValidateAsync
                // repeats this check.
                footer.AddComponentParameter(37, "Disabled", this.busy || string.IsNullOrWhiteSpace(this.code));
                footer.AddComponentParameter(38, "ChildContent", (RenderFragment)(label => label.AddContent(39, this.busy ? "Validando…" : "Validar")));
                footer.CloseComponent();
            }));
            dialog.CloseComponent();
        }));
        builder.CloseComponent();
    }

    /// <summary>Shows the dialog for <paramref name="targetOrderId"/>'s pending code.</summary>
    public void Open(Guid targetOrderId)
    {
        this.orderId = targetOrderId;
        this.code = null;
        this.error = null;
        this.busy = false;
        this.visible = true;
        // Needed because Open is called by the parent, not by an event of this component, so
        // nothing else would trigger a re-render here.
        StateHasChanged();
    }

    private void Close()
    {
        // Only hides the dialog. The code and the error stay until the next Open resets them.
        this.visible = false;
    }

    private async Task ValidateAsync()
    {
        // Repeats the button's disabled rule, so a click arriving while a request is pending does
        // not start a second validation.
        if (this.busy || string.IsNullOrWhiteSpace(this.code))
        {
            return;
        }

        this.busy = true;
        this.error = null;
        try
        {
            // The code is trimmed before sending, so " 1234 " goes to the API as "1234".
            var result = await IFoodApi.ValidatePickupCodeAsync(this.orderId, this.code.Trim());

            if (!result.Success)
            {
                this.error = result.ErrorMessage ?? "Não foi possível validar o código.";
                return;
            }

            // Wrong code is a normal answer, not a failure of the call.
            if (!result.Data)
            {
                // The dialog stays open with this message, and OnValidated is not raised.
                this.error = "Código não confere. Não entregue o pedido.";
                return;
            }

            // The dialog is hidden and the success toast shown before OnValidated runs, so the
            // parent's handler works with the dialog already closed.
            this.visible = false;
            this.Toast.Success("Código de coleta confirmado.");
            await OnValidated.InvokeAsync();
        }
        finally
        {
            // Resets busy on every path, including the early returns. Exceptions from the API call
            // are not caught here and propagate to the click handler.
            this.busy = false;
        }
    }
}
