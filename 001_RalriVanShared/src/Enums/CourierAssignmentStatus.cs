/*
 * Courier assignment states run from sent to delivered, plus rejected and cancelled, each with a
 * Portuguese Display name.
 */
using System.ComponentModel.DataAnnotations;

namespace RalriVan.Shared.Enums;

public enum CourierAssignmentStatus
{
    /// <summary>
    /// Sent is shown as awaiting acceptance.
    /// </summary>
    [Display(Name = "Aguardando aceite")]
    Sent = 1,

    [Display(Name = "Aceito")]
    Accepted = 2,

    [Display(Name = "Recusado")]
    Rejected = 3,

    [Display(Name = "Coletado")]
    PickedUp = 4,

    [Display(Name = "Entregue")]
    Delivered = 5,

    [Display(Name = "Cancelado")]
    Cancelled = 6
}
