/*
 * A modal printer chooser. The caller passes a print action, or an order that becomes a
 * PrintOrderToAsync call, plus an optional filter. The dialog then lists the matching printers
 * from IPrinterStore. Clicking a row selects it, and the print button stays disabled until
 * something is selected; with exactly one match, that printer starts selected. ConfirmAsync closes
 * the dialog, runs the stored action with the chosen printer, and turns its (Ok, Error) result
 * into a success or error toast. When no printer matches, Open shows a warning and leaves the
 * dialog closed.
 */
namespace RalriVan.Components.Shared;

using RalriVan.Models;
using RalriVan.Services.Notification.Interfaces;
using RalriVan.Services.Printing;
using RalriVan.Shared.Models.Order;

using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

using Syncfusion.Blazor.Buttons;
using Syncfusion.Blazor.Popups;

/// <summary>
/// The printer choice, asked each time rather than remembered. The thing to print is handed
/// in as an action that receives the chosen printer.
///
/// <para>
/// Nothing prints until the operator confirms. With one printer registered it pre-selects it.
/// </para>
/// </summary>
public class PrinterPicker : ComponentBase
{
    [Inject]
    private IToastService Toast { get; set; } = default!;

    [Inject]
    private IPrinterStore PrinterStore { get; set; } = default!;

    [Inject]
    private IPrintService PrintService { get; set; } = default!;

    /// <summary>Whether the dialog is currently open.</summary>
    public bool IsOpen => this.visible;

    private bool visible;
    /// <summary>
    /// Replaced by each successful Open. After closing, the list, the action and the selection
    /// remain until the next Open overwrites them.
    /// </summary>
    private List<PrinterConfig> choices = new();
    private Func<PrinterConfig, Task<(bool Ok, string? Error)>>? print;
    private PrinterConfig? selected;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<SfDialog>(0);
        builder.AddComponentParameter(1, "IsModal", true);
        builder.AddComponentParameter(2, "ShowCloseIcon", true);
        builder.AddComponentParameter(3, "Header", "Selecione a impressora");
        builder.AddComponentParameter(4, "Width", "min(420px, 94vw)");
        builder.AddComponentParameter(5, "Visible", this.visible);
        builder.AddComponentParameter(6, "VisibleChanged", EventCallback.Factory.Create<bool>(this, value => { this.visible = value; }));
        builder.AddComponentParameter(7, "ChildContent", (RenderFragment)(dialog =>
        {
            dialog.OpenComponent<DialogAnimationSettings>(8);
            dialog.AddComponentParameter(9, "Effect", DialogEffect.None);
            dialog.CloseComponent();
            dialog.AddMarkupContent(10, "\r\n    ");

            dialog.OpenComponent<DialogTemplates>(11);
            dialog.AddComponentParameter(12, "Content", (RenderFragment)(content =>
            {
                content.OpenElement(13, "div");
                content.AddAttribute(14, "class", "printer-pick-list");

                foreach (var p in this.choices)
                {
                    content.OpenElement(16, "button");
                    content.AddAttribute(17, "type", "button");
                    // The selection is compared by Id rather than by reference, so a different
                    // instance with the same Id still highlights.
                    content.AddAttribute(18, "class", "printer-pick-item " + (this.selected?.Id == p.Id ? "selected" : ""));
                    // Each button's handler captures its own p, because a foreach variable is
                    // fresh on every iteration.
                    content.AddAttribute(19, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { this.selected = p; }));

                    content.OpenElement(21, "strong");
                    content.AddContent(23, p.Name);
                    content.CloseElement();
                    content.AddMarkupContent(24, "\r\n                        ");

                    content.OpenElement(25, "span");
                    content.AddContent(27, Describe(p));
                    content.CloseElement();

                    content.CloseElement();
                }

                content.CloseElement();
            }));
            dialog.AddComponentParameter(28, "FooterTemplate", (RenderFragment)(footer =>
            {
                footer.OpenComponent<SfButton>(29);
                footer.AddComponentParameter(30, "CssClass", "e-flat");
                // Cancel only hides the dialog and runs no action.
                footer.AddComponentParameter(31, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { this.visible = false; }));
                footer.AddComponentParameter(32, "ChildContent", (RenderFragment)(label => label.AddContent(33, "Cancelar")));
                footer.CloseComponent();
                footer.AddMarkupContent(34, "\r\n            ");

                footer.OpenComponent<SfButton>(35);
                footer.AddComponentParameter(36, "CssClass", "e-primary");
                footer.AddComponentParameter(37, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, ConfirmAsync));
                footer.AddComponentParameter(38, "Disabled", this.selected is null);
                footer.AddComponentParameter(39, "ChildContent", (RenderFragment)(label => label.AddContent(40, "Imprimir")));
                footer.CloseComponent();
            }));
            dialog.CloseComponent();
        }));
        builder.CloseComponent();
    }

    /// <summary>Opens the dialog to print <paramref name="order"/> on the chosen printer.</summary>
    public void Open(OrderResponse? order)
    {
        // A null order is ignored with no toast, and the dialog stays closed.
        if (order is null)
        {
            return;
        }

        Open(printer => this.PrintService.PrintOrderToAsync(order, printer));
    }

    public void Open(
        Func<PrinterConfig, Task<(bool Ok, string? Error)>> action,
        Func<PrinterConfig, bool>? filter = null)
    {
        // A null filter keeps every registered printer.
        var matches = this.PrinterStore.GetAll().Where(p => filter?.Invoke(p) ?? true).ToList();

        if (matches.Count == 0)
        {
            this.Toast.Warning("Nenhuma impressora cadastrada. Cadastre em Configurações → Impressoras.");
            return;
        }

        this.print = action;
        this.choices = matches;
        // One match is preselected, so the operator can print at once. With three matches nothing
        // is selected, and the print button waits for a click.
        this.selected = matches.Count == 1 ? matches[0] : null;
        this.visible = true;
        // Open is called by the parent, so this forces the re-render that shows the dialog.
        StateHasChanged();
    }

    private async Task ConfirmAsync()
    {
        if (this.print is null || this.selected is null)
        {
            return;
        }

        // The dialog is hidden before the action is awaited, so it closes as soon as printing
        // starts rather than after it ends.
        this.visible = false;
        // Copied to a local so the toast names the printer that was actually used.
        var printer = this.selected;
        // Exceptions thrown by the action are not caught here. Only the returned Ok flag decides
        // which toast appears.
        var (ok, error) = await this.print(printer);

        if (ok)
        {
            this.Toast.Success($"Enviado para {printer.Name}.");
        }
        else
        {
            // A failure with no message falls back to a generic error.
            this.Toast.Error(error ?? "Não foi possível imprimir.");
        }
    }

    private static string Describe(PrinterConfig p) => p.ConnectionType switch
    {
        PrinterConnectionType.Network   => $"Rede {p.Host}:{p.Port}",
        PrinterConnectionType.Bluetooth => "Bluetooth",
        _                               => p.PrinterName ?? "",
    };
}
