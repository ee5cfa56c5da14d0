/*
 * Enumerates four printer connection kinds with fixed integer values 0 to 3.
 */
namespace RalriVan.Models;

public enum PrinterConnectionType
{
    WindowsPrinter = 0,
    Network = 1,
    Bluetooth = 2,
    SystemPrinter = 3,
}
