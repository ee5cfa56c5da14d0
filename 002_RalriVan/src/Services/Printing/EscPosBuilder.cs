/*
 * Turns receipt lines or a QR print job into one ESC/POS byte array for a thermal printer. Encode
 * emits alignment, bold and double-size commands only when a line's style changes. EncodeQr
 * centers an optional 1-bit logo, a large title, a QR raster and a caption. Both begin with the
 * init command and end with feed-and-cut, and all text passes through Ascii so only 7-bit
 * characters are sent.
 */
using System.Drawing.Imaging;
using System.Text;
using RalriVan.Shared.Models.Company;
using QRCoder;

namespace RalriVan.Services.Printing;

/// <summary>
/// Converte as linhas do cupom em bytes ESC/POS, o protocolo da maioria das impressoras térmicas.
/// Montado à mão (texto + negrito + tamanho + alinhamento + corte) para não depender de biblioteca.
/// </summary>
public static class EscPosBuilder
{
    private static readonly byte[] Init = [0x1B, 0x40];
    private static readonly byte[] AlignLeft = [0x1B, 0x61, 0x00];
    private static readonly byte[] AlignCenter = [0x1B, 0x61, 0x01];
    private static readonly byte[] BoldOn = [0x1B, 0x45, 0x01];
    private static readonly byte[] BoldOff = [0x1B, 0x45, 0x00];
    // GS ! 0x11 = altura e largura dobradas
    private static readonly byte[] DoubleOn = [0x1D, 0x21, 0x11];
    private static readonly byte[] DoubleOff = [0x1D, 0x21, 0x00];
    // 3 feeds para sair da janela da cutter, 1 corte parcial
    private static readonly byte[] FeedAndCut = [0x0A, 0x0A, 0x0A, 0x1D, 0x56, 0x01];

    public static byte[] Encode(IReadOnlyList<ReceiptLine> lines)
    {
        var buf = new List<byte>(2048);
        buf.AddRange(Init);

        // These start false because Init has just reset the printer. A bold line between two plain
        // ones adds BoldOn before it and BoldOff before the next, while a run of lines in the same
        // style adds no commands.
        bool center = false, bold = false, large = false;
        foreach (var l in lines)
        {
            if (l.Center != center) { buf.AddRange(l.Center ? AlignCenter : AlignLeft); center = l.Center; }
            if (l.Bold != bold) { buf.AddRange(l.Bold ? BoldOn : BoldOff); bold = l.Bold; }
            if (l.Large != large) { buf.AddRange(l.Large ? DoubleOn : DoubleOff); large = l.Large; }
            buf.AddRange(Encoding.ASCII.GetBytes(Ascii(l.Text)));
            buf.Add(0x0A);
        }

        // Styles still on after the last line are switched off before the cut.
        if (large) buf.AddRange(DoubleOff);
        if (bold) buf.AddRange(BoldOff);
        if (center) buf.AddRange(AlignLeft);

        buf.AddRange(FeedAndCut);
        return buf.ToArray();
    }

    /// <summary>QR grande centralizado com título e descrição, precedido, quando há, da logo da empresa
    /// (imagem no formato térmico 1-bit, com larguras de 8 dots).</summary>
    public static byte[] EncodeQr(QrPrintJob job, int columns, ThermalImageResponse? logo = null)
    {
        var buf = new List<byte>(1024);
        buf.AddRange(Init);
        buf.AddRange(AlignCenter);

        if (logo is not null)
        {
            // Width goes in bytes, so a 192-dot logo gives 24 bytes per row, and the decoded data
            // must hold Width/8 × Height bytes.
            AddRaster(buf, logo.Width / 8, logo.Height, Convert.FromBase64String(logo.Data));
            buf.Add(0x0A);
        }

        buf.AddRange(DoubleOn);
        buf.AddRange(Encoding.ASCII.GetBytes(Ascii(job.Title)));
        buf.Add(0x0A);
        buf.AddRange(DoubleOff);
        // respiro entre título e QR
        buf.Add(0x0A);
        AddQr(buf, job.Content, columns);
        if (!string.IsNullOrWhiteSpace(job.Caption))
        {
            buf.Add(0x0A);
            buf.AddRange(Encoding.ASCII.GetBytes(Ascii(job.Caption)));
            buf.Add(0x0A);
        }
        buf.AddRange(AlignLeft);
        buf.AddRange(FeedAndCut);
        return buf.ToArray();
    }

