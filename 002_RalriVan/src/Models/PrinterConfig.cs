using RalriVan.Shared.Enums;

namespace RalriVan.Models;

public class PrinterConfig
{
    public Guid Id { get; set; } = Guid.NewGuid();
    public string Name { get; set; } = "";
    public PrinterConnectionType ConnectionType { get; set; }

    // Rede
    public string Host { get; set; } = "";
    /// <summary>
    /// 9100 is the usual raw TCP port for network receipt printers.
    /// </summary>
    public int Port { get; set; } = 9100;

    // Impressora do sistema (driver instalado no SO: USB ou Bluetooth emparelhado)
    public string PrinterName { get; set; }

    // Bluetooth: endereço do periférico
    public string BluetoothAddress { get; set; }

    // Configurações específicas
    public int Columns { get; set; } = 32; // 32 para 58mm, 48 para 80mm
    /// <summary>
    /// Each flag below is its own trigger; any one set makes HasAnyAutoPrint true.
    /// </summary>
    public bool PrintNewOrder { get; set; }
    public bool PrintKitchenItems { get; set; }
    public bool AutoPrintOnAddressChange { get; set; }
    public bool PrintCancelled { get; set; }

    // Estados além dos gatilhos fixos acima (ex.: definir como pronto/em rota/entregue): imprime o comprovante
    // ao entrar em qualquer destes. Lista vazia = usa só os gatilhos fixos.
    public List<OrderStatus> AutoPrintStatuses { get; set; } = new();

    /// <summary>Há algum gatilho de impressão automática escolhido (qualquer evento).</summary>
    [System.Text.Json.Serialization.JsonIgnore]
    public bool HasAnyAutoPrint => PrintNewOrder || PrintKitchenItems || AutoPrintOnAddressChange
        || PrintCancelled || AutoPrintStatuses.Count > 0;

    /// <summary>
    /// Pode imprimir sem alguém verificar na tela: qualquer conexão que não seja impressora do sistema,
    /// e a impressora do sistema só no Windows.
    /// </summary>
    [System.Text.Json.Serialization.JsonIgnore]
    public bool CanPrintUnattended => ConnectionType != PrinterConnectionType.SystemPrinter || OperatingSystem.IsWindows();

    /// <summary>Compatibilidade com config salva antes da impressão automática por evento.</summary>
    public bool AutoPrint { get; set; }
}
