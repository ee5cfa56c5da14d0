/*
 * Prints a QR print job either through a browser script or through a printer the user picks,
 * depending on whether any printers are configured in the store. `PrintAsync` needs the embedded
 * picker to have rendered first, since the picker reference is only captured during render.
 */
using RalriVan.Models;
using RalriVan.Services.Printing;
using RalriVan.Services.Notification.Interfaces;
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;

namespace RalriVan.Components.Shared;

public class QrPrinter : ComponentBase
{
    [Inject] IJSRuntime JS { get; set; }
    [Inject] IPrintService PrintService { get; set; }
    [Inject] IPrinterStore PrinterStore { get; set; }
    private PrinterPicker printerPicker;

    /// <summary>
    /// Reads the store on every access, so adding or removing printers changes the path on the next
    /// print.
    /// </summary>
    public bool UsesPrinters => PrinterStore.GetAll().Count > 0;

    public async Task PrintAsync(QrPrintJob job)
    {
        if (!UsesPrinters)
        {
            await JS.InvokeVoidAsync("printQrArea");
            return;
        }

        // For any connection type other than SystemPrinter, the job is sent as a `with` copy whose
        // Title is upper-cased, and `job` itself is left as it is. The print call runs in the
        // picker callback and is not awaited here.
        printerPicker.Open(printer => PrintService.PrintQrToAsync(printer, IsThermal(printer) ? job with { Title = job.Title.ToUpperInvariant() } : job), null);
    }

    private static bool IsThermal(PrinterConfig printer) => printer.ConnectionType != PrinterConnectionType.SystemPrinter;

    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
    {
        #pragma warning disable 1998
        __builder.OpenComponent<PrinterPicker>(0);
        __builder.AddComponentReferenceCapture(1, (__value) => { printerPicker = (PrinterPicker)__value; });
        __builder.CloseComponent();
        #pragma warning restore 1998
    }
    #nullable enable
}
