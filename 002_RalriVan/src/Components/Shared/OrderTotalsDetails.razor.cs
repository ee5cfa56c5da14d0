using RalriVan.Shared.Models.Order;
using RalriVan.Utilities;
using Microsoft.AspNetCore.Components;

namespace RalriVan.Components.Shared;

/// <summary>
/// Totais de um pedido: Subtotal, Frete, taxas iFood e 99Food, Desconto (+ cupom,
/// motivo e benefícios de cada marketplace) e Total.
/// </summary>
public partial class OrderTotalsDetails
{
    /// <summary>
    /// Order whose totals are shown; only fees, benefits and discounts present on it get rows, and
    /// Total prints as stored.
    /// </summary>
    [Parameter, EditorRequired] public OrderResponse Order { get; set; } = default!;
}
