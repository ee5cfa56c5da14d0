// Stand-in for the backend API, written for RalriVan: an order, its lines and how they are priced.
using RalriVan.Shared.Enums;
using RalriVan.Shared.Exceptions;
using RalriVan.Shared.Models.Delivery;
using RalriVan.Shared.Models.Item;
using RalriVan.Shared.Models.Order;
using RalriVan.Shared.Models.OrderProduct;
using RalriVan.Shared.Models.Product;
using RalriVan.Shared.Models.SideDish;
using RalriVan.Shared.Models.Stock;
using RalriVan.Shared.Models.User;
using RalriVan.Shared.Rules;

namespace DegustApi.Store;

/// <summary>
/// What was saved for an order. Each line keeps the product, options, unit price and promotion it
/// was priced with (a line is priced again only when it is new or its options change); table,
/// neighborhood, customer, attendant and payments are kept by id, so a response shows them as they
/// are now. Totals are worked out by <see cref="OrderBook.Recompute"/> after every change.
/// </summary>
public sealed class OrderRecord
{
    public Guid Id { get; init; } = Guid.NewGuid();
    public int OrderNumber { get; init; }
    public OrderSource Source { get; init; }
    public OrderStatus Status { get; set; } = OrderStatus.Pending;
    public string? CustomerName { get; set; }
    public Guid? CustomerId { get; set; }
    public Guid? TableId { get; set; }
    public Guid? NeighborhoodId { get; set; }
    public string? DeliveryAddress { get; set; }
    public string? DeliveryAddressComplement { get; set; }
    public string? DeliveryNumber { get; set; }
    public string? Observation { get; set; }
    /// <summary>The manual discount (R$) as it was asked for; clamped when the totals are worked out.</summary>
    public decimal? RequestedDiscount { get; set; }
    public string? DiscountReason { get; set; }
    public string? CouponCode { get; set; }
    public CouponKind? CouponKind { get; set; }
    public decimal? CouponValue { get; set; }
    public List<OrderProductResponse> Lines { get; set; } = [];
    public decimal SubTotal { get; set; }
    public decimal? Freight { get; set; }
    public decimal? Discount { get; set; }
    public decimal TotalAmount { get; set; }
    public Guid? AttendantId { get; init; }
    public string? CancellationReason { get; set; }
    /// <summary>The own courier the order went out with (CourierEndpoints' assign); null when none.</summary>
    public Guid? CourierId { get; set; }
    public string? CourierName { get; set; }
    public CourierAssignmentStatus? CourierStatus { get; set; }
    public DateTimeOffset? CourierAssignedAt { get; set; }
    /// <summary>The quotes last given for a partner delivery, and the partner delivery asked for.</summary>
    public List<PartnerQuoteResponse> PartnerQuotes { get; set; } = [];
    public PartnerDeliveryRecord? Partner { get; set; }
    /// <summary>What an iFood or 99Food order brought from its platform; null for the store's own.</summary>
    public MarketplaceRecord? Marketplace { get; set; }
    public DateTimeOffset CreatedAt { get; init; }
    public DateTimeOffset? UpdatedAt { get; set; }

    public bool IsDelivery => NeighborhoodId is not null || !string.IsNullOrWhiteSpace(DeliveryAddress);

    /// <summary>Delivered, finished and cancelled orders leave the live lists after a while.</summary>
    public bool IsTerminal => Status is OrderStatus.Delivered or OrderStatus.Finished or OrderStatus.Cancelled;

    /// <summary>Σ approved payments.</summary>
    public decimal Paid(DataStore s) =>
        s.Payments.Where(p => p.OrderId == Id && p.Status == PaymentStatus.Approved).Sum(p => p.Amount);

