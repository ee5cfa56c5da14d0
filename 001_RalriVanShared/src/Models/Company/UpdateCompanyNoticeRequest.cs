/*
 * Wraps a single MenuNotice string as the body of a company notice update.
 */
namespace RalriVan.Shared.Models.Company;

public record UpdateCompanyNoticeRequest(string MenuNotice);
