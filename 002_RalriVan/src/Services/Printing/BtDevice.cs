namespace RalriVan.Services.Printing;

/// <summary>Impressora Bluetooth pareada: nome exibido e endereço.</summary>
public readonly record struct BtDevice(string Name, string Address);
