/*
 * Produces receipts and QR sheets in two forms: as A4 HTML strings, or printed directly on a named
 * Windows printer through PrintDocument. Both print methods run on the thread pool and check the
 * printer name and its validity first. They report the outcome as an (Ok, Error) tuple and never
 * throw. Receipt printing can span several pages, because the page handler keeps a line index that
 * survives between PrintPage calls. A QR job always fills exactly one page.
 */
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Printing;
using RalriVan.Utilities;
using Font = System.Drawing.Font;
using Image = System.Drawing.Image;

namespace RalriVan.Services.Printing;

/// <summary>
/// Impressão pela impressora do SISTEMA (Windows) — <see cref="PrintDocument"/> + gerenciamento de
/// spool do próprio Windows. O corpo do recibo sai em fonte monoespaçada, quebrando página quando
/// o papel acaba.
/// </summary>
public static class SystemPrinterHelper
{
    /// <summary>
    /// Mesmo texto/paginação da impressão em fonte monoespaçada, serializado como página HTML.
    /// </summary>
    public static string BuildHtml(IReadOnlyList<ReceiptLine> lines, int columns)
    {
        // The .r container is `columns` ch wide, so columns = 40 gives a 40-character-wide block.
        // white-space:pre keeps the receipt's spacing exactly as given.
        var html = new System.Text.StringBuilder();
        html.Append("<!doctype html><html><head><meta charset=\"utf-8\"><style>")
            .Append("@page{size:A4;margin:12mm}")
            .Append("body{margin:0;color:#000;font-family:monospace;font-size:10pt}")
            .Append($".r{{width:{columns}ch}}")
            .Append(".l{white-space:pre;line-height:1.25}.b{font-weight:bold}.g{font-size:15pt;font-weight:bold}.c{text-align:center}")
            .Append("</style></head><body><div class=\"r\">");
        foreach (var line in lines)
        {
            // Classes combine per flag. For example, a bold, centered line gets "l b c".
            var cls = "l" + (line.Bold ? " b" : "") + (line.Large ? " g" : "") + (line.Center ? " c" : "");
            html.Append("<div class=\"").Append(cls).Append("\">")
                .Append(line.Text.Length == 0 ? "&nbsp;" : System.Net.WebUtility.HtmlEncode(line.Text))
                .Append("</div>");
        }
        html.Append("</div></body></html>");
        return html.ToString();
    }

    public static string BuildQrHtml(QrPrintJob job)
    {
        // Embeds the QR as a PNG data URI built with the same scale argument (10) that
        // PrintQrAsync uses. The caption paragraph is left out when the caption is blank.
        return "<!doctype html><html><head><meta charset=\"utf-8\"><style>"
            + "@page{size:A4;margin:20mm}body{margin:0;color:#000;font-family:Arial,sans-serif;text-align:center}"
            + "h1{font-size:28pt;margin:0 0 8mm}img{width:110mm;height:110mm;image-rendering:pixelated}"
            + "p{font-size:14pt;margin:8mm 0 0}</style></head><body><h1>"
            + System.Net.WebUtility.HtmlEncode(job.Title)
            + "</h1><img src=\"" + QrCodeHelper.ToPngDataUri(job.Content, 10) + "\" alt=\"\" />"
            + (string.IsNullOrWhiteSpace(job.Caption) ? "" : "<p>" + System.Net.WebUtility.HtmlEncode(job.Caption) + "</p>")
            + "</body></html>";
    }

