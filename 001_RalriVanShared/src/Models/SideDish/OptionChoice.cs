namespace RalriVan.Shared.Models.SideDish;

/// <summary>
/// Representa a escolha de uma opção dentro de um grupo de acompanhamentos ao montar um pedido:
/// qual item do grupo foi escolhido e em qual quantidade.
/// </summary>
/// <param name="SideDishId">Id do grupo ao qual a opção pertence.</param>
/// <param name="ItemId">Id do item escolhido dentro do grupo.</param>
/// <param name="Quantity">Quantidade dessa opção dentro do pedido (padrão 1).</param>
public record OptionChoice(
    Guid SideDishId,
    Guid ItemId,
    int  Quantity = 1);
