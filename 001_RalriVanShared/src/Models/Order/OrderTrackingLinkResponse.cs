namespace RalriVan.Shared.Models.Order;

/// <summary>Retorno do GET /api/orders/{id}/tracking-link: links do cliente e mensagem pronta para WhatsApp.</summary>
public record OrderTrackingLinkResponse(string Url, string WhatsAppUrl);
