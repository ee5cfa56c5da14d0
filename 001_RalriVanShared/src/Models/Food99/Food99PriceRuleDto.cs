using System;

namespace RalriVan.Shared.Models.Food99;

/// <summary>Regra de margem de preço exposta à API.</summary>
public record Food99PriceRuleDto(
    Guid? ProductId,
    Guid? CategoryId,
    decimal MarginPercent);
