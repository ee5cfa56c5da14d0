/*
 * Request naming a required dispute alternative Type, with optional amount, extra minutes and
 * reason that default to null.
 */
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;

using RalriVan.Shared.Enums;

namespace RalriVan.Shared.Models.IFood;

public record IFoodDisputeAlternativeRequest(
    [Required]
    IFoodDisputeAlternativeType Type,
    decimal? Amount = null,
    int? AdditionalTimeInMinutes = null,
    string? Reason = null
);
