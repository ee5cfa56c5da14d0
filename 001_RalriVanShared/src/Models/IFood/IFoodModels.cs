/*
 * Immutable records for merchant data (summary, address, per-operation sales channels, full
 * details) and a pause request whose duration carries a DataAnnotations range check.
 */
using RalriVan.Shared.Enums;
using System.ComponentModel.DataAnnotations;

namespace RalriVan.Shared.Models.IFood;

public record IFoodMerchantSummary(string Id, string Name, string CorporateName);

/// <summary>
/// Nullable coordinates keep a missing location distinct from 0,0.
/// </summary>
public record IFoodMerchantAddress(string Street, string Number, string District, string City, string State, 
    string PostalCode, string Country, double? Latitude, double? Longitude);

public record IFoodMerchantChannel(string Name, bool Enabled);

public record IFoodMerchantOperation(string Name, List<IFoodMerchantChannel> SalesChannels);

public record IFoodMerchantDetails(string Id, string Name, string CorporateName, string Description, 
    decimal? AverageTicket, bool? Exclusive, string Type, string Status, string CreatedAt, 
    IFoodMerchantAddress Address, List<IFoodMerchantOperation> Operations);

/// <summary>
/// A DataAnnotations validator rejects Minutes below 1; for example, 0 fails with the Portuguese
/// message. Reason may be omitted and is then null.
/// </summary>
public record IFoodPauseRequest(
    [Range(1, int.MaxValue, ErrorMessage = "A duração deve ser maior que zero.")] int Minutes, 
    string Description, 
    IFoodPauseReason? Reason = null);
