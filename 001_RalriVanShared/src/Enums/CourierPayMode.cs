using System.ComponentModel.DataAnnotations;

namespace RalriVan.Shared.Enums;

/// <summary>
/// Decides what each delivery pays the courier.
/// </summary>
public enum CourierPayMode
{
    // Valor fixo cadastrado no entregador, a cada entrega feita.
    [Display(Name = "Valor fixo por entrega")]
    FixedPerDelivery = 1,

    // O frete do pedido inteiro vai para o entregador.
    [Display(Name = "Frete do pedido")]
    Freight = 2
}
