using System.ComponentModel.DataAnnotations;

namespace RalriVan.Shared.Enums;

/// <summary>
/// Operadoras de entrega já integradas. Cada loja liga a sua; ainda assim todo pedido
/// entregue carrega o parceiro que o despachou, para ficar claro de onde ele veio.
/// </summary>
public enum DeliveryPartner
{
    /// <summary>
    /// The Display name is the label shown for the partner; the numeric value is what gets stored.
    /// </summary>
    [Display(Name = "Uber")]
    Uber = 1,

    [Display(Name = "iFood")]
    IFood = 2
}
