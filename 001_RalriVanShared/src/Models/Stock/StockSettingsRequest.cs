/*
 * Carries the chosen stock mode in a single-field immutable request record.
 */
using System.ComponentModel.DataAnnotations;
using RalriVan.Shared.Enums;

namespace RalriVan.Shared.Models.Stock;

public record StockSettingsRequest([Required] StockMode Mode);