    /// <summary>The order as the app reads it; <paramref name="warnings"/> only on the answer to the change that caused them.</summary>
    public OrderResponse ToResponse(DataStore s, List<StockWarningResponse>? warnings = null)
    {
        var neighborhood = s.Neighborhoods.FirstOrDefault(n => n.Id == NeighborhoodId)?.ToResponse(s);
        var attendant = s.FindUser(AttendantId ?? Guid.Empty);
        var response = new OrderResponse(
            Id, OrderNumber, SubTotal, Freight, Discount, TotalAmount, Status, Source, Observation,
            DeliveryAddress, DeliveryAddressComplement,
            [.. s.Payments.Where(p => p.OrderId == Id).OrderBy(p => p.CreatedAt).Select(p => p.ToResponse(s))],
            s.Tables.FirstOrDefault(t => t.Id == TableId)?.ToResponse(),
            neighborhood,
            null,
            s.Customers.FirstOrDefault(c => c.Id == CustomerId)?.ToResponse(),
            attendant is null ? null : new ApplicationUserResponse(attendant.Name, attendant.UserName, attendant.Active,
                attendant.TaxId, attendant.Address, attendant.CreatedAt, [.. attendant.Roles.Select(r => r.ToString())]),
            [.. Lines],
            CreatedAt, UpdatedAt)
        {
            CancellationReason = CancellationReason,
            StockWarnings = warnings is { Count: > 0 } ? warnings : null,
            DiscountReason = DiscountReason,
            CouponCode = CouponCode,
            CouponKind = CouponKind,
            CouponValue = CouponValue,
            CourierName = Partner?.CourierName ?? CourierName,
            CourierStatus = CourierStatus,
            DeliveryPartner = Partner?.Partner,
            PartnerDeliveryStatus = Partner?.Status,
            PartnerTrackingUrl = Partner?.TrackingUrl,
            PartnerDeliveryFee = Partner?.Fee,
            PartnerDropCode = Partner?.DropCode,
            DeliveryNumber = DeliveryNumber,
            DeliveryDistrict = neighborhood?.Name,
            DeliveryCity = neighborhood?.City?.Name,
            CustomerName = CustomerName,
        };
        return Marketplace?.ApplyTo(response) ?? response;
    }
}

/// <summary>
/// A delivery asked of a partner (Uber, iFood) from one of its quotes; its progress, courier, codes
/// and the customer's address change come from the partner (played by the /stub calls).
/// </summary>
public sealed class PartnerDeliveryRecord
{
    public DeliveryPartner Partner { get; init; }
    public string QuoteId { get; init; } = "";
    public PartnerDeliveryStatus Status { get; set; } = PartnerDeliveryStatus.Searching;
    public decimal? Fee { get; set; }
    public string? TrackingUrl { get; set; }
    public bool CancelRequested { get; set; }
    public DeliveryAddressChangeResponse? AddressChange { get; set; }
    public PartnerDeliveryDetails? Details { get; set; }
    public decimal? Tip { get; set; }
    public string? CourierNotes { get; set; }
    /// <summary>A refund asked of Uber (its answer would come later as Refund).</summary>
    public bool RefundSubmitted { get; set; }
    /// <summary>The reasons the partner takes to cancel this delivery (POST /stub/delivery/{orderId}/cancel-reasons).</summary>
    public List<DeliveryCancelReasonResponse> CancelReasons { get; set; } = [];
    public string? CourierName => Details?.CourierName;
    public string? DropCode => Details?.DropCode;

    /// <summary>A cancel names one of CancelReasons, or none when the partner lists none.</summary>
    public void CheckCancelReason(string? reasonCode)
    {
        if (string.IsNullOrWhiteSpace(reasonCode))
        {
            if (CancelReasons.Count > 0)
                DeliveryException.ThrowCancelReasonRequired();
        }
        else if (CancelReasons.All(r => r.Code != reasonCode))
            DeliveryException.ThrowInvalidCancelReason();
    }

    /// <summary>Uber takes a tip and notes while the delivery runs, and a refund request once it ended.</summary>
    public bool CanEdit => Partner == DeliveryPartner.Uber && PartnerDeliveryRules.IsActive(Status);
    public bool CanRequestRefund => Partner == DeliveryPartner.Uber && !RefundSubmitted && !PartnerDeliveryRules.IsActive(Status);

