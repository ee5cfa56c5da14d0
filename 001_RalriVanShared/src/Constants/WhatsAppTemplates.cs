namespace RalriVan.Shared.Constants;

// Nomes dos modelos de mensagem do WhatsApp (Meta). Idioma padrão pt_BR.
public static class WhatsAppTemplates
{
    /// <summary>
    /// Meta matches template names and language exactly, so these strings must equal the names
    /// registered on the account.
    /// </summary>
    public const string Language = "pt_BR";

    public const string OrderReceived = "pedido_recebido";
    public const string OrderOutForDelivery = "pedido_saiu_entrega";
    public const string OrderReadyForPickup = "pedido_pronto_retirada";

    /// <summary>
    /// Ordinal comparison, so a template name differing only in case is not in the set.
    /// </summary>
    public static IReadOnlySet<string> All { get; } = new HashSet<string>(StringComparer.Ordinal)
    {
        OrderReceived, OrderOutForDelivery, OrderReadyForPickup
    };
}
