using System.ComponentModel.DataAnnotations;

namespace RalriVan.Shared.Enums;

/// <summary>Canal de venda de um pedido do iFood.</summary>
public enum IFoodSalesChannel
{
    /// <summary>Pedido com entrega feita pelo estabelecimento ou por operadora.</summary>
    [Display(Name = "Entrega")]
    Delivery = 1,

    /// <summary>Venda feita pelo cardápio digital do iFood.</summary>
    [Display(Name = "Cardápio Digital do iFood")]
    DigitalMenu = 2,

    /// <summary>Pedido que será consumido no local.</summary>
    [Display(Name = "Consumo no local")]
    DineIn = 3
}
