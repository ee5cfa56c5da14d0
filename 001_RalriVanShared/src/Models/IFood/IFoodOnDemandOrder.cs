/*
 * Order payload needing customer, delivery and items; payments, display id and string metadata are
 * optional.
 */
using System.ComponentModel.DataAnnotations;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace RalriVan.Shared.Models.IFood;

/// <summary>
/// Only Payments is dropped from JSON output when null.
/// </summary>
public record IFoodOnDemandOrder(
    [Required]
    IFoodOnDemandCustomer Customer,

    [Required]
    IFoodOnDemandDelivery Delivery,

    [Required]
    IReadOnlyList<IFoodOnDemandItem> Items,

    [property: JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    IFoodOnDemandPayments? Payments = null,

    string? DisplayId = null,

    IReadOnlyDictionary<string, string>? Metadata = null
);

/// <summary>
/// Validation requires a name of at most 256 characters and a phone.
/// </summary>
public record IFoodOnDemandCustomer(
    [Required]
    [StringLength(256)]
    string Name,

    [Required]
    IFoodOnDemandPhone Phone
);
