/*
 * Positional record that bundles a company's profile, delivery settings, opening shifts,
 * pay-on-delivery methods, branding and city into one response object, using types from the
 * imported enum and city namespaces.
 */
using RalriVan.Shared.Enums;
using RalriVan.Shared.Models.City;

namespace RalriVan.Shared.Models.Company;

/// <summary>
/// Record equality compares the two List members by reference, so copies with equal contents are
/// still unequal. The last two flags default to false when callers omit them.
/// </summary>
public record CompanyResponse(
    Guid Id,
    string Name,
    string TradeName,
    string CGC,
    string Phone,
    string Email,
    string Instagram,
    string Facebook,
    string Address,
    string AddressNumber,
    string AddressDistrict,
    string AddressComplement,
    string ZipCode,
    decimal DeliveryFee,
    decimal MinimumOrderValue,
    int EstimatedDeliveryTimeMinutes,
    bool IsDeliveryEnabled,
    bool UseFreeDeliveryAboveMinimum,
    decimal FreeDeliveryMinimumValue,
    List<OpeningShiftResponse> OpeningShifts,
    List<PaymentMethod> PayOnDeliveryMethods,
    bool Closed,
    bool AutoAcceptOrders,
    TimeOnly? CashAutoCloseTime,
    bool CashAutoOpen,
    string? LogoUrl,
    string? CoverUrl,
    decimal CoverFocusX,
    decimal CoverFocusY,
    decimal CoverZoom,
    string? MenuNotice,
    string? PrimaryColor,
    MenuProductOrder MenuProductOrder,
    CityResponse City,
    DateTimeOffset CreatedAt,
    DateTimeOffset? UpdatedAt,
    bool IFoodEnabled = false,
    bool Food99Enabled = false
);
