/*
 * Immutable input for creating a neighborhood: name, owning city id, optional fixed delivery fee.
 */
using System;

namespace RalriVan.Shared.Models.Neighborhood;

public record CreateNeighborhoodRequest(string Name, Guid CityId, decimal? FixedDeliveryFee);
