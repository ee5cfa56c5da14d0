/*
 * Wraps one MenuProductOrder value from the shared enums as a company menu-order update.
 */
using RalriVan.Shared.Enums;

namespace RalriVan.Shared.Models.Company;

public record UpdateCompanyMenuOrderRequest(MenuProductOrder MenuProductOrder);