    private static void AddQr(List<byte> buf, string content, int columns)
    {
        using var gen = new QRCoder.QRCodeGenerator();
        using var data = gen.CreateQrCode(content, QRCoder.QRCodeGenerator.ECCLevel.Q);
        var matrix = data.ModuleMatrix;
        int n = matrix.Count;
        // The target size is 400 dots for 42 or more columns, otherwise 280, and each module is
        // scaled by a whole factor px of at least 1. For example, a 29-module matrix at 48 columns
        // gives px = 13, width = 377 dots and widthBytes = 48.
        int target = columns >= 42 ? 400 : 280;
        int px = Math.Max(1, target / n);
        int width = n * px;
        int widthBytes = (width + 7) / 8;
        // The bitmap is square, starts zeroed and is packed most significant bit first, so dot x
        // sets byte x/8 under mask 0x80 >> (x % 8).
        var bits = new byte[widthBytes * width];
        for (int y = 0; y < width; y++)
        {
            var row = matrix[y / px];
            for (int x = 0; x < width; x++)
            {
                if (row[x / px])
                    bits[y * widthBytes + x / 8] |= (byte)(0x80 >> (x % 8));
            }
        }

        AddRaster(buf, widthBytes, width, bits);
    }

    /// <summary>GS v 0 — imagem raster 1-bit, em bandas para atender impressoras mais simples.</summary>
    private static void AddRaster(List<byte> buf, int widthBytes, int heightDots, byte[] bits)
    {
        // Rows go out in raster commands of at most 24 rows, each header carrying widthBytes and
        // the row count as little-endian 16-bit values. A 377-row QR becomes 15 bands of 24 rows
        // and one of 17.
        const int band = 24;
        for (int y = 0; y < heightDots; y += band)
        {
            int rows = Math.Min(band, heightDots - y);
            buf.AddRange(new byte[] { 0x1D, 0x76, 0x30, 0, (byte)(widthBytes & 0xFF), (byte)(widthBytes >> 8), (byte)(rows & 0xFF), (byte)(rows >> 8) });
            buf.AddRange(bits.AsSpan(y * widthBytes, rows * widthBytes).ToArray());
        }
    }

    private static string Ascii(string? text)
    {
        if (string.IsNullOrEmpty(text)) return "";

        // Decompor acentos (NFD + Mn) e descartar o resto que não for ASCII.
        var nfd = text.Normalize(NormalizationForm.FormD);
        var sb = new StringBuilder(nfd.Length);
        foreach (var ch in nfd)
        {
            var cat = System.Globalization.CharUnicodeInfo.GetUnicodeCategory(ch);
            if (cat == System.Globalization.UnicodeCategory.NonSpacingMark) continue; // acento combinante
            // Tab, newline and carriage return become a space, and other control characters are
            // dropped.
            if (char.IsControl(ch))
            {
                if (ch is '\t' or '\n' or '\r') sb.Append(' ');
                continue;
            }
            // Typographic marks map to ASCII look-alikes, so “Pedido — 12º” prints as "Pedido -
            // 12o".
            switch (ch)
            {
                case '·': case '–': case '—': sb.Append('-'); continue;
                case '“': case '”': sb.Append('"'); continue;
                case '‘': case '’': sb.Append('\''); continue;
                case '…': sb.Append('.'); continue;
                case '°': case 'º': sb.Append('o'); continue;
                case 'ª': sb.Append('a'); continue;
                case '\u00A0': sb.Append(' '); continue;
            }
            if (ch <= 127) sb.Append(ch); // só ASCII sobra
        }
        return sb.ToString().Normalize(NormalizationForm.FormC);
    }
}
