/*
 * Shows a modal dialog with a QR code built from caller-supplied text and sends that text to a
 * printer component on demand. Show stores the title, content, caption, logo URL and empty-state
 * message, turns the content into a PNG data URI and opens the dialog. BuildRenderTree draws
 * either the QR area or the empty message, followed by the caller's Actions and a print button. It
 * also renders a QrPrinter after the dialog and keeps a reference to it. PrintAsync sends a
 * QrPrintJob to that reference.
 */
using RalriVan.Services.Printing;
using RalriVan.Utilities;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Syncfusion.Blazor.Buttons;
using Syncfusion.Blazor.Popups;

namespace RalriVan.Components.Shared
{
    /// <summary>
    /// Dialog único para exibir qualquer QR Code do restaurante com botão de imprimir.
    /// O envio do job à impressora ocorre direto no clique do botão.
    /// </summary>
    public class QrCodeDialog : ComponentBase
    {
        /// <summary>
        /// Assigned by the reference capture when QrPrinter renders after the dialog, so it stays
        /// null until the first render; only PrintAsync reads it.
        /// </summary>
        private QrPrinter printer;
        private bool visible;
        private string title = string.Empty;
        /// <summary>
        /// Raw text that Show encodes; image holds the PNG data URI built from it, or null when the
        /// text is blank.
        /// </summary>
        private string content;
        private string caption;
        private string logoUrl;
        private string image;
        private string emptyMessage;

        [Parameter]
        public RenderFragment Actions { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<SfDialog>(0);
            builder.AddComponentParameter(1, "Width", "min(420px, 94vw)");
            builder.AddComponentParameter(2, "IsModal", true);
            builder.AddComponentParameter(3, "ShowCloseIcon", true);
            // Visible is bound two-way: VisibleChanged writes the dialog's own closes back into
            // the field, so the next render passes the current state instead of a stale true.
            builder.AddComponentParameter(4, "Visible", visible);
            builder.AddComponentParameter(5, "VisibleChanged",
                EventCallback.Factory.Create<bool>(this, value => visible = value));
            builder.AddAttribute(6, "ChildContent", (RenderFragment)(dialog =>
            {
                dialog.OpenComponent<DialogTemplates>(7);
                dialog.AddAttribute(8, "Content", (RenderFragment)(body =>
                {
                    // A null image means Show got blank content, so the body shows only
                    // emptyMessage and the print button below is disabled.
                    if (image == null)
                    {
                        body.OpenElement(9, "p");
                        body.AddAttribute(10, "class", "cg-hint");
                        body.AddAttribute(11, "b-ugt82b4axz");
                        body.AddContent(12, emptyMessage);
                        body.CloseElement();
                        return;
                    }

                    body.OpenElement(13, "div");
                    body.AddAttribute(14, "class", "qr-print-area qd-area");
                    body.AddAttribute(15, "b-ugt82b4axz");

                    // The same blank-URL test decides the logo flag sent in the print job, so the
                    // screen and the print show or omit the logo together.
                    if (!string.IsNullOrWhiteSpace(logoUrl))
                    {
                        body.OpenElement(16, "img");
                        body.AddAttribute(17, "class", "qd-logo");
                        body.AddAttribute(18, "src", logoUrl);
                        body.AddAttribute(19, "alt", "Logo");
                        body.AddAttribute(20, "b-ugt82b4axz");
                        body.CloseElement();
                    }

                    body.OpenElement(21, "h3");
                    body.AddAttribute(22, "b-ugt82b4axz");
                    body.AddContent(23, title);
                    body.CloseElement();
                    body.AddMarkupContent(24, "\r\n                    ");
                    body.OpenElement(25, "img");
                    body.AddAttribute(26, "class", "qd-qr");
                    body.AddAttribute(27, "src", image);
                    body.AddAttribute(28, "alt", "QR Code " + title);
                    body.AddAttribute(29, "b-ugt82b4axz");
                    body.CloseElement();

                    if (!string.IsNullOrWhiteSpace(caption))
                    {
                        body.OpenElement(30, "p");
                        body.AddAttribute(31, "b-ugt82b4axz");
                        body.AddContent(32, caption);
                        body.CloseElement();
                    }

                    body.CloseElement();
                }));
                dialog.AddAttribute(33, "FooterTemplate", (RenderFragment)(footer =>
                {
                    // The caller's Actions fragment goes before the print button in the footer.
                    footer.AddContent(34, Actions);
                    footer.AddMarkupContent(35, "\r\n            ");
                    footer.OpenComponent<SfButton>(36);
                    footer.AddComponentParameter(37, "CssClass", "e-primary");
                    footer.AddComponentParameter(38, "OnClick",
                        EventCallback.Factory.Create<MouseEventArgs>(this, PrintAsync));
                    // With no QR image the button is disabled, so PrintAsync is only reachable
                    // after Show received non-blank content.
                    footer.AddComponentParameter(39, "Disabled", image == null);
                    footer.AddAttribute(40, "ChildContent",
                        (RenderFragment)(label => label.AddContent(41, "Imprimir")));
                    footer.CloseComponent();
                }));
                dialog.CloseComponent();
            }));
            builder.CloseComponent();
            builder.AddMarkupContent(42, "\r\n\r\n");
            builder.OpenComponent<QrPrinter>(43);
            builder.AddComponentReferenceCapture(44, value => printer = (QrPrinter)value);
            builder.CloseComponent();
        }

        public void Show(
            string title,
            string content,
            string emptyMessage = null,
            string caption = null,
            string logoUrl = null)
        {
            this.title = title;
            this.content = content;
            this.emptyMessage = emptyMessage;
            this.caption = caption;
            this.logoUrl = logoUrl;
            // For example, Show("Mesa 5", "   ") leaves image null and shows emptyMessage, while
            // any non-blank content is encoded into a data URI.
            image = string.IsNullOrWhiteSpace(content) ? null : QrCodeHelper.ToPngDataUri(content, 10);
            visible = true;
            // Show is called from outside this component's event handlers, so a render has to be
            // requested explicitly.
            StateHasChanged();
        }

        private async System.Threading.Tasks.Task PrintAsync()
        {
            if (content == null) return;

            // When the printer reports UsesPrinters, the dialog is hidden before the job is
            // awaited; otherwise it stays open while printing.
            if (printer.UsesPrinters)
                visible = false;

            await printer.PrintAsync(new QrPrintJob(
                title, content, caption, !string.IsNullOrWhiteSpace(logoUrl)));
        }
    }
}
