/*
 * Shows a modal dialog where the user edits a free-text note for one order item, then returns the
 * result through the OnSave callback. A parent calls Open with the item name and its current note,
 * which fills the fields and shows the dialog. The render tree binds the text box to the note and
 * the dialog's visibility to the visible flag. Saving sends the trimmed note, or null when it is
 * blank, and hides the dialog; cancelling only hides it.
 */
using System;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Syncfusion.Blazor.Buttons;
using Syncfusion.Blazor.Inputs;
using Syncfusion.Blazor.Popups;

namespace RalriVan.Components.Shared;

public class OrderItemObservation : ComponentBase
{
    /// <summary>
    /// Kept in step with the dialog through VisibleChanged, so closing with the icon is remembered
    /// and a later render does not reopen the dialog.
    /// </summary>
    private bool visible;
    private string? productName;
    private string? text;

    [Parameter]
    public EventCallback<string?> OnSave { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<SfDialog>(0);
        builder.AddComponentParameter(1, "Header", "Observação do item");
        builder.AddComponentParameter(2, "IsModal", true);
        builder.AddComponentParameter(3, "ShowCloseIcon", true);
        builder.AddComponentParameter(4, "Width", "380px");
        builder.AddComponentParameter(5, "Visible", visible);
        // Without this handler, closing by the icon would leave visible true and the next render
        // would pass true back, showing the dialog again.
        builder.AddComponentParameter(6, "VisibleChanged",
            EventCallback.Factory.Create<bool>(this, (bool value) => { visible = value; }));
        builder.AddAttribute(7, "ChildContent", (RenderFragment)(dialog =>
        {
            dialog.OpenComponent<DialogTemplates>(8);
            dialog.AddAttribute(9, "Content", (RenderFragment)(content =>
            {
                content.OpenElement(10, "div");
                content.AddAttribute(11, "class", "form-group");
                content.OpenElement(13, "label");
                content.AddContent(15, productName);
                content.CloseElement();
                content.AddMarkupContent(16, " ");
                content.OpenComponent<SfTextBox>(17);
                content.AddComponentParameter(18, "Multiline", true);
                content.AddComponentParameter(19, "Placeholder", "Ex.: sem cebola");
                content.AddComponentParameter(20, "Value", text);
                content.AddComponentParameter(21, "ValueChanged",
                    EventCallback.Factory.Create<string>(this, (string value) => { text = value; }));
                content.AddComponentParameter(22, "ValueExpression", (Expression<Func<string?>>)(() => text));
                content.CloseComponent();
                content.CloseElement();
            }));
            dialog.AddAttribute(23, "FooterTemplate", (RenderFragment)(footer =>
            {
                footer.OpenComponent<SfButton>(24);
                footer.AddComponentParameter(25, "CssClass", "e-flat");
                footer.AddComponentParameter(26, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Close));
                footer.AddAttribute(27, "ChildContent", (RenderFragment)(label => label.AddContent(28, "Cancelar")));
                footer.CloseComponent();
                footer.AddMarkupContent(29, " ");
                footer.OpenComponent<SfButton>(30);
                footer.AddComponentParameter(31, "CssClass", "e-primary");
                footer.AddComponentParameter(32, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, SaveAsync));
                footer.AddAttribute(33, "ChildContent", (RenderFragment)(label => label.AddContent(34, "Salvar")));
                footer.CloseComponent();
            }));
            dialog.CloseComponent();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// The parent calls this directly instead of passing parameters, so the component must request
    /// its own render to show the dialog.
    /// </summary>
    public void Open(string? itemName, string? observation)
    {
        productName = itemName;
        text = observation;
        visible = true;
        StateHasChanged();
    }

    /// <summary>
    /// The note is left as typed; the next Open replaces it.
    /// </summary>
    private void Close()
    {
        visible = false;
    }

    private async Task SaveAsync()
    {
        // A note of "  sem cebola " is sent as "sem cebola", and a blank or null note is sent as
        // null. The dialog is hidden only after the parent's handler finishes, so it stays open if
        // that handler throws.
        await OnSave.InvokeAsync(string.IsNullOrWhiteSpace(text) ? null : text.Trim());
        visible = false;
    }
}