    // PrintDocument/GDI+ são Windows-only — Task.Run aqui dentro para não depender do guard
    // [SupportedOSPlatform] que o lambda herdaria do contexto na plataforma-alvo net10.0.
    public static Task<(bool Ok, string? Error)> PrintAsync(string? printerName, IReadOnlyList<ReceiptLine> lines, int columns, string documentName)
    {
        return Task.Run(() =>
        {
            // A missing printer name fails without creating a PrintDocument.
            if (string.IsNullOrWhiteSpace(printerName))
                return (false, "Impressora do Windows não configurada.");

            try
            {
                using var doc = new PrintDocument();
                doc.PrinterSettings.PrinterName = printerName;
                if (!doc.PrinterSettings.IsValid)
                    return (false, "Impressora '" + printerName + "' não encontrada no Windows.");
                doc.DocumentName = documentName; // identifica o trabalho na fila do Windows
                doc.PrintController = new StandardPrintController(); // não exige a janela do Windows
                using var font = new Font("Consolas", 9f);
                using var bold = new Font("Consolas", 9f, FontStyle.Bold);
                using var large = new Font("Consolas", 14f, FontStyle.Bold);
                // Works on a clone, which the using statement disposes, so the NoWrap flag is set
                // only on this copy.
                using var format = (StringFormat)StringFormat.GenericTypographic.Clone();
                format.FormatFlags |= StringFormatFlags.NoWrap; // corta o que extrapolar o papel (nunca quebra layout)

                // Captured outside the handler, so each PrintPage call resumes at the first line
                // not yet drawn.
                var idx = 0;
                doc.PrintPage += (_, e) =>
                {
                    var g = e.Graphics!;
                    var left = e.MarginBounds.Left;
                    float y = e.MarginBounds.Top;
                    // Width of `columns` zero characters, which is the full receipt width in the
                    // regular font. It is the reference used to center lines.
                    var charWidth = g.MeasureString(new string('0', columns), font, int.MaxValue, format).Width;

                    while (idx < lines.Count)
                    {
                        var line = lines[idx];
                        var useFont = line.Large ? large : line.Bold ? bold : font;
                        var height = useFont.GetHeight(g);
                        if (y + height > e.MarginBounds.Bottom)
                        {
                            // Returning without incrementing idx means the line that did not fit
                            // is drawn first on the next page.
                            if (y > e.MarginBounds.Top)
                            {
                                e.HasMorePages = true; // página cheia: continua na próxima página
                                return;
                            }
                            // A linha não cabe nem numa página vazia: imprime o que couber e segue —
                            // pedir folhas novas nunca a faria caber.
                        }
                        var x = (float)left;
                        if (line.Center)
                        {
                            var measured = g.MeasureString(line.Text, useFont, int.MaxValue, format);
                            // Centers against the receipt width, not the page. For example,
                            // receipt width 280 and text width 100 give x = left + 90. Text wider
                            // than the receipt starts at the left margin.
                            x += Math.Max(0f, (charWidth - measured.Width) / 2f);
                        }
                        g.DrawString(line.Text, useFont, Brushes.Black, x, y, format);
                        y += height;
                        idx++;
                    }
                    // Reached only after every line is drawn, which ends the print job.
                    e.HasMorePages = false;
                };
                doc.Print();
                // The cast gives null a type so this return matches the tuple type of the earlier
                // returns. Ok only means Print returned without an exception.
                return (true, (string?)null);
            }
            catch (Exception ex)
            {
                // Any exception, including from page rendering, becomes an error text and never
                // propagates.
                return (false, ErrorText.OfPrinter(ex));
            }
        });
    }

    public static Task<(bool Ok, string? Error)> PrintQrAsync(string? printerName, QrPrintJob job, string documentName)
    {
        return Task.Run(() =>
        {
            if (string.IsNullOrWhiteSpace(printerName))
                return (false, "Impressora do Windows não configurada.");

            try
            {
                using var doc = new PrintDocument();
                doc.PrinterSettings.PrinterName = printerName;
                if (!doc.PrinterSettings.IsValid)
                    return (false, "Impressora '" + printerName + "' não encontrada no Windows.");
                doc.DocumentName = documentName;
                doc.PrintController = new StandardPrintController();
                // The QR PNG is decoded into an Image once, before printing. Its stream must stay
                // open for as long as the image is used, so both are disposed only after Print
                // returns.
                using var qrStream = new MemoryStream(QrCodeHelper.ToPng(job.Content, 10));
                using var qr = Image.FromStream(qrStream);
                using var titleFont = new Font("Arial", 28f, FontStyle.Bold);
                using var captionFont = new Font("Arial", 14f, FontStyle.Regular);
                using var center = new StringFormat { Alignment = StringAlignment.Center };
                doc.PrintPage += (_, e) =>
                {
                    var g = e.Graphics!;
                    var rect = e.MarginBounds;
                    float y = rect.Top;
                    g.DrawString(job.Title, titleFont, Brushes.Black, new RectangleF(rect.Left, y, rect.Width, rect.Height), center);
                    // The next element starts below the measured height of the title, wrapped to
                    // the margin width, plus a 30-unit gap.
                    y += g.MeasureString(job.Title, titleFont, rect.Width, center).Height + 30f;
                    // The QR is a square no wider than the margins or 430 units, centered
                    // horizontally.
                    var side = Math.Min(rect.Width, 430f);
                    // Nearest-neighbor scaling keeps the QR modules sharp-edged, matching
                    // image-rendering:pixelated in BuildQrHtml.
                    g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.NearestNeighbor;
                    g.DrawImage(qr, rect.Left + (rect.Width - side) / 2f, y, side, side);
                    y += side + 30f;
                    if (!string.IsNullOrWhiteSpace(job.Caption))
                        g.DrawString(job.Caption, captionFont, Brushes.Black, new RectangleF(rect.Left, y, rect.Width, rect.Bottom - y), center);
                    e.HasMorePages = false;
                };
                doc.Print();
                return (true, (string?)null);
            }
            catch (Exception ex)
            {
                return (false, ErrorText.OfPrinter(ex));
            }
        });
    }
}
