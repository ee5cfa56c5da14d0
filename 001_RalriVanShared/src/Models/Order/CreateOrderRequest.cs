using System.ComponentModel.DataAnnotations;
using RalriVan.Shared.Enums;
using RalriVan.Shared.Models.OrderProduct;

namespace RalriVan.Shared.Models.Order;

/// <summary>
/// Positional record, so callers that construct it by position depend on this parameter order; new
/// members must go at the end with defaults. The System.ComponentModel.DataAnnotations import is
/// present, but no member carries an attribute, so none of the ranges noted beside the members
/// (such as BirthDay 1-31 and BirthMonth 1-12) are enforced by this type. NotifyOnCreate defaults
/// to true, and PaymentUpfront and WhatsAppUpdates default to false.
/// </summary>
public record CreateOrderRequest(
    string? CustomerName,
    string? CustomerPhone,
    Guid? TableId,                  // only when Source == Table
    string? DeliveryAddress,        // only when Source == (Delivery | Manual)
    Guid? NeighborhoodId,           // applied fee for Delivery orders
    decimal? Discount,              // optional fixed discount (R$)
    string? Observations,
    OrderSource Source,
    List<CreateOrderProductRequest> Products,
    PaymentMethod? PaymentMethod = null,  // optional payment method
    string? QrToken = null,
    decimal? ChangeFor = null,        // Cash payment — optional: amount the customer will pay with
    bool NotifyOnCreate = true,       // true = send the "received" notification at creation
    string? DeliveryAddressComplement = null,  // additional details for the DeliveryAddress (landmark, floor, block)
    Guid? ClientRequestId = null,     // idempotency key for a checkout created from a Cart/saved order
    string? DiscountReason = null,    // why the fixed discount (R$) was given (e.g. "Coupon 10%", "Influencer code")
    string? DeliveryNumber = null,    // street number for Delivery/Manual orders
    double? DeliveryLatitude = null,  // GPS coordinates
    double? DeliveryLongitude = null,
    bool PaymentUpfront = false,      // PostPayment only — an upfront Pix (before the restaurant confirms)
    bool WhatsAppUpdates = false,     // opted into WhatsApp order updates
    string? CouponCode = null,        // optional coupon code
    int? BirthDay = null,             // optional day-of-month (1-31) + month (1-12)
    int? BirthMonth = null);
