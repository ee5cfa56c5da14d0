/*
 * Bundles a company's profile, contact, address, delivery and payment settings, plus an optional
 * uploaded logo, into one update request.
 */
using RalriVan.Shared.Enums;
using Microsoft.AspNetCore.Http;

namespace RalriVan.Shared.Models.Company;

/// <summary>
/// Because Logo is an IFormFile, this record binds from multipart form data; CityId,
/// PayOnDeliveryMethods and Closed are nullable, so they may be omitted.
/// </summary>
public record UpdateCompanyRequest(
    IFormFile? Logo,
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
    Guid? CityId,
    decimal DeliveryFee,
    decimal MinimumOrderValue,
    int EstimatedDeliveryTimeMinutes,
    bool IsDeliveryEnabled,
    bool UseFreeDeliveryAboveMinimum,
    decimal FreeDeliveryMinimumValue,
    List<PaymentMethod>? PayOnDeliveryMethods,
    bool? Closed,
    string PrimaryColor);
