// Stand-in for the backend API, written for RalriVan: the PDFs of the reports (a small PDF writer:
// lines of text in columns, one font, A4 pages).
using System.Globalization;
using System.Text;

namespace DegustApi.Reports;

/// <summary>
/// A report as a real PDF 1.4 file: a title, a subtitle, headings and rows whose cells sit in
/// columns (the first cell twice as wide as the others). Helvetica, one of the fonts every PDF
/// reader has, in WinAnsiEncoding, so Portuguese letters print as they are; a character outside
/// that encoding prints as "?". A page that fills up continues on a new one.
/// </summary>
public sealed class PdfReport(string title, string subtitle)
{
    private const double Width = 595, Height = 842, Margin = 48, LineHeight = 15;
    private const double TextSize = 9.5, HeadingSize = 12, TitleSize = 16;

    private readonly List<StringBuilder> _pages = [];
    private double _y;

    public static readonly CultureInfo Brazil = RalriVan.Shared.Rules.BrazilCulture.Value;

    public static string Money(decimal value) => "R$ " + value.ToString("N2", Brazil);

    public PdfReport Heading(string text)
    {
        // With room for the heading and a few rows below it.
        Space(LineHeight * 5);
        _y -= LineHeight * 0.6;
        Text(Margin, _y, HeadingSize, text);
        _y -= LineHeight * 1.6;
        return this;
    }

    /// <summary>One line; a cell that does not fit its column is cut short.</summary>
    public PdfReport Row(params string?[] cells)
    {
        Space(LineHeight);
        var share = (Width - 2 * Margin) / (cells.Length + 1);
        var x = Margin;
        for (var i = 0; i < cells.Length; i++)
        {
            // The last cell may run into the right margin.
            var column = i == cells.Length - 1 ? Width - Margin / 3 - x : i == 0 ? 2 * share : share;
            Text(x, _y, TextSize, Fit(cells[i] ?? "", column - 4));
            x += column;
        }
        _y -= LineHeight;
        return this;
    }

    public PdfReport Note(string text) => Row(text);

    public byte[] Build()
    {
        if (_pages.Count == 0)
            Space(LineHeight);

        var objects = new List<string>
        {
            "<< /Type /Catalog /Pages 2 0 R >>",
            "",
            "<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica /Encoding /WinAnsiEncoding >>",
        };
        var kids = new List<string>();
        for (var i = 0; i < _pages.Count; i++)
        {
            var content = _pages[i].ToString();
            objects.Add($"<< /Length {Latin(content).Length} >>\nstream\n{content}\nendstream");
            objects.Add($"<< /Type /Page /Parent 2 0 R /MediaBox [0 0 {Width} {Height}] /Resources << /Font << /F1 3 0 R >> >> /Contents {objects.Count} 0 R >>");
            kids.Add($"{objects.Count} 0 R");
        }
        objects[1] = $"<< /Type /Pages /Kids [{string.Join(" ", kids)}] /Count {kids.Count} >>";
        objects.Add($"<< /Title ({Escape(title)}) /Producer (DegustApi) >>");

        using var file = new MemoryStream();
        void Write(string s) => file.Write(Latin(s));
        Write("%PDF-1.4\n%\u00e2\u00e3\u00cf\u00d3\n");
        var offsets = new List<long>();
        for (var i = 0; i < objects.Count; i++)
        {
            offsets.Add(file.Position);
            Write($"{i + 1} 0 obj\n{objects[i]}\nendobj\n");
        }
        var xref = file.Position;
        Write($"xref\n0 {objects.Count + 1}\n0000000000 65535 f \n");
        foreach (var offset in offsets)
            Write($"{offset:D10} 00000 n \n");
        Write($"trailer\n<< /Size {objects.Count + 1} /Root 1 0 R /Info {objects.Count} 0 R >>\nstartxref\n{xref}\n%%EOF\n");
        return file.ToArray();
    }

    /// <summary>Starts a page (with the title on top) when the next <paramref name="needed"/> points do not fit.</summary>
    private void Space(double needed)
    {
        if (_pages.Count > 0 && _y - needed >= Margin)
            return;
        _pages.Add(new StringBuilder());
        _y = Height - Margin - TitleSize;
        Text(Margin, _y, TitleSize, title);
        _y -= LineHeight * 1.3;
        Text(Margin, _y, TextSize, subtitle + (_pages.Count > 1 ? $" · página {_pages.Count}" : ""));
        _y -= LineHeight * 1.8;
    }

    private void Text(double x, double y, double size, string text) =>
        _pages[^1].Append(FormattableString.Invariant($"BT /F1 {size} Tf {x:0.##} {y:0.##} Td ({Escape(text)}) Tj ET\n"));

    /// <summary>Keeps what fits the column, by Helvetica's rough widths (capitals and digits wide, marks narrow).</summary>
    private static string Fit(string text, double width)
    {
        static double Em(char c) => char.IsUpper(c) || char.IsDigit(c) ? 0.62 : c is ' ' or '.' or ',' or ':' or '/' or 'i' or 'l' or 'j' or 't' or 'f' ? 0.3 : 0.53;
        var used = 0.0;
        for (var i = 0; i < text.Length; i++)
        {
            used += Em(text[i]) * TextSize;
            if (used > width)
                return text[..Math.Max(0, i - 1)] + "…";
        }
        return text;
    }

    private static string Escape(string text) =>
        text.Replace("\\", "\\\\").Replace("(", "\\(").Replace(")", "\\)").Replace("\r", "").Replace("\n", " ");

    /// <summary>The text as WinAnsiEncoding bytes: Latin-1 plus the few typographic marks it adds.</summary>
    private static byte[] Latin(string text)
    {
        var bytes = new byte[text.Length];
        for (var i = 0; i < text.Length; i++)
            bytes[i] = text[i] switch
            {
                < '\u0100' and var c => (byte)c,
                '\u2014' => 0x97,
                '\u2013' => 0x96,
                '\u2026' => 0x85,
                '\u2022' => 0x95,
                '\u20ac' => 0x80,
                '\u2018' => 0x91,
                '\u2019' => 0x92,
                '\u201c' => 0x93,
                '\u201d' => 0x94,
                '\u2212' => (byte)'-',
                _ => (byte)'?',
            };
        return bytes;
    }
}
