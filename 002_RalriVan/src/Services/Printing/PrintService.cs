/*
 * Prints order, kitchen, cancellation, test and QR receipts on configured printers, one printer at
 * a time. Each receipt is built by ReceiptBuilder for the printer's column count with a cached
 * company title. DispatchAsync then gives system printers the lines for the Windows driver and
 * gives all other printers ESC/POS bytes from EscPosBuilder. SendAsync routes those bytes by
 * connection type to a TCP socket, the Bluetooth helper or the Windows raw spooler.
 */
using System.Net.Sockets;
using RalriVan.Models;
using RalriVan.Services.Config.Interfaces;
using RalriVan.Shared.Enums;
using RalriVan.Shared.Models.Company;
using RalriVan.Shared.Models.Order;
using RalriVan.Shared.Models.OrderProduct;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace RalriVan.Services.Printing;

public class PrintService(IPrinterStore store,
    IServiceScopeFactory scopeFactory,
    ILogger<PrintService> logger) : IPrintService
{
    /// <summary>
    /// Company name cached for receipt headers; it stays set until InvalidateCompanyData clears it,
    /// so the company service is queried once per change.
    /// </summary>
    private string? _title;

    /// <summary>
    /// The title prefers TradeName, then Name, then "PEDIDO", and the service comes from a new
    /// scope that is disposed after the call. When the lookup throws, "PEDIDO" is cached too, so
    /// later calls keep it until InvalidateCompanyData clears it.
    /// </summary>
    private async Task<string> GetTitleAsync()
    {
        if (!string.IsNullOrWhiteSpace(_title)) return _title!;
        try
        {
            using var scope = scopeFactory.CreateScope();
            var c = await scope.ServiceProvider.GetRequiredService<ICompanyService>().GetCompanyAsync();
            _title = !string.IsNullOrWhiteSpace(c?.TradeName) ? c.TradeName
                : !string.IsNullOrWhiteSpace(c?.Name) ? c.Name : "PEDIDO";
        }
        catch
        {
            _title = "PEDIDO";
        }
        return _title!;
    }

    public async Task<(bool Ok, string? Error)> PrintOrderAsync(OrderResponse order, bool unattended = false)
    {
        // Unattended jobs go only to printers flagged CanPrintUnattended, while a manual print
        // uses every stored printer. The title is fetched once, but the receipt is rebuilt for
        // each printer because its layout depends on that printer's column count.
        var printers = store.GetAll().Where(p => !unattended || p.CanPrintUnattended).ToList();
        if (printers.Count == 0)
            return (false, "Nenhuma impressora configurada. Cadastre em Configurações → Impressoras.");

        var title = await GetTitleAsync();
        var errors = new List<string>();
        // Cupom em cada impressora, de forma independente: uma travada não segura as outras.
        foreach (var p in printers)
        {
            var lines = ReceiptBuilder.BuildOrder(order, p.Columns, title);
            var (ok, err) = await DispatchAsync(p, lines, $"Pedido {order.OrderNumber}");
            // Failures are collected instead of stopping the loop, so two failing printers A and B
            // produce "A: err1 | B: err2". The call succeeds only if every printer succeeds.
            if (!ok) errors.Add($"{p.Name}: {err}");
        }
        return errors.Count == 0 ? (true, null) : (false, string.Join(" | ", errors));
    }

    public async Task<(bool Ok, string? Error)> PrintOrderToAsync(OrderResponse order, PrinterConfig printer)
    {
        var lines = ReceiptBuilder.BuildOrder(order, printer.Columns, await GetTitleAsync());
        var (ok, err) = await DispatchAsync(printer, lines, $"Pedido {order.OrderNumber}");
        if (!ok) logger.LogWarning("[Print] Impressão falhou em {Printer} ({Host}): {Err}", printer.Name, printer.Host, err);
        return (ok, err);
    }

    public async Task<(bool Ok, string? Error)> PrintKitchenItemsToAsync(OrderResponse order, IReadOnlyList<OrderProductResponse> items, PrinterConfig printer)
    {
        // No kitchen items means nothing to print, which is reported as success.
        if (items.Count == 0) return (true, null);
        var lines = ReceiptBuilder.BuildKitchen(order, items, printer.Columns, await GetTitleAsync());
        var (ok, err) = await DispatchAsync(printer, lines, $"Cozinha {order.OrderNumber}");
        if (!ok) logger.LogWarning("[Print] Cupom de cozinha falhou em {Printer}: {Err}", printer.Name, err);
        return (ok, err);
    }

    public async Task<(bool Ok, string? Error)> PrintCancelledToAsync(OrderResponse order, PrinterConfig printer)
    {
        var lines = ReceiptBuilder.BuildCancelled(order, printer.Columns, await GetTitleAsync());
        var (ok, err) = await DispatchAsync(printer, lines, $"Cancelado {order.OrderNumber}");
        if (!ok) logger.LogWarning("[Print] Aviso de cancelamento falhou em {Printer}: {Err}", printer.Name, err);
        return (ok, err);
    }

    /// <summary>Avisa que o cache da empresa mudou (ex.: cadastro alterado) — o título do cupom será
    /// reobtido no próximo uso, em vez de ficar o antigo até reiniciar o app.</summary>
    public void InvalidateCompanyData() => _title = null;

    public Task<(bool Ok, string? Error)> TestAsync(PrinterConfig printer)
        => DispatchAsync(printer, ReceiptBuilder.BuildTest(printer.Columns, printer.Name), "Teste de impressão");

    public async Task<(bool Ok, string? Error)> PrintQrToAsync(PrinterConfig printer, QrPrintJob job)
    {
        // Impressora comum: o QR vai pelo driver do Windows.
        if (printer.ConnectionType == PrinterConnectionType.SystemPrinter)
        {
            // System printers receive the QR job itself and draw it through the driver.
            var (ok, err) = await SystemPrinterHelper.PrintQrAsync(printer.PrinterName, job, "QR " + job.Title);
            if (!ok) logger.LogWarning("[Print] Falha ao imprimir QR na impressora comum '{Name}': {Err}", printer.PrinterName ?? printer.Name, err);
            return (ok, err);
        }

        // A logo da empresa é pedida num tamanho pensado para sair dentro da largura do cupom.
        var logo = job.WithLogo ? await GetThermalLogoAsync(printer.Columns >= 42 ? 256 : 192) : null;
        return await SendAsync(printer, EscPosBuilder.EncodeQr(job, printer.Columns, logo));
    }

    /// <summary>Logo da empresa no formato térmico (1 bit) — o mesmo asset do recibo de pedido.</summary>
    private async Task<ThermalImageResponse?> GetThermalLogoAsync(int width)
    {
        using var scope = scopeFactory.CreateScope();
        return await scope.ServiceProvider.GetRequiredService<ICompanyService>().GetThermalLogoAsync(width);
    }

    /// <summary>Trajeto único de impressão. Impressora comum recebe as linhas pelo driver; as demais
    /// recebem os bytes ESC/POS convertidos aqui.</summary>
    private async Task<(bool Ok, string? Error)> DispatchAsync(PrinterConfig printer, IReadOnlyList<ReceiptLine> lines, string documentName)
    {
        if (printer.ConnectionType == PrinterConnectionType.SystemPrinter)
        {
            var (ok, err) = await SystemPrinterHelper.PrintAsync(printer.PrinterName, lines, printer.Columns, documentName);
            if (!ok) logger.LogWarning("[Print] Falha na impressora comum '{Name}': {Err}", printer.PrinterName ?? printer.Name, err);
            return (ok, err);
        }

        // Rede/Bluetooth falam ESC/POS na impressora: só aqui o cupom vira bytes.
        return await SendAsync(printer, EscPosBuilder.Encode(lines));
    }

    private async Task<(bool Ok, string? Error)> SendAsync(PrinterConfig printer, byte[] bytes)
    {
        // Any connection type other than Network and Bluetooth goes to the Windows raw spooler,
        // run through Task.Run so the blocking call stays off the caller's thread. A missing
        // Bluetooth address is passed as an empty string.
        return printer.ConnectionType switch
        {
            PrinterConnectionType.Network => await SendNetworkAsync(printer, bytes),
            PrinterConnectionType.Bluetooth => await BluetoothPrinterHelper.SendBytesAsync(printer.BluetoothAddress ?? "", bytes),
            _ => await Task.Run(() => SendWindows(printer, bytes)),
        };
    }

    /// <summary>Manda os bytes para a fila de impressão do Windows como documento RAW (ESC/POS puro).</summary>
    private (bool Ok, string? Error) SendWindows(PrinterConfig printer, byte[] bytes)
    {
        var (ok, err) = RawPrinterHelper.SendBytes(printer.PrinterName ?? "", bytes);
        if (!ok) logger.LogWarning("[Print] Falha na impressora do Windows '{Name}': {Err}", printer.PrinterName, err);
        return (ok, err);
    }

    private async Task<(bool Ok, string? Error)> SendNetworkAsync(PrinterConfig printer, byte[] bytes)
    {
        // A blank host fails at once, without opening a socket.
        if (string.IsNullOrWhiteSpace(printer.Host)) return (false, "IP não configurado.");
        try
        {
            using var tcp = new TcpClient();
            // One 5-second token bounds the connect, write and flush together. When it expires,
            // the OperationCanceledException is caught below and reported as a timeout.
            using var cts = new CancellationTokenSource(TimeSpan.FromSeconds(5));
            await tcp.ConnectAsync(printer.Host, printer.Port, cts.Token);
            await using var stream = tcp.GetStream();
            await stream.WriteAsync(bytes, cts.Token);
            await stream.FlushAsync(cts.Token);
            return (true, null);
        }
        catch (OperationCanceledException)
        {
            return (false, $"Tempo esgotado ao conectar em {printer.Host}:{printer.Port}.");
        }
        catch (Exception ex)
        {
            // Other errors are logged with the exception and turned into a user-facing message by
            // ErrorText.OfPrinter.
            logger.LogWarning(ex, "[Print] Falha ao imprimir em {Host}:{Port}", printer.Host, printer.Port);
            return (false, RalriVan.Utilities.ErrorText.OfPrinter(ex));
        }
    }
}
