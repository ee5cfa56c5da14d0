/*
 * Tracks a delivery partner's courier through one delivery, from the search for a driver to
 * delivered, cancelled, returned or failed. Each step has a display label.
 */
using System.ComponentModel.DataAnnotations;

namespace RalriVan.Shared.Enums;

/// <summary>
/// Estados do rastreio do entregador de um parceiro de entrega.
/// </summary>
public enum PartnerDeliveryStatus
{
    [Display(Name = "Procurando entregador")]
    Searching = 1,

    [Display(Name = "Entregador a caminho da loja")]
    GoingToPickup = 2,

    [Display(Name = "Pedido coletado")]
    PickedUp = 3,

    [Display(Name = "A caminho do cliente")]
    InTransit = 4,

    [Display(Name = "Entregue")]
    Delivered = 5,

    [Display(Name = "Cancelada")]
    Cancelled = 6,

    [Display(Name = "Devolvida à loja")]
    Returned = 7,

    /// <summary>
    /// Failed carries the label for no courier found.
    /// </summary>
    [Display(Name = "Sem entregador")]
    Failed = 8
}
