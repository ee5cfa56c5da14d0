namespace RalriVan.Shared.Models.Menu;

/// <summary>
/// Bairro público — só os campos que o checkout usa para calcular a taxa de entrega.
/// </summary>
public record MenuNeighborhoodResponse(
    Guid Id,
    string Name,
    decimal? FixedDeliveryFee,
    decimal? FreeDeliveryAbove
);
