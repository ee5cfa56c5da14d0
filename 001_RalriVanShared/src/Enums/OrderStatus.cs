using System.ComponentModel.DataAnnotations;

namespace RalriVan.Shared.Enums;

/// <summary>
/// Estado de um pedido, independente de canal.
/// </summary>
public enum OrderStatus
{
    /// <summary>O pedido entrou e aguarda o próximo passo.</summary>
    [Display(Name = "Pendente")]
    Pending = 1,

    /// <summary>
    /// The numbers do not follow the flow: OutForDelivery is 7 and comes after ReadyForDelivery,
    /// which is 3. Never sort by number to get the order of states.
    /// </summary>
    [Display(Name = "Em preparação")]
    InPreparation = 2,

    [Display(Name = "Pronto para entrega")]
    ReadyForDelivery = 3,

    [Display(Name = "Entregue")]
    Delivered = 4,

    [Display(Name = "Cancelado")]
    Cancelled = 5,

    /// <summary>Pedido concluído.</summary>
    [Display(Name = "Finalizado")]
    Finished = 6,

    /// <summary>Pedido para entrega despachado com o entregador.</summary>
    [Display(Name = "Saiu para entrega")]
    OutForDelivery = 7
}
