using System;

namespace RalriVan.Shared.Models.Food99;

/// <summary>Linha de um cancelamento parcial de pedido.</summary>
public record Food99PartialCancelLine(Guid OrderProductId, int Quantity);