    public PartnerDeliveryResponse ToResponse() => new(
        Partner, Status, TrackingUrl, Fee, CancelRequested, AddressChange,
        Details?.CourierName, Details?.CourierPhone, Details?.CourierVehicle, Details?.CourierPhotoUrl,
        Details?.CourierLatitude, Details?.CourierLongitude, null, Details?.PickupEta, Details?.DropoffEta,
        Details?.ProofPhotoUrl, Tip, CourierNotes, null, RefundSubmitted, CanEdit, CanRequestRefund);
}

/// <summary>
/// The order rules of the stand-in, for the order endpoints (and the offline sync), inside
/// DataStore.Write: numbering, pricing a line with the shared rules (OptionDisplay, PizzaRules,
/// PromotionRules), the totals (OrderTotals, StoreRules.CalculateFreight, CouponRules), the
/// customer by phone and the table an order holds.
/// </summary>
public static class OrderBook
{
    public static OrderRecord Order(this DataStore s, Guid id) =>
        s.Orders.FirstOrDefault(o => o.Id == id) ?? throw OrderException.ThrowOrderNotFound();

    public static int NextOrderNumber(this DataStore s) => s.Orders.Count == 0 ? 1 : s.Orders.Max(o => o.OrderNumber) + 1;

    /// <summary>
    /// One line priced now: the product as it is, the options checked against its menu (pizza
    /// prices by PizzaRules), the unit price with the options and the best promotion running for
    /// the channel.
    /// </summary>
    public static OrderProductResponse PriceLine(this DataStore s, Guid productId, decimal quantity, List<OptionChoice>? choices,
        string? observation, Guid lineId, PromotionChannel channel, DateTimeOffset now)
    {
        if (quantity <= 0)
            OrderException.ThrowOrderInvalidQuantity();
        var product = s.Products.FirstOrDefault(p => p.Id == productId)?.ToResponse(s, now)
            ?? throw OrderException.ThrowOrderProductNotFound();
        var options = Options(product, choices);
        var price = OptionDisplay.UnitPrice(OptionDisplay.BasePrice(product), options);
        var promotion = PromotionRules.BestForUnit(s.Promotions, product.Id, product.Category?.Id, product.Price,
            product.Pizza is not null, price, channel, StoreRules.ToBrazil(now));
        return new OrderProductResponse(lineId, quantity, price, options, product, now, null,
            string.IsNullOrWhiteSpace(observation) ? null : observation.Trim(),
            UnitDiscount: promotion?.UnitDiscount ?? 0m, PromotionName: promotion?.PromotionName);
    }

    /// <summary>The chosen options as the menu has them; a choice the menu refuses says why.</summary>
    private static List<ItemResponse> Options(ProductResponse product, List<OptionChoice>? choices)
    {
        var chosen = (choices ?? []).Select(c =>
            new ItemResponse(c.ItemId, "", true, default, null, SideDishId: c.SideDishId, Quantity: c.Quantity)).ToList();
        if (OptionDisplay.Current(product, chosen) is { } options)
            return options;

        var groups = (product.SideDishes ?? []).Where(g => g.Active).ToList();
        foreach (var c in chosen)
        {
            var group = groups.FirstOrDefault(g => g.Id == c.SideDishId);
            if (group is null || c.Quantity < 1 || OptionDisplay.MenuItems(group).All(i => i.Id != c.Id))
                OptionException.ThrowOptionNotFound();
            if (c.Quantity > 1 && !group.RepeatOptions)
                OptionException.ThrowRepeatedChoice();
        }
        foreach (var group in groups)
        {
            var count = OptionDisplay.CountIn(group, chosen);
            if (count < group.MinSelection)
                OptionException.ThrowBelowMinimum(group.Name, group.MinSelection);
            if (group.MaxSelection > 0 && count > group.MaxSelection)
                OptionException.ThrowAboveMaximum(group.Name, group.MaxSelection);
        }
        var picks = chosen
            .Select(c => (Choice: c, Part: groups.First(g => g.Id == c.SideDishId).PizzaPart))
            .Where(x => x.Part is not null)
            .Select(x => new PizzaPick(x.Part!.Value, x.Choice.Id, x.Choice.Quantity))
            .ToList();
        throw OptionException.ThrowPizzaProblem(PizzaRules.Price(product.Pizza!, picks).Problem ?? PizzaProblem.MissingSize);
    }

