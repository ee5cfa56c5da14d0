/*
 * Checks the static delivery rules with xUnit, one case per theory row: partner-delivery states,
 * who dispatches an order, when a pickup code is awaited or needed, when a driver request can be
 * cancelled or tracked, and how a phone becomes a WhatsApp number and link. Further tests cover
 * which paths a blocked company can still reach and the codes that name a block reason.
 */
using RalriVan.Shared.Enums;
using RalriVan.Shared.Rules;

namespace RalriVan.Tests;

public class DeliveryTests
{
    /// <summary>
    /// Delivered is the one status counted as picked up but no longer active; Cancelled, Failed and
    /// null give false for both.
    /// </summary>
    [Theory]
    [InlineData(PartnerDeliveryStatus.Searching, true, false)]
    [InlineData(PartnerDeliveryStatus.GoingToPickup, true, false)]
    [InlineData(PartnerDeliveryStatus.PickedUp, true, true)]
    [InlineData(PartnerDeliveryStatus.InTransit, true, true)]
    [InlineData(PartnerDeliveryStatus.Delivered, false, true)]
    [InlineData(PartnerDeliveryStatus.Cancelled, false, false)]
    [InlineData(PartnerDeliveryStatus.Failed, false, false)]
    [InlineData(null, false, false)]
    public void Partner_delivery_is_active_until_it_ends_and_picked_up_from_collection(PartnerDeliveryStatus? status, bool active, bool pickedUp)
    {
        Assert.Equal(active, PartnerDeliveryRules.IsActive(status));
        Assert.Equal(pickedUp, PartnerDeliveryRules.IsPickedUp(status));
    }

    [Fact]
    public void Partner_name_comes_from_its_display_name()
    {
        // A missing partner gives string.Empty, not null.
        Assert.Equal("iFood", PartnerDeliveryRules.Name(DeliveryPartner.IFood));
        Assert.Equal(string.Empty, PartnerDeliveryRules.Name(null));
    }

    /// <summary>
    /// Type and deliveredBy match in any case, as the lower-case row shows. A null type with
    /// MERCHANT still leaves dispatch to the store, TAKEOUT never does, and a deliveredBy other
    /// than MERCHANT hands it to iFood. A Searching iFood partner takes it over; a Cancelled one or
    /// an Uber partner does not.
    /// </summary>
    [Theory]
    [InlineData(null, "MERCHANT", null, null, true)]
    [InlineData("delivery", "merchant", DeliveryPartner.Uber, PartnerDeliveryStatus.InTransit, true)]
    [InlineData("TAKEOUT", "MERCHANT", null, null, false)]
    [InlineData("DELIVERY", "ifood", null, null, false)]
    [InlineData("DELIVERY", "MERCHANT", DeliveryPartner.IFood, PartnerDeliveryStatus.Searching, false)]
    [InlineData("DELIVERY", "MERCHANT", DeliveryPartner.IFood, PartnerDeliveryStatus.Cancelled, true)]
    public void StoreDispatches_unless_iFood_delivers(string? orderType, string? deliveredBy, DeliveryPartner? partner, PartnerDeliveryStatus? status, bool expected)
    {
        Assert.Equal(expected, IFoodShippingRules.StoreDispatches(orderType, deliveredBy, partner, status));
        // For delivery orders the two rules must be exact opposites; rows whose type IsDelivery
        // rejects check StoreDispatches alone.
        if (IFoodShippingRules.IsDelivery(orderType))
            Assert.Equal(!expected, IFoodShippingRules.DeliveredByIFood(deliveredBy, partner, status));
    }

    /// <summary>
    /// In these rows a code is awaited while it is non-blank and unconfirmed and either iFood's
    /// driver is going to the origin or, for MERCHANT, the iFood partner is going to pickup. Once
    /// the driver has collected or arrived, or the partner has picked up, it is not, nor with
    /// MERCHANT and no partner.
    /// </summary>
    [Theory]
    [InlineData("1234", false, "IFOOD", null, null, IFoodDriverStatus.GoingToOrigin, true)]
    [InlineData("1234", false, "IFOOD", null, null, IFoodDriverStatus.Collected, false)]
    [InlineData("1234", false, "IFOOD", null, null, IFoodDriverStatus.ArrivedAtDestination, false)]
    [InlineData(" ", false, "IFOOD", null, null, null, false)]
    [InlineData("1234", true, "IFOOD", null, null, null, false)]
    [InlineData("1234", false, "MERCHANT", null, null, null, false)]
    [InlineData("1234", false, "MERCHANT", DeliveryPartner.IFood, PartnerDeliveryStatus.GoingToPickup, null, true)]
    [InlineData("1234", false, "MERCHANT", DeliveryPartner.IFood, PartnerDeliveryStatus.PickedUp, null, false)]
    public void AwaitsPickupCode_until_the_driver_or_partner_has_the_order(
        string pickupCode, bool confirmed, string deliveredBy, DeliveryPartner? partner, PartnerDeliveryStatus? partnerStatus, IFoodDriverStatus? driver, bool expected)
    {
        // The rows switch only between no confirmation and one fixed instant, so they test its
        // presence, not its time.
        DateTimeOffset? confirmedAt = confirmed ? new DateTimeOffset(2025, 1, 6, 20, 0, 0, TimeSpan.FromHours(-3)) : null;

        Assert.Equal(expected, IFoodShippingRules.AwaitsPickupCode(pickupCode, confirmedAt, deliveredBy, partner, partnerStatus, driver));
    }

