using RalriVan.Models;
using RalriVan.Shared.Models.Order;
using RalriVan.Shared.Models.OrderProduct;

namespace RalriVan.Services.Printing;

/// <summary>
/// None of these methods throw on a printer failure; the failure comes back in the Error of the
/// returned tuple.
/// </summary>
public interface IPrintService
{
    /// <summary>
    /// Imprime o cupom do pedido. Retorna (ok, erro).
    /// <paramref name="unattended"/>: roda sem o operador, sem diálogos.
    /// </summary>
    Task<(bool Ok, string Error)> PrintOrderAsync(OrderResponse order, bool unattended = false);

    /// <summary>Imprime o cupom em uma impressora cadastrada.</summary>
    Task<(bool Ok, string Error)> PrintOrderToAsync(OrderResponse order, PrinterConfig printer);

    /// <summary>Imprime só os itens dados para a cozinha.</summary>
    Task<(bool Ok, string Error)> PrintKitchenItemsToAsync(OrderResponse order, IReadOnlyList<OrderProductResponse> items, PrinterConfig printer);

    /// <summary>Imprime o aviso de pedido cancelado na impressora informada.</summary>
    Task<(bool Ok, string Error)> PrintCancelledToAsync(OrderResponse order, PrinterConfig printer);

    /// <summary>Imprime página de teste na impressora informada.</summary>
    Task<(bool Ok, string Error)> TestAsync(PrinterConfig printer);

    /// <summary>Imprime um QR na impressora informada.</summary>
    Task<(bool Ok, string Error)> PrintQrToAsync(PrinterConfig printer, QrPrintJob job);

    /// <summary>Descarta o cache de dados da empresa pra recarregar do servidor.</summary>
    void InvalidateCompanyData();
}
