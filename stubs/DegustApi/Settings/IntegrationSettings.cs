// Stand-in for the backend API, written for RalriVan: the outside platforms' settings (sections
// "MercadoPago" and "Billing").
namespace DegustApi.Settings;

/// <summary>
/// Where the "Conectar" link of the payments page sends the store: Mercado Pago's authorization
/// page with this application's ClientId (left out when blank). Nothing is fetched from there; the
/// answer comes only from POST /stub/mercadopago/connect.
/// </summary>
public sealed class MercadoPagoSettings
{
    public const string Section = "MercadoPago";

    public string? AuthorizationUrl { get; set; }
    public string? ClientId { get; set; }
}

/// <summary>
/// The store's monthly fee: one invoice of MonthlyFee per month, due on DueDay (the month's last
/// day when shorter), with a notice from NoticeDays before it is due. The Pix of an invoice is made
/// to the vendor's key (PixKey, ReceiverName, ReceiverCity) when PixEnabled. An invoice is paid only
/// by POST /stub/billing/invoices/{id}/paid.
/// </summary>
public sealed class BillingSettings
{
    public const string Section = "Billing";

    public decimal MonthlyFee { get; set; }
    public int DueDay { get; set; } = 10;
    public int NoticeDays { get; set; } = 5;
    public bool PixEnabled { get; set; }
    public string? PixKey { get; set; }
    public string? ReceiverName { get; set; }
    public string? ReceiverCity { get; set; }
}
