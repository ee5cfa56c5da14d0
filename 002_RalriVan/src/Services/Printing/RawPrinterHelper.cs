/*
 * Lists the printers installed on Windows and sends raw bytes to one of them as a RAW spooler job.
 * SendBytes opens the printer, starts a document and then a page, writes the whole buffer and ends
 * the page. Nested finally blocks then end the document and close the handle, so whatever was
 * opened is released even when a later step fails. Failures come back as (false, message), not as
 * exceptions, with the Win32 error code added by WithCode.
 */
using System.Drawing.Printing;
using System.Runtime.InteropServices;

namespace RalriVan.Services.Printing;

/// <summary>
/// Impressoras instaladas no Windows recebendo ESC/POS puro: os bytes vão para a fila do spooler
/// (winspool) como documento RAW, sem passar pelo driver gráfico. Fora do Windows não há essa
/// fila: a lista vem vazia e o envio falha com a mensagem.
/// </summary>
public static class RawPrinterHelper
{
    private const string NotWindows = "Impressora do Windows só é suportada no app Windows.";

    public static List<string> ListInstalled()
    {
        // PrinterSettings.InstalledPrinters only works on Windows, so other platforms get an empty
        // list instead of calling it.
        if (!OperatingSystem.IsWindows()) return [];
        return PrinterSettings.InstalledPrinters.Cast<string>().ToList();
    }

    public static (bool Ok, string? Error) SendBytes(string printerName, byte[] bytes)
    {
        if (!OperatingSystem.IsWindows()) return (false, NotWindows);
        if (string.IsNullOrWhiteSpace(printerName)) return (false, "Impressora do Windows não configurada.");

        // The try that closes the handle starts only after this succeeds, so a failed open never
        // reaches ClosePrinter.
        if (!OpenPrinter(printerName, out var handle, IntPtr.Zero))
            return (false, WithCode("Impressora '" + printerName + "' não encontrada no Windows."));
        try
        {
            // O nome identifica o trabalho na fila do Windows; RAW faz o spooler repassar os bytes intactos.
            if (StartDocPrinter(handle, 1, new DocInfo { DocName = "Cupom", DataType = "RAW" }) == 0)
                return (false, WithCode("A fila da impressora '" + printerName + "' recusou o documento."));
            try
            {
                if (!StartPagePrinter(handle))
                    return (false, WithCode("A fila da impressora '" + printerName + "' recusou a página."));
                // A short write, where written is less than bytes.Length, counts as a failure just
                // like a false return.
                var ok = WritePrinter(handle, bytes, bytes.Length, out var written);
                // The page is ended before the result is checked, so it is closed on failure as
                // well as on success.
                EndPagePrinter(handle);
                return ok && written == bytes.Length
                    ? (true, null)
                    : (false, WithCode("Falha ao enviar o cupom para a impressora '" + printerName + "'."));
            }
            finally
            {
                EndDocPrinter(handle);
            }
        }
        finally
        {
            ClosePrinter(handle);
        }
    }

    /// <summary>
    /// This must run right after the failing winspool call: SetLastError keeps only the error of
    /// the most recent such call, and any later one overwrites it.
    /// </summary>
    private static string WithCode(string message) => message + " (erro " + Marshal.GetLastWin32Error() + ")";

    /// <summary>DOC_INFO_1 do spooler.</summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    private sealed class DocInfo
    {
        /// <summary>
        /// The fields stay in the order of DOC_INFO_1 (document name, output file, data type).
        /// OutputFile is left null so the job goes to the printer's port and not to a file.
        /// </summary>
        public string? DocName;
        public string? OutputFile;
        public string? DataType;
    }

    [DllImport("winspool.drv", EntryPoint = "OpenPrinterW", CharSet = CharSet.Unicode, SetLastError = true)]
    private static extern bool OpenPrinter(string printerName, out IntPtr handle, IntPtr defaults);

    [DllImport("winspool.drv", SetLastError = true)]
    private static extern bool ClosePrinter(IntPtr handle);

    [DllImport("winspool.drv", EntryPoint = "StartDocPrinterW", CharSet = CharSet.Unicode, SetLastError = true)]
    private static extern int StartDocPrinter(IntPtr handle, int level, [In] DocInfo docInfo);

    [DllImport("winspool.drv", SetLastError = true)]
    private static extern bool EndDocPrinter(IntPtr handle);

    [DllImport("winspool.drv", SetLastError = true)]
    private static extern bool StartPagePrinter(IntPtr handle);

    [DllImport("winspool.drv", SetLastError = true)]
    private static extern bool EndPagePrinter(IntPtr handle);

    [DllImport("winspool.drv", SetLastError = true)]
    private static extern bool WritePrinter(IntPtr handle, byte[] bytes, int count, out int written);
}
