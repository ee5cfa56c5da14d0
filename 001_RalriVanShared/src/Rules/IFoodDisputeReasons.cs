namespace RalriVan.Shared.Rules;

/// <summary>
/// Motivos que o iFood aceita para recusar uma disputa, conforme o momento em que ela foi aberta.
/// </summary>
public static class IFoodDisputeReasons
{
    public const string HighStoreDemand = "HIGH_STORE_DEMAND";
    public const string UnknownIssue = "UNKNOWN_ISSUE";
    public const string CustomerSatisfaction = "CUSTOMER_SATISFACTION";
    public const string InventoryCheck = "INVENTORY_CHECK";
    public const string SystemIssue = "SYSTEM_ISSUE";
    public const string WrongOrder = "WRONG_ORDER";
    public const string ProductQuality = "PRODUCT_QUALITY";
    public const string LateDelivery = "LATE_DELIVERY";
    public const string CustomerRequest = "CUSTOMER_REQUEST";

    /// <summary>Every refusal reason iFood accepts, in the order the dialog lists them.</summary>
    public static IReadOnlyList<string> All { get; } =
    [
        HighStoreDemand, InventoryCheck, SystemIssue, LateDelivery, WrongOrder,
        ProductQuality, CustomerSatisfaction, CustomerRequest, UnknownIssue
    ];

    /// <summary>
    /// Before delivery the store answers for demand, stock and its system; a delay adds the late
    /// delivery; after delivery it answers for what the customer received. An unknown type gets
    /// every reason. UnknownIssue closes each list.
    /// </summary>
    public static IEnumerable<string> RejectFor(string? handshakeType) => handshakeType?.ToUpperInvariant() switch
    {
        "PREPARATION_TIME" => [HighStoreDemand, InventoryCheck, SystemIssue, CustomerRequest, UnknownIssue],
        "DELAY" => [HighStoreDemand, SystemIssue, LateDelivery, UnknownIssue],
        "AFTER_DELIVERY" or "AFTER_DELIVERY_PARTIALLY" =>
            [WrongOrder, ProductQuality, LateDelivery, CustomerSatisfaction, UnknownIssue],
        _ => All
    };
}
