/*
 * Carries a margin change request; validation rejects a missing MarginPercent, while both ids may
 * be null.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace RalriVan.Shared.Models.Food99;

public record Food99PriceRuleChangeRequest(
    Guid? ProductId,
    Guid? CategoryId,
    [property: Required] decimal? MarginPercent);