    /// <summary>
    /// Subtotal from the lines; freight for delivery by the neighborhood and the company's rules;
    /// the coupon's discount on the new totals, else the manual one clamped; the total.
    /// </summary>
    public static void Recompute(this DataStore s, OrderRecord o)
    {
        o.SubTotal = o.Lines.Sum(l => OrderTotals.Line(l.Price, l.UnitDiscount, l.Quantity));
        var neighborhood = s.Neighborhoods.FirstOrDefault(n => n.Id == o.NeighborhoodId);
        o.Freight = o.IsDelivery
            ? StoreRules.CalculateFreight(o.SubTotal, neighborhood?.FixedDeliveryFee, neighborhood?.FreeDeliveryAbove,
                s.Company.DeliveryFee, s.Company.UseFreeDeliveryAboveMinimum, s.Company.FreeDeliveryMinimumValue)
            : null;
        o.Discount = o.CouponKind is { } kind
            ? CouponRules.Discount(kind, o.CouponValue ?? 0m, o.SubTotal, o.Freight ?? 0m)
            : o.RequestedDiscount is null ? null : OrderTotals.ClampDiscount(o.RequestedDiscount, o.SubTotal, o.Freight);
        o.TotalAmount = OrderTotals.Total(o.SubTotal, o.Freight, o.Discount);
    }

    /// <summary>The customer with this phone (digits compared), named now; a new one when none. Null without a phone.</summary>
    public static Guid? CustomerFor(this DataStore s, string? name, string? phone, DateTimeOffset now)
    {
        var digits = new string((phone ?? "").Where(char.IsDigit).ToArray());
        if (digits.Length == 0)
            return null;
        var customer = s.Customers.FirstOrDefault(c => new string(c.Phone.Where(char.IsDigit).ToArray()) == digits);
        if (customer is null)
        {
            customer = new CustomerRecord { Name = name?.Trim() ?? "", Phone = digits, CreatedAt = now };
            s.Customers.Add(customer);
        }
        else if (!string.IsNullOrWhiteSpace(name) && customer.Name != name.Trim())
        {
            customer.Name = name.Trim();
            customer.UpdatedAt = now;
        }
        return customer.Id;
    }

    /// <summary>An active, available table an order may take (it then sets it occupied); any other answers 409 mesa_indisponivel.</summary>
    public static TableRecord AvailableTable(this DataStore s, Guid tableId)
    {
        var table = s.Tables.FirstOrDefault(t => t.Id == tableId) ?? throw OrderException.ThrowOrderTableNotFound();
        if (!table.Active)
            OrderException.ThrowOrderTableInactive();
        if (table.Status != TableStatus.Available)
            OrderException.ThrowOrderTableUnavailable();
        return table;
    }

    /// <summary>The table is available again once no open order holds it.</summary>
    public static void FreeTable(this DataStore s, Guid? tableId, DateTimeOffset now)
    {
        if (s.Tables.FirstOrDefault(t => t.Id == tableId) is not { Status: TableStatus.Occupied } table
            || s.Orders.Any(o => o.TableId == tableId && o.Status is not (OrderStatus.Finished or OrderStatus.Cancelled)))
            return;
        table.Status = TableStatus.Available;
        table.UpdatedAt = now;
    }

    /// <summary>"2× Pizza", the way the kitchen and the toasts name a line.</summary>
    public static string LineText(OrderProductResponse line) =>
        line.Quantity == 1 ? line.Product.Name : $"{line.Quantity:0.###}× {line.Product.Name}";
}
