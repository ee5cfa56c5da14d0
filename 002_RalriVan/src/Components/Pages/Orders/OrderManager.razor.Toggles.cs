/*
 * Holds the iFood and 99Food integration flags that decide which origin chips appear, and loads
 * them with the other store preferences.
 */
using RalriVan.Components.Shared;
using RalriVan.Shared.Enums;
using RalriVan.Shared.Models.Order;
using RalriVan.Utilities;

namespace RalriVan.Components.Pages.Orders;

public partial class OrderManager
{
    private bool iFoodEnabled;
    private bool food99Enabled;

    // Preferências da loja (aceite automático, fechado hoje, integrações) e parceiros de entrega; só com rede.
    private async Task LoadAutoAcceptAsync()
    {
        if (!Connectivity.IsOnline) return;

        partners = await PartnerDeliveryService.GetPartnersAsync();
        var company = await CompanyService.GetCompanyAsync();
        if (company is null) return;

        autoAccept = company.AutoAcceptOrders;
        closedToday = company.Closed;
        iFoodEnabled = company.IFoodEnabled;
        food99Enabled = company.Food99Enabled;
        // autoAcceptLoaded is set only after the company was read, so the header switches stay
        // disabled and a reconnect retries the load until then.
        autoAcceptLoaded = true;
    }
}
