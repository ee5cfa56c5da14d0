/*
 * Update payload holding a product's sale hours as a list of opening shifts.
 */
using RalriVan.Shared.Models.Company;

namespace RalriVan.Shared.Models.Product;

public record UpdateSaleHoursRequest(List<OpeningShiftRequest> Shifts);
