/*
 * Stands in for Bluetooth printing off Android: support reports false, listing returns no devices
 * with an error, and sending always fails with the same message.
 */
namespace RalriVan.Services.Printing;

/// <summary>Fora do Android a impressão Bluetooth não é suportada.</summary>
public static class BluetoothPrinterHelper
{
    public static bool IsSupported => false;

    public static Task<(List<BtDevice> Paired, string? Error)> ListPairedAsync()
        => Task.FromResult((new List<BtDevice>(), (string?)"Impressão Bluetooth só é suportada no app Android."));

    public static Task<(bool Ok, string? Error)> SendBytesAsync(string address, byte[] bytes)
        => Task.FromResult((false, (string?)"Impressão Bluetooth só é suportada no app Android."));
}
