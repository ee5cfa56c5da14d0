using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using RalriVan.Shared.Enums;

namespace RalriVan.Shared.Models.Food99;

/// <summary>Margem base, arredondamento e regras de preço da 99Food.</summary>
public record Food99PricingRequest(
    [property: Required] decimal MarginPercent,
    [property: Required] PriceRounding Rounding,
    List<Food99PriceRuleDto> Rules);
