namespace RalriVan.Utilities;

/// <summary>
/// Funções puras para a regra "alerta só para pedido novo" do receptor de
/// pedidos e para os textos desses alertas.
/// </summary>
public static class OrderAlerts
{
    /// <summary>
    /// Só pedidos novos disparam alerta — os feitos no balcão (Counter) não.
    /// </summary>
    public static bool AnnouncesNewOrder(string source) => source != "Counter";

    /// <summary>
    /// Unknown sources get no suffix, giving plain "Novo pedido recebido.".
    /// </summary>
    public static string NewOrder(string source) =>
        "Novo pedido recebido" + SourceSuffix(source) + ".";

    /// <summary>
    /// Null or empty items fall back to the generic wording; e.g. table 4 with ["Água", "Pão"]
    /// gives "Mesa 4 adicionou: Água, Pão.".
    /// </summary>
    public static string ItemsAdded(int tableNumber, List<string>? items) =>
        items is { Count: > 0 }
            ? $"Mesa {tableNumber} adicionou: {string.Join(", ", items)}."
            : $"Mesa {tableNumber} adicionou novos itens.";

    /// <summary>
    /// The "App" source is shown to staff as "(Web)".
    /// </summary>
    private static string SourceSuffix(string source) => source switch
    {
        "IFood" => " (iFood)",
        "Food99" => " (99Food)",
        "WhatsApp" => " (WhatsApp)",
        "Table" => " (Mesa)",
        "App" => " (Web)",
        _ => "",
    };
}
