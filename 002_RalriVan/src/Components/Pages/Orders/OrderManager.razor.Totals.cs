using RalriVan.Shared.Models.Order;
using RalriVan.Utilities;

namespace RalriVan.Components.Pages.Orders;

public partial class OrderManager
{
}
