/*
 * Immutable positional records that hold phone, delivery, address, coordinate, item and payment
 * data for System.Text.Json; a delivery nests an address, which nests coordinates.
 */
using System.Text.Json.Serialization;

namespace RalriVan.Shared.Models.IFood;

public record IFoodOnDemandPhone(string CountryCode, string AreaCode, string Number, string Type);

public record IFoodOnDemandDelivery(
    decimal MerchantFee,
    string QuoteId,
    IFoodOnDemandAddress DeliveryAddress);

/// <summary>
/// When postal code, complement or reference is null, it is left out of the written JSON rather
/// than written as null.
/// </summary>
public record IFoodOnDemandAddress(
    [property: JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)] string? PostalCode,
    string StreetNumber,
    string StreetName,
    [property: JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)] string? Complement,
    [property: JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)] string? Reference,
    string Neighborhood,
    string City,
    string State,
    string Country,
    IFoodOnDemandCoordinates Coordinates);

public record IFoodOnDemandCoordinates(double Latitude, double Longitude);

/// <summary>
/// The four prices are stored as given; nothing here computes or checks TotalPrice.
/// </summary>
public record IFoodOnDemandItem(
    Guid Id,
    string Name,
    string ExternalCode,
    int Quantity,
    decimal UnitPrice,
    decimal Price,
    decimal OptionsPrice,
    decimal TotalPrice);

public record IFoodOnDemandPayments(
    IReadOnlyList<IFoodOnDemandPaymentMethod> Methods);