    [Theory]
    [InlineData(OrderStatus.OutForDelivery, OrderStatus.Delivered, true)]
    [InlineData(OrderStatus.ReadyForDelivery, OrderStatus.Delivered, true)]
    [InlineData(OrderStatus.InPreparation, OrderStatus.Delivered, false)]
    [InlineData(OrderStatus.OutForDelivery, OrderStatus.Finished, false)]
    public void NeedsPickupCode_when_a_dispatched_order_is_marked_delivered(OrderStatus from, OrderStatus to, bool expected)
    {
        // A code is expected when an order ready for delivery or out for delivery moves to
        // Delivered; from InPreparation, or on a move to Finished, none is asked.
        Assert.Equal(expected, IFoodShippingRules.NeedsPickupCode(from, to));
    }

    /// <summary>
    /// Counter orders and an Uber partner are expected to be cancellable whatever the status, even
    /// PickedUp; for an iFood order with the iFood partner, Searching allows it and GoingToPickup
    /// does not.
    /// </summary>
    [Theory]
    [InlineData(OrderSource.Counter, DeliveryPartner.IFood, PartnerDeliveryStatus.PickedUp, true)]
    [InlineData(OrderSource.IFood, DeliveryPartner.Uber, PartnerDeliveryStatus.InTransit, true)]
    [InlineData(OrderSource.IFood, DeliveryPartner.IFood, PartnerDeliveryStatus.Searching, true)]
    [InlineData(OrderSource.IFood, DeliveryPartner.IFood, PartnerDeliveryStatus.GoingToPickup, false)]
    public void DriverRequestCancellable_for_the_iFood_partner_only_while_searching(OrderSource source, DeliveryPartner? partner, PartnerDeliveryStatus? status, bool expected)
    {
        Assert.Equal(expected, IFoodShippingRules.DriverRequestCancellable(source, partner, status));
    }

    /// <summary>
    /// Tracking needs OutForDelivery. With IFOOD delivering, a driver status such as Collected is
    /// required, and ReturnedToOrigin or none fails; with MERCHANT, the iFood partner must be
    /// InTransit, so Searching or an Uber partner fails.
    /// </summary>
    [Theory]
    [InlineData(OrderStatus.OutForDelivery, "IFOOD", IFoodDriverStatus.Collected, null, null, true)]
    [InlineData(OrderStatus.OutForDelivery, "IFOOD", IFoodDriverStatus.ReturnedToOrigin, null, null, false)]
    [InlineData(OrderStatus.OutForDelivery, "IFOOD", null, null, null, false)]
    [InlineData(OrderStatus.Finished, "IFOOD", IFoodDriverStatus.Collected, null, null, false)]
    [InlineData(OrderStatus.OutForDelivery, "MERCHANT", null, DeliveryPartner.IFood, PartnerDeliveryStatus.InTransit, true)]
    [InlineData(OrderStatus.OutForDelivery, "MERCHANT", null, DeliveryPartner.IFood, PartnerDeliveryStatus.Searching, false)]
    [InlineData(OrderStatus.OutForDelivery, "MERCHANT", null, DeliveryPartner.Uber, PartnerDeliveryStatus.InTransit, false)]
    public void Trackable_while_an_iFood_driver_or_partner_is_on_the_way(
        OrderStatus status, string deliveredBy, IFoodDriverStatus? driver, DeliveryPartner? partner, PartnerDeliveryStatus? partnerStatus, bool expected)
    {
        Assert.Equal(expected, IFoodShippingRules.Trackable(status, deliveredBy, driver, partner, partnerStatus));
    }

