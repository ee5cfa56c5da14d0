// Stand-in for the backend API, written for RalriVan: the store's own data (settings section
// "Company" seeds it).
using RalriVan.Shared.Enums;
using RalriVan.Shared.Models.City;
using RalriVan.Shared.Models.Company;
using RalriVan.Shared.Models.Menu;

namespace DegustApi.Store;

/// <summary>The fields of CompanyResponse, kept as they were last saved.</summary>
public sealed class CompanyRecord
{
    public const string Section = "Company";

    public Guid Id { get; set; } = Guid.NewGuid();
    public string Name { get; set; } = "";
    public string TradeName { get; set; } = "";
    public string CGC { get; set; } = "";
    public string Phone { get; set; } = "";
    public string Email { get; set; } = "";
    public string Instagram { get; set; } = "";
    public string Facebook { get; set; } = "";
    public string Address { get; set; } = "";
    public string AddressNumber { get; set; } = "";
    public string AddressDistrict { get; set; } = "";
    public string AddressComplement { get; set; } = "";
    public string ZipCode { get; set; } = "";
    public Guid? CityId { get; set; }
    public decimal DeliveryFee { get; set; }
    public decimal MinimumOrderValue { get; set; }
    public int EstimatedDeliveryTimeMinutes { get; set; }
    public bool IsDeliveryEnabled { get; set; }
    public bool UseFreeDeliveryAboveMinimum { get; set; }
    public decimal FreeDeliveryMinimumValue { get; set; }
    public List<OpeningShiftResponse> OpeningShifts { get; set; } = [];
    public List<PaymentMethod> PayOnDeliveryMethods { get; set; } = [];
    public bool Closed { get; set; }
    public bool AutoAcceptOrders { get; set; }
    public TimeOnly? CashAutoCloseTime { get; set; }
    public bool CashAutoOpen { get; set; }
    public string? LogoUrl { get; set; }
    public string? CoverUrl { get; set; }
    public decimal CoverFocusX { get; set; } = RalriVan.Shared.Rules.MenuCoverRules.DefaultFocus;
    public decimal CoverFocusY { get; set; } = RalriVan.Shared.Rules.MenuCoverRules.DefaultFocus;
    public decimal CoverZoom { get; set; } = RalriVan.Shared.Rules.MenuCoverRules.DefaultZoom;
    public string? MenuNotice { get; set; }
    public string? PrimaryColor { get; set; }
    public MenuProductOrder MenuProductOrder { get; set; }
    public DateTimeOffset CreatedAt { get; set; }
    public DateTimeOffset? UpdatedAt { get; set; }

    /// <summary>
    /// The company as the settings pages read it, with its city as it is now and whether iFood and
    /// 99Food are linked.
    /// </summary>
    public CompanyResponse ToResponse(CityResponse? city, bool iFoodEnabled, bool food99Enabled) => new(
        Id, Name, TradeName, CGC, Phone, Email, Instagram, Facebook, Address, AddressNumber,
        AddressDistrict, AddressComplement, ZipCode, DeliveryFee, MinimumOrderValue,
        EstimatedDeliveryTimeMinutes, IsDeliveryEnabled, UseFreeDeliveryAboveMinimum,
        FreeDeliveryMinimumValue, [.. OpeningShifts], [.. PayOnDeliveryMethods], Closed, AutoAcceptOrders,
        CashAutoCloseTime, CashAutoOpen, LogoUrl, CoverUrl, CoverFocusX, CoverFocusY, CoverZoom,
        MenuNotice, PrimaryColor, MenuProductOrder, city!, CreatedAt, UpdatedAt, iFoodEnabled, food99Enabled);

    /// <summary>What the public menu (and the login page) sees; no city until one is stored.</summary>
    public MenuCompanyResponse ToMenuResponse(MenuCityResponse? city) => new(
        Name, TradeName, Phone, Instagram, Facebook, Address, AddressNumber, AddressDistrict,
        AddressComplement, city!, DeliveryFee, MinimumOrderValue, EstimatedDeliveryTimeMinutes,
        IsDeliveryEnabled, UseFreeDeliveryAboveMinimum, FreeDeliveryMinimumValue, [.. OpeningShifts],
        Closed, LogoUrl!, CoverUrl!, CoverFocusX, CoverFocusY, CoverZoom, MenuNotice!, PrimaryColor!,
        MenuProductOrder);
}
