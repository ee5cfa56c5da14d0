/*
 * Bundles a company's contact details, address, delivery pricing and free-delivery threshold,
 * opening shifts, closed flag, images with cover focus and zoom, notice, colour and product
 * ordering into one immutable record. OpeningShiftResponse and MenuProductOrder come from the two
 * imported namespaces.
 */
using RalriVan.Shared.Enums;
using RalriVan.Shared.Models.Company;

namespace RalriVan.Shared.Models.Menu;

/// <summary>
/// Each positional parameter becomes an init-only property, and instances compare by value.
/// </summary>
public record MenuCompanyResponse(
    string Name,
    string TradeName,
    string Phone,
    string Instagram,
    string Facebook,
    string Address,
    string AddressNumber,
    string AddressDistrict,
    string AddressComplement,
    MenuCityResponse City,
    decimal DeliveryFee,
    decimal MinimumOrderValue,
    int EstimatedDeliveryTimeMinutes,
    bool IsDeliveryEnabled,
    bool UseFreeDeliveryAboveMinimum,
    decimal FreeDeliveryMinimumValue,
    List<OpeningShiftResponse> OpeningShifts,
    bool Closed,
    string LogoUrl,
    string CoverUrl,
    decimal CoverFocusX,
    decimal CoverFocusY,
    decimal CoverZoom,
    string MenuNotice,
    string PrimaryColor,
    MenuProductOrder MenuProductOrder);
