/*
 * Synchronous contract for registered printers: list them, save one, remove one by Guid, and a
 * Changed event.
 */
using RalriVan.Models;

namespace RalriVan.Services.Printing;

public interface IPrinterStore
{
    /// <summary>Impressoras cadastradas.</summary>
    List<PrinterConfig> GetAll();
    void Save(PrinterConfig printer);
    void Remove(Guid id);
    event Action Changed;
}
