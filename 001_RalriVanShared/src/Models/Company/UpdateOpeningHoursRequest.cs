/*
 * Carries a list of OpeningShiftRequest shifts as the body of an opening-hours update.
 */
namespace RalriVan.Shared.Models.Company;

public record UpdateOpeningHoursRequest(List<OpeningShiftRequest> Shifts);
