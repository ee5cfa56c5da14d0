using RalriVan.Shared.Enums;

namespace RalriVan.Shared.Rules;

/// <summary>Links de WhatsApp para falar com o cliente de um pedido.</summary>
public static class OrderTrackingLinks
{
    private const string BrazilCountryCode = "55";

    /// <summary>
    /// The number as WhatsApp takes it: the country code and the local number (area code +
    /// subscriber), e.g. "(11) 98765-4321" gives "5511987654321"; null when it is no Brazilian phone.
    /// </summary>
    public static string? WhatsAppNumber(string? phone)
        => WhatsAppPhones.LocalCandidates(phone) is { Count: > 0 } local ? BrazilCountryCode + local[0] : null;

    /// <summary>Conversa com o telefone e o texto já escritos; null quando o telefone não serve.</summary>
    public static string? WhatsApp(string? phone, string text)
        => WhatsAppNumber(phone) is { } number ? $"https://wa.me/{number}?text={Uri.EscapeDataString(text)}" : null;

    /// <summary>
    /// Marketplace orders (iFood, 99Food) carry the platform's masked number, not the customer's.
    /// </summary>
    public static bool HasCustomerPhone(OrderSource source) => source is not (OrderSource.IFood or OrderSource.Food99);
}