    /// <summary>
    /// Counter orders allow a courier but no iFood driver. iFood orders the store delivers
    /// (MERCHANT in any case, with a DELIVERY or null type) allow both; IFOOD delivery or TAKEOUT
    /// allow neither.
    /// </summary>
    [Theory]
    [InlineData(OrderSource.Counter, null, null, true, false)]
    [InlineData(OrderSource.IFood, "DELIVERY", "merchant", true, true)]
    [InlineData(OrderSource.IFood, null, "MERCHANT", true, true)]
    [InlineData(OrderSource.IFood, "DELIVERY", "IFOOD", false, false)]
    [InlineData(OrderSource.IFood, "TAKEOUT", "MERCHANT", false, false)]
    public void Courier_and_iFood_driver_only_for_orders_the_store_delivers(OrderSource source, string? orderType, string? deliveredBy, bool courier, bool driver)
    {
        Assert.Equal(courier, IFoodShippingRules.CourierAllowed(source, orderType, deliveredBy));
        Assert.Equal(driver, IFoodShippingRules.CanRequestDriver(source, orderType, deliveredBy));
        // With a fixed non-blank iFood order id, AcceptsDeliveryCode is expected to agree with
        // CanRequestDriver on every row.
        Assert.Equal(driver, IFoodShippingRules.AcceptsDeliveryCode(source, "ifood-1", orderType, deliveredBy));
    }

    [Fact]
    public void AcceptsDeliveryCode_needs_the_iFood_order_id()
    {
        // A whitespace-only id is enough to refuse the code, even for an iFood DELIVERY the store
        // delivers.
        Assert.False(IFoodShippingRules.AcceptsDeliveryCode(OrderSource.IFood, " ", "DELIVERY", "MERCHANT"));
    }

    /// <summary>
    /// Separators and a leading +55 are dropped and 55 is put in front once, so both formatted
    /// mobiles give the same digits. A 10-digit number is kept. The 11-digit row whose subscriber
    /// part starts with 8 rather than 9 gives null, as do "123" and null.
    /// </summary>
    [Theory]
    [InlineData("(11) 98765-4321", "5511987654321")]
    [InlineData("+55 11 98765-4321", "5511987654321")]
    [InlineData("11 8765-4321", "551187654321")]
    [InlineData("11 88765-4321", null)]
    [InlineData("123", null)]
    [InlineData(null, null)]
    public void WhatsAppNumber_adds_the_country_code_to_a_brazilian_phone(string? phone, string? expected)
    {
        Assert.Equal(expected, OrderTrackingLinks.WhatsAppNumber(phone));
    }

    [Fact]
    public void WhatsApp_link_escapes_the_text_and_marketplaces_hide_the_phone()
    {
        // The text is percent-encoded as UTF-8: á becomes %C3%A1, the comma %2C, the space %20 and
        // # %23. An unusable phone gives no link. IFood and Food99 sources are expected to have no
        // customer phone, WhatsApp ones to have one.
        Assert.Equal("https://wa.me/5511987654321?text=Ol%C3%A1%2C%20pedido%20%2312",
            OrderTrackingLinks.WhatsApp("(11) 98765-4321", "Olá, pedido #12"));
        Assert.Null(OrderTrackingLinks.WhatsApp("123", "Olá"));
        Assert.False(OrderTrackingLinks.HasCustomerPhone(OrderSource.IFood));
        Assert.False(OrderTrackingLinks.HasCustomerPhone(OrderSource.Food99));
        Assert.True(OrderTrackingLinks.HasCustomerPhone(OrderSource.WhatsApp));
    }

    /// <summary>
    /// While payment is overdue, login, token refresh and paths below the billing route stay
    /// reachable in any letter case. billingx, which only shares the prefix, stays closed, as do
    /// orders. A Disabled company is expected to have nothing open, not even login.
    /// </summary>
    [Theory]
    [InlineData(CompanyBlockReason.OverduePayment, "/api/v1/auth/login", true)]
    [InlineData(CompanyBlockReason.OverduePayment, "/API/V1/Auth/RefreshToken", true)]
    [InlineData(CompanyBlockReason.OverduePayment, "/api/v1/company/billing/invoices", true)]
    [InlineData(CompanyBlockReason.OverduePayment, "/api/v1/company/billingx", false)]
    [InlineData(CompanyBlockReason.OverduePayment, "/api/v1/orders", false)]
    [InlineData(CompanyBlockReason.Disabled, "/api/v1/auth/login", false)]
    public void Company_blocked_for_overdue_payment_keeps_login_and_billing_open(CompanyBlockReason reason, string path, bool open)
    {
        Assert.Equal(open, CompanyBlockRules.OpenWhileBlocked(reason, path));
    }

    [Theory]
    [InlineData(CompanyBlockReason.OverduePayment, "pagamento_pendente")]
    [InlineData(CompanyBlockReason.Disabled, "empresa_desativada")]
    public void Company_block_code_round_trips_through_the_header(CompanyBlockReason reason, string code)
    {
        // CodeOf gives a lower-case code for each reason and ReasonOf maps it back, but the
        // upper-cased code gives null, so ReasonOf matches case-sensitively.
        Assert.Equal(code, CompanyBlockRules.CodeOf(reason));
        Assert.Equal(reason, CompanyBlockRules.ReasonOf(CompanyBlockRules.CodeOf(reason)));
        Assert.Null(CompanyBlockRules.ReasonOf(code.ToUpperInvariant()));
    }
}
