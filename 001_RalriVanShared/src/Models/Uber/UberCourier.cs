/*
 * Courier details in which every field, position included, may be null.
 */
using System.ComponentModel.DataAnnotations;

namespace RalriVan.Shared.Models.Uber;

public record UberCourier(
  string? Name,
  string? Phone,
  string? Vehicle,
  string? PhotoUrl,
  double? Latitude,
  double? Longitude
);
