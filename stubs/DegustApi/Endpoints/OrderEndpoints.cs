// Stand-in for the backend API, written for RalriVan: /api/v1/order (take, edit, status, items,
// lists, search, tracking link) and what a customer does from a table's menu (POST
// /stub/table/{qrToken}/call-waiter, /stub/table/{qrToken}/items).
using DegustApi.Errors;
using DegustApi.Hubs;
using DegustApi.Security;
using DegustApi.Store;
using RalriVan.Shared.Enums;
using RalriVan.Shared.Exceptions;
using RalriVan.Shared.Models.Item;
using RalriVan.Shared.Models.Order;
using RalriVan.Shared.Models.OrderProduct;
using RalriVan.Shared.Models.Stock;
using RalriVan.Shared.Rules;

namespace DegustApi.Endpoints;

/// <summary>
/// Orders are numbered, priced and totalled here (<see cref="OrderBook"/>); a table order holds its
/// table until it is finished or cancelled; stock is taken by <see cref="StockLedger"/> and given
/// back on cancellation. Every change raises the hub event the app listens for (NewOrder,
/// OrderChanged, OrderStatusChanged, KitchenItemsAdded, OrderReady, OrderItemsUnavailable; the
/// table menu's calls WaiterCalled and WaiterItemsAdded).
/// </summary>
public static class OrderEndpoints
{
    public static IEndpointRouteBuilder MapOrderEndpoints(this IEndpointRouteBuilder app)
    {
        var order = app.MapGroup("/api/v1/order");

        // Term: customer name or phone, address, or the order number. Newest first.
        order.MapPost("/search", (OrderFilterRequest filter, DataStore store) => store.Read(s =>
        {
            var status = Parse<OrderStatus>(filter.Status);
            var source = Parse<OrderSource>(filter.Source);
            var term = filter.SearchTerm?.Trim();
            var digits = new string((term ?? "").Where(char.IsDigit).ToArray());
            // Typed as a number ("#123"), the term's digits find the order number.
            var numeric = (term ?? "").All(ch => char.IsDigit(ch) || ch is ' ' or '#');
            return Paging.Page(s.Orders
                .Where(o => status is null || o.Status == status)
                .Where(o => source is null || o.Source == source)
                .Where(o => filter.DateFrom is null || o.CreatedAt >= filter.DateFrom)
                .Where(o => filter.DateTo is null || o.CreatedAt <= filter.DateTo)
                .Select(o => o.ToResponse(s))
                .Where(o => filter.Payment switch
                {
                    null or "" => true,
                    "Paid" => FullyPaid(o),
                    _ => o.Status != OrderStatus.Cancelled && !FullyPaid(o),
                })
                .Where(o => string.IsNullOrEmpty(term)
                    || (o.CustomerName ?? o.Customer?.Name ?? "").Contains(term, StringComparison.OrdinalIgnoreCase)
                    || (o.Customer?.Phone.Contains(term) ?? false)
                    || (o.DeliveryAddress?.Contains(term, StringComparison.OrdinalIgnoreCase) ?? false)
                    || (numeric && digits.Length > 0 && o.OrderNumber.ToString() == digits))
                .OrderByDescending(o => o.CreatedAt), filter.PageIndex, filter.PageSize);
        }));

        // Open orders always; delivered, finished and cancelled ones only when they changed since terminalFrom.
        order.MapGet("/list", (string[]? statuses, DateTimeOffset? terminalFrom, DataStore store) => store.Read(s =>
        {
            var wanted = (statuses ?? []).Select(n => Parse<OrderStatus>(n)!.Value).ToHashSet();
            return s.Orders
                .Where(o => wanted.Count == 0 || wanted.Contains(o.Status))
                .Where(o => !o.IsTerminal || terminalFrom is null || (o.UpdatedAt ?? o.CreatedAt) >= terminalFrom)
                .OrderBy(o => o.CreatedAt)
                .Select(o => o.ToResponse(s))
                .ToList();
        }));

        order.MapPost("", async (CreateOrderRequest request, HttpContext http, DataStore store, TimeProvider clock, HubNotifier hub) =>
        {
            var now = clock.GetUtcNow();
            var (created, isNew) = store.Write(s => Take(s, request, CurrentUser.Of(http.User, s), now));
            if (isNew)
                await hub.NewOrderAsync(new NewOrderNotification(created.OrderNumber, created.Table?.Number, created.Source.ToString(), now.UtcDateTime));
            return Results.Ok(created);
        });

        // Only what is sent changes; products are the whole new list. A status sent with the
        // cancellation reason moves the order through the steps the app offers.
        order.MapPatch("/{id:guid}", async (Guid id, UpdateOrderRequest request, HttpContext http, DataStore store, TimeProvider clock, HubNotifier hub) =>
        {
            var now = clock.GetUtcNow();
            var change = store.Write(s =>
            {
                var o = s.Order(id);
                var user = CurrentUser.Of(http.User, s);
                var before = o.Status;
                var edited = HasEdits(request);
                List<string> kitchenAdded = [];
                List<StockWarningResponse>? warnings = null;
                List<PaymentRecord> returned = [];
                if (edited)
                    (kitchenAdded, warnings, returned) = Edit(s, o, request, user.UserName, now);
                var moved = request.Status is { } status && status != o.Status;
                if (moved)
                    returned.AddRange(Move(s, o, request.Status!.Value, request, user.UserName, now));
                if (edited || moved)
                    o.UpdatedAt = now;
                var table = s.Tables.FirstOrDefault(t => t.Id == o.TableId);
                return (Order: o.ToResponse(s, warnings), Before: before, Edited: edited, Moved: moved,
                    Kitchen: table is null ? [] : kitchenAdded, Returned: PaymentChanges(returned, o));
            });
            var o = change.Order;
            if (change.Edited)
                await hub.OrderChangedAsync(new OrderChangedNotification(o.OrderNumber, o.Table?.Number, o.Source.ToString(), now.UtcDateTime));
            if (change.Kitchen.Count > 0)
                await hub.KitchenItemsAddedAsync(new KitchenItemsAddedNotification(o.Id, o.Table!.Number, now, change.Kitchen));
            if (change.Moved)
                await StatusChangedAsync(hub, o, now);
            await PaymentEvents(hub, change.Returned, now);
            return Results.Ok(o);
        });

        // Quantity 0 (or less) takes the line out; removeSideItemIds take options out and lower
        // the price by them; a quantity can only go down here.
        order.MapPost("/{orderId:guid}/items/edit", async (Guid orderId, OrderItemsEditRequest request, HttpContext http, DataStore store, TimeProvider clock, HubNotifier hub) =>
        {
            var now = clock.GetUtcNow();
            var change = store.Write(s =>
            {
                var o = s.Order(orderId);
                var user = CurrentUser.Of(http.User, s);
                EnsureEditable(o);
                if (o.Source == OrderSource.IFood)
                    OrderException.ThrowCannotEditIFoodItems();

                var edits = request.Items.GroupBy(e => e.OrderProductId).ToDictionary(g => g.Key, g => g.Last());
                if (edits.Keys.Any(k => o.Lines.All(l => l.Id != k)))
                    OrderException.ThrowOrderProductNotFound();
                var lines = new List<OrderProductResponse>();
                var removed = new List<string>();
                foreach (var line in o.Lines)
                {
                    if (!edits.TryGetValue(line.Id, out var edit))
                    {
                        lines.Add(line);
                        continue;
                    }
                    if (edit.Quantity <= 0)
                    {
                        removed.Add(OrderBook.LineText(line));
                        continue;
                    }
                    var next = line;
                    if (edit.RemoveSideItemIds is { Count: > 0 } ids)
                    {
                        var options = line.Items ?? [];
                        if (options.Any(i => ids.Contains(i.Id) && i.PizzaPart is not null))
                            OrderException.ThrowCannotEditPizzaOptions();
                        var price = Math.Max(0m, line.Price - options.Where(i => ids.Contains(i.Id)).Sum(OptionDisplay.Total));
                        removed.AddRange(options.Where(i => ids.Contains(i.Id)).Select(i => $"{OptionDisplay.Text(i)} ({line.Product.Name})"));
                        next = next with
                        {
                            Items = [.. options.Where(i => !ids.Contains(i.Id))],
                            Price = price,
                            UnitDiscount = OrderTotals.ClampUnitDiscount(line.UnitDiscount, price),
                        };
                    }
                    if (edit.Quantity < line.Quantity)
                    {
                        removed.Add($"{line.Quantity - edit.Quantity:0.###}× {line.Product.Name}");
                        next = next with { Quantity = edit.Quantity };
                    }
                    lines.Add(next == line ? line : next with { UpdatedAt = now });
                }
                var warnings = Restock(s, o, lines, user.UserName, now);
                o.Lines = lines;
                var returned = Reprice(s, o, now);
                o.UpdatedAt = now;
                var table = s.Tables.FirstOrDefault(t => t.Id == o.TableId);
                // Taken out by the kitchen: the dish or option is not available.
                var unavailable = user.Roles.Contains(Role.Chef) ? removed : [];
                return (Order: o.ToResponse(s, warnings), Unavailable: unavailable, TableNumber: table?.Number, Returned: PaymentChanges(returned, o));
            });
            var o = change.Order;
            await hub.OrderChangedAsync(new OrderChangedNotification(o.OrderNumber, o.Table?.Number, o.Source.ToString(), now.UtcDateTime));
            if (change.Unavailable.Count > 0)
                await hub.OrderItemsUnavailableAsync(new OrderItemsUnavailableNotification(o.Id, o.OrderNumber, change.TableNumber, change.Unavailable, now));
            await PaymentEvents(hub, change.Returned, now);
            return Results.Ok(o);
        });

        // Lines ready in the kitchen; once no kitchen line is waiting, the order is ready.
        order.MapPost("/{orderId:guid}/items/prepare", async (Guid orderId, OrderItemRequest request, DataStore store, TimeProvider clock, HubNotifier hub) =>
        {
            var now = clock.GetUtcNow();
            var (o, ready) = store.Write(s =>
            {
                var o = s.Order(orderId);
                EnsureEditable(o);
                if (request.OrderProductIds.Any(id => o.Lines.All(l => l.Id != id)))
                    OrderException.ThrowOrderProductNotFound();
                var waiting = WaitsForKitchen(o);
                o.Lines = [.. o.Lines.Select(l => request.OrderProductIds.Contains(l.Id) && !l.Prepared
                    ? l with { Prepared = true, UpdatedAt = now }
                    : l)];
                o.UpdatedAt = now;
                return (o.ToResponse(s), waiting && !WaitsForKitchen(o));
            });
            await hub.OrderChangedAsync(new OrderChangedNotification(o.OrderNumber, o.Table?.Number, o.Source.ToString(), now.UtcDateTime));
            if (ready)
                await hub.OrderReadyAsync(new OrderReadyNotification(o.Id, o.OrderNumber, o.Table?.Number, o.Source.ToString(), now));
            return Results.Ok(o);
        });

        // The customer's page of the order on the store's own address, and a WhatsApp message with
        // it when the order has a phone that WhatsApp takes.
        order.MapGet("/{orderId:guid}/tracking-link", (Guid orderId, HttpRequest http, DataStore store) => store.Read(s =>
        {
            var o = s.Order(orderId).ToResponse(s);
            var url = $"{http.Scheme}://{http.Host}/pedido/{o.Id}";
            var name = string.IsNullOrWhiteSpace(s.Company.TradeName) ? s.Company.Name : s.Company.TradeName;
            var text = $"Olá! Acompanhe seu pedido #{o.OrderNumber} na {name}: {url}";
            var phone = OrderTrackingLinks.HasCustomerPhone(o.Source) ? o.Customer?.Phone : null;
            return new OrderTrackingLinkResponse(url, OrderTrackingLinks.WhatsApp(phone, text)!);
        }));

        var stub = app.MapGroup("/stub").AllowAnonymous();

        // The customer pressed "chamar garçom" on the table's menu ({base}/mesa/{qrToken}).
        stub.MapPost("/table/{qrToken}/call-waiter", async (string qrToken, DataStore store, TimeProvider clock, HubNotifier hub) =>
        {
            var table = store.Read(s => s.Tables.FirstOrDefault(t => t.QrToken == qrToken && t.Active)) ?? throw OrderException.ThrowOrderTableNotFound();
            await hub.WaiterCalledAsync(new WaiterCalledNotification(table.Number, table.Number, clock.GetUtcNow()));
            return Results.NoContent();
        });

        // The customer added items from the table's menu: they join the table's open order (or
        // start one) unconfirmed, until the waiter saves the order.
        stub.MapPost("/table/{qrToken}/items", async (string qrToken, List<CreateOrderProductRequest> items, DataStore store, TimeProvider clock, HubNotifier hub) =>
        {
            var now = clock.GetUtcNow();
            var (order, added) = store.Write(s =>
            {
                var table = s.Tables.FirstOrDefault(t => t.QrToken == qrToken && t.Active) ?? throw OrderException.ThrowOrderTableNotFound();
                if (items.Count == 0)
                    OrderException.ThrowOrderNoProducts();
                var o = s.Orders.FirstOrDefault(o => o.TableId == table.Id && o.Status is not (OrderStatus.Finished or OrderStatus.Cancelled));
                if (o is null)
                {
                    o = new OrderRecord { OrderNumber = s.NextOrderNumber(), Source = OrderSource.Table, TableId = table.Id, CreatedAt = now };
                    table.Status = TableStatus.Occupied;
                    table.UpdatedAt = now;
                    s.Orders.Add(o);
                }
                var channel = PromotionRules.ChannelOf(o.Source, true);
                var lines = items.Select(p => s.PriceLine(p.ProductId, p.Quantity, p.Items, p.Observation, p.ExternalId ?? Guid.NewGuid(), channel, now)
                    with { Confirmed = false }).ToList();
                o.Lines = [.. o.Lines, .. lines];
                s.Recompute(o);
                o.UpdatedAt = now;
                return (o.ToResponse(s), lines.Select(OrderBook.LineText).ToList());
            });
            await hub.OrderChangedAsync(new OrderChangedNotification(order.OrderNumber, order.Table!.Number, order.Source.ToString(), now.UtcDateTime));
            await hub.WaiterItemsAddedAsync(new WaiterItemsAddedNotification(order.Table.Number, now, added));
            return Results.Ok(order);
        });

        return app;
    }

    /// <summary>
    /// A new order from the request: numbered, priced and totalled, holding its table, taking its
    /// stock (POST /order; the offline sync passes the id and time the app took it with). A resend
    /// of lines already taken answers the order they are in, with IsNew false.
    /// </summary>
    internal static (OrderResponse Order, bool IsNew) Take(DataStore s, CreateOrderRequest request, UserRecord user,
        DateTimeOffset now, Guid? id = null, DateTimeOffset? createdAt = null)
    {
        // A resend of lines already taken (same external ids) answers the order they are in.
        var lineIds = (request.Products ?? []).Select(p => p.ExternalId).OfType<Guid>().ToHashSet();
        if (s.Orders.FirstOrDefault(o => o.Lines.Any(l => lineIds.Contains(l.Id))) is { } sent)
            return (sent.ToResponse(s), false);
        if (request.Products is not { Count: > 0 })
            OrderException.ThrowOrderNoProducts();

        var table = request.TableId is { } tableId ? s.AvailableTable(tableId) : null;
        if (request.NeighborhoodId is { } neighborhoodId && s.Neighborhoods.All(n => n.Id != neighborhoodId))
            NeighborhoodException.ThrowNeighborhoodNotFound();
        var channel = PromotionRules.ChannelOf(request.Source, table is not null);
        var o = new OrderRecord
        {
            Id = id ?? Guid.NewGuid(),
            OrderNumber = s.NextOrderNumber(),
            Source = request.Source,
            Status = s.Company.AutoAcceptOrders ? OrderStatus.InPreparation : OrderStatus.Pending,
            CustomerName = Text(request.CustomerName),
            TableId = table?.Id,
            NeighborhoodId = request.NeighborhoodId,
            DeliveryAddress = Text(request.DeliveryAddress),
            DeliveryAddressComplement = Text(request.DeliveryAddressComplement),
            DeliveryNumber = Text(request.DeliveryNumber),
            Observation = Text(request.Observations),
            RequestedDiscount = request.Discount,
            DiscountReason = Text(request.DiscountReason),
            Lines = [.. request.Products.Select(p =>
                s.PriceLine(p.ProductId, p.Quantity, p.Items, p.Observation, p.ExternalId ?? Guid.NewGuid(), channel, now))],
            AttendantId = user.Id,
            CreatedAt = createdAt ?? now,
        };
        s.Recompute(o);
        if (!string.IsNullOrWhiteSpace(request.CouponCode))
        {
            ApplyCoupon(s, o, request.CouponCode);
            s.Recompute(o);
        }

        var warnings = StockLedger.Consume(s, o.Id, o.OrderNumber, o.Lines, user.UserName, now);
        o.CustomerId = s.CustomerFor(o.CustomerName, request.CustomerPhone, now);
        if (table is not null)
        {
            table.Status = TableStatus.Occupied;
            table.UpdatedAt = now;
        }
        s.Orders.Add(o);
        // Paid on delivery: the method chosen waits as a pending payment of the whole order.
        if (request.PaymentMethod is { } method and not PaymentMethod.Online && Guid.NewGuid() is var paymentId)
            s.Payments.Add(new PaymentRecord
            {
                Id = paymentId, ExternalReference = paymentId.ToString("N"),
                Number = s.NextPaymentNumber(), OrderId = o.Id, Method = method, Amount = o.TotalAmount,
                ChangeFor = method == PaymentMethod.Cash ? request.ChangeFor : null,
                OperatorName = user.Name, CreatedAt = now,
            });
        return (o.ToResponse(s, warnings), true);
    }

    private static T? Parse<T>(string? name) where T : struct, Enum =>
        string.IsNullOrWhiteSpace(name) ? null
        : Enum.TryParse<T>(name.Trim(), ignoreCase: true, out var value) && Enum.IsDefined(value) ? value
        : throw new ValidationException(new(ApiErrors.UnreadableBodyMessage, null, [new(typeof(T).Name, $"Valor desconhecido: {name}.")]));

    private static bool FullyPaid(OrderResponse o) =>
        o.TotalAmount > 0 && o.Payments.Where(p => p.Status == PaymentStatus.Approved).Sum(p => p.Amount) >= o.TotalAmount;

    private static string? Text(string? value) => string.IsNullOrWhiteSpace(value) ? null : value.Trim();

    private static bool HasEdits(UpdateOrderRequest r) =>
        r.CustomerName is not null || r.CustomerPhone is not null || r.DeliveryAddress is not null || r.Observation is not null
        || r.TableId is not null || r.NeighborhoodId is not null || r.Discount is not null || r.Products is not null
        || r.DeliveryAddressComplement is not null || r.DiscountReason is not null || r.DeliveryNumber is not null;

    private static void EnsureEditable(OrderRecord o)
    {
        if (o.Status == OrderStatus.Cancelled)
            OrderException.ThrowCannotModifyCancelledOrder();
        if (o.Status == OrderStatus.Finished)
            OrderException.ThrowCannotModifyFinalizedOrder();
    }

    private static bool WaitsForKitchen(OrderRecord o) => o.Lines.Any(l => l.Confirmed && l.Product.SendToKitchen && !l.Prepared);

    /// <summary>
    /// The fields sent, then the products: a line sent with its id and the same options keeps its
    /// price and promotion (quantity and observation may change); a new line, or one whose options
    /// changed, is priced now. Returns the kitchen lines added, the stock warnings and the
    /// payments given back when the total fell below what was paid.
    /// </summary>
    internal static (List<string> Kitchen, List<StockWarningResponse>? Warnings, List<PaymentRecord> Returned) Edit(
        DataStore s, OrderRecord o, UpdateOrderRequest r, string userName, DateTimeOffset now)
    {
        EnsureEditable(o);
        if (r.Products is not null && o.Source == OrderSource.IFood)
            OrderException.ThrowCannotEditIFoodItems();
        if (r.NeighborhoodId is { } neighborhoodId && s.Neighborhoods.All(n => n.Id != neighborhoodId))
            NeighborhoodException.ThrowNeighborhoodNotFound();
        var table = r.TableId is { } tableId && tableId != o.TableId ? s.AvailableTable(tableId) : null;

        List<OrderProductResponse>? lines = null;
        List<string> kitchen = [];
        if (r.Products is not null)
        {
            if (r.Products.Count == 0)
                OrderException.ThrowOrderNoProducts();
            var channel = PromotionRules.ChannelOf(o.Source, (table?.Id ?? o.TableId) is not null);
            var current = o.Lines.ToList();
            lines = [];
            foreach (var p in r.Products)
            {
                var key = OptionDisplay.Key((p.Items ?? []).Select(c =>
                    new ItemResponse(c.ItemId, "", true, default, null, SideDishId: c.SideDishId, Quantity: c.Quantity)));
                var observation = Text(p.Observation);
                var existing = p.Id is { } lineId
                    ? current.FirstOrDefault(l => l.Id == lineId && l.Product.Id == p.ProductId)
                    : current.FirstOrDefault(l => l.Product.Id == p.ProductId && l.Observation == observation && OptionDisplay.Key(l.Items) == key);
                if (existing is not null)
                    current.Remove(existing);
                if (existing is not null && OptionDisplay.Key(existing.Items) == key)
                {
                    if (p.Quantity <= 0)
                        OrderException.ThrowOrderInvalidQuantity();
                    // A line the customer added from the table's menu is confirmed by the waiter's save.
                    if (existing.Product.SendToKitchen && (!existing.Confirmed || p.Quantity > existing.Quantity))
                        kitchen.Add($"{(existing.Confirmed ? p.Quantity - existing.Quantity : p.Quantity):0.###}× {existing.Product.Name}");
                    lines.Add(existing.Quantity == p.Quantity && existing.Observation == observation && existing.Confirmed
                        ? existing
                        : existing with { Quantity = p.Quantity, Observation = observation, Confirmed = true, UpdatedAt = now });
                    continue;
                }
                var id = existing?.Id ?? (p.Id is { } requested && o.Lines.All(l => l.Id != requested) ? requested : Guid.NewGuid());
                var line = s.PriceLine(p.ProductId, p.Quantity, p.Items, observation, id, channel, now);
                if (line.Product.SendToKitchen)
                    kitchen.Add(OrderBook.LineText(line));
                lines.Add(line);
            }
        }

        var warnings = lines is null ? null : Restock(s, o, lines, userName, now);
        if (lines is not null)
            o.Lines = lines;
        if (r.CustomerName is not null)
            o.CustomerName = Text(r.CustomerName);
        if (r.CustomerPhone is not null)
            o.CustomerId = s.CustomerFor(o.CustomerName, r.CustomerPhone, now);
        if (r.DeliveryAddress is not null)
            o.DeliveryAddress = Text(r.DeliveryAddress);
        if (r.DeliveryAddressComplement is not null)
            o.DeliveryAddressComplement = Text(r.DeliveryAddressComplement);
        if (r.DeliveryNumber is not null)
            o.DeliveryNumber = Text(r.DeliveryNumber);
        if (r.Observation is not null)
            o.Observation = Text(r.Observation);
        if (r.NeighborhoodId is not null)
            o.NeighborhoodId = r.NeighborhoodId;
        // A discount sent replaces the coupon; none sent keeps the coupon (worked out on the new totals) or the discount.
        if (r.Discount is not null)
        {
            o.RequestedDiscount = r.Discount;
            o.DiscountReason = Text(r.DiscountReason);
            o.CouponCode = null;
            o.CouponKind = null;
            o.CouponValue = null;
        }
        if (table is not null)
        {
            var previous = o.TableId;
            o.TableId = table.Id;
            table.Status = TableStatus.Occupied;
            table.UpdatedAt = now;
            s.FreeTable(previous, now);
        }
        return (kitchen, warnings, Reprice(s, o, now));
    }

    /// <summary>
    /// Moves the order one of the steps the app offers for it (OrderDisplay.GetSelectableStatuses):
    /// ready and later wait for the kitchen's lines, delivery steps only for delivery, finished for
    /// table orders. Cancelling keeps the reason, gives back the stock, refunds the approved
    /// payments and drops the pending ones; finishing or cancelling frees the table.
    /// </summary>
    internal static List<PaymentRecord> Move(DataStore s, OrderRecord o, OrderStatus to, UpdateOrderRequest r, string userName, DateTimeOffset now)
    {
        var kitchen = o.Lines.Any(l => l.Confirmed && l.Product.SendToKitchen);
        var early = o.TableId is not null || !kitchen;
        var next = new List<OrderStatus>();
        switch (o.Status)
        {
            case OrderStatus.Pending:
                next.Add(OrderStatus.InPreparation);
                if (!kitchen)
                    next.Add(OrderStatus.ReadyForDelivery);
                if (!kitchen && o.IsDelivery)
                    next.Add(OrderStatus.OutForDelivery);
                if (early)
                    next.Add(OrderStatus.Delivered);
                break;
            case OrderStatus.InPreparation:
                next.Add(OrderStatus.ReadyForDelivery);
                if (early)
                    next.Add(OrderStatus.Delivered);
                break;
            case OrderStatus.ReadyForDelivery:
                if (o.IsDelivery)
                    next.Add(OrderStatus.OutForDelivery);
                next.Add(OrderStatus.Delivered);
                break;
            case OrderStatus.OutForDelivery:
                next.Add(OrderStatus.Delivered);
                break;
            case OrderStatus.Delivered:
                if (o.TableId is not null)
                    next.Add(OrderStatus.Finished);
                break;
        }
        if (o.Status is not (OrderStatus.Finished or OrderStatus.Cancelled))
            next.Add(OrderStatus.Cancelled);
        if (!next.Contains(to))
            OrderException.ThrowInvalidStatusTransition(o.Status, to);
        if (WaitsForKitchen(o) && to is OrderStatus.ReadyForDelivery or OrderStatus.OutForDelivery or OrderStatus.Delivered)
            OrderException.ThrowKitchenItemsPending();

        List<PaymentRecord> changed = [];
        if (to == OrderStatus.Cancelled)
        {
            if (o.Partner is { } active && PartnerDeliveryRules.IsActive(active.Status))
                active.CheckCancelReason(r.DeliveryCancelReasonCode);
            foreach (var p in s.Payments.Where(p => p.OrderId == o.Id && p.Status == PaymentStatus.Approved).ToList())
            {
                s.Refund(p, o, now);
                changed.Add(p);
            }
            foreach (var p in s.Payments.Where(p => p.OrderId == o.Id && p.Status == PaymentStatus.Pending))
            {
                p.Status = PaymentStatus.Cancelled;
                p.UpdatedAt = now;
                changed.Add(p);
            }
            o.CancellationReason = Text(r.CancellationReason) ?? Text(r.CancellationReasonCode);
            // The delivery going on goes with it: the partner's (with deliveryCancelReasonCode) or the own courier's.
            if (o.Partner is { } partner && PartnerDeliveryRules.IsActive(partner.Status))
            {
                partner.Status = PartnerDeliveryStatus.Cancelled;
                partner.CancelRequested = true;
            }
            if (CourierRules.IsActive(o.CourierStatus))
                o.CourierStatus = CourierAssignmentStatus.Cancelled;
            StockLedger.Return(s, o.Id, o.OrderNumber, userName, now);
        }
        o.Status = to;
        if (to is OrderStatus.Finished or OrderStatus.Cancelled)
            s.FreeTable(o.TableId, now);
        return changed;
    }

    /// <summary>New lines take from stock what the old ones no longer hold (all given back, all taken again).</summary>
    private static List<StockWarningResponse> Restock(DataStore s, OrderRecord o, List<OrderProductResponse> lines, string userName, DateTimeOffset now)
    {
        var mark = s.StockMovements.Count;
        try
        {
            StockLedger.Return(s, o.Id, o.OrderNumber, userName, now);
            return StockLedger.Consume(s, o.Id, o.OrderNumber, lines, userName, now);
        }
        catch
        {
            s.StockMovements.RemoveRange(mark, s.StockMovements.Count - mark);
            throw;
        }
    }

    /// <summary>
    /// Totals again; a pending payment that stood for the whole balance (paid on delivery) follows
    /// the new balance; what was paid beyond the new total is given back.
    /// </summary>
    private static List<PaymentRecord> Reprice(DataStore s, OrderRecord o, DateTimeOffset now)
    {
        var balance = o.TotalAmount - o.Paid(s);
        s.Recompute(o);
        foreach (var p in s.Payments.Where(p => p.OrderId == o.Id && p.Status == PaymentStatus.Pending && p.GatewayId is null && p.Amount == balance))
        {
            p.Amount = Math.Max(0m, o.TotalAmount - o.Paid(s));
            p.UpdatedAt = now;
        }
        return s.ReturnOverpaid(o, now);
    }

    /// <summary>The coupon typed for the order, if it is valid for it now; its discount is worked out with the totals.</summary>
    private static void ApplyCoupon(DataStore s, OrderRecord o, string code)
    {
        var coupon = s.Coupons.FirstOrDefault(c => c.Code == CouponRules.Normalize(code) && c.Active);
        if (coupon is null || !CouponRules.IsWithinDates(coupon.StartDate, coupon.EndDate, DateOnly.FromDateTime(StoreRules.ToBrazil(o.CreatedAt))))
            throw CouponException.ThrowInvalid();
        if (CouponRules.Requirement(coupon.Kind, coupon.MinimumOrderValue, o.SubTotal, o.IsDelivery) is { } requirement)
            CouponException.ThrowRequirementNotMet(requirement);
        if (coupon.MaxUses is { } max && s.Orders.Count(x => x.CouponCode == coupon.Code && x.Status != OrderStatus.Cancelled) >= max)
            CouponException.ThrowUsesExhausted();
        o.CouponCode = coupon.Code;
        o.CouponKind = coupon.Kind;
        o.CouponValue = coupon.Value;
    }

    internal static List<(long Number, Guid Id, int OrderNumber, PaymentStatus Status)> PaymentChanges(List<PaymentRecord> payments, OrderRecord o) =>
        [.. payments.Select(p => (p.Number, p.Id, o.OrderNumber, p.Status))];

    public static async Task PaymentEvents(HubNotifier hub, List<(long Number, Guid Id, int OrderNumber, PaymentStatus Status)> payments, DateTimeOffset now)
    {
        foreach (var p in payments)
            await hub.PaymentStatusChangedAsync(new PaymentStatusChangedNotification(p.Number, p.Id, p.OrderNumber, p.Status.ToString(), now.UtcDateTime));
    }

    /// <summary>OrderStatusChanged for every move, and OrderReady when the order reached "ready".</summary>
    public static async Task StatusChangedAsync(HubNotifier hub, RalriVan.Shared.Models.Order.OrderResponse o, DateTimeOffset now)
    {
        await hub.OrderStatusChangedAsync(new OrderStatusChangedNotification(o.OrderNumber, o.Table?.Number, o.Status.ToString(), o.Source.ToString(), now.UtcDateTime));
        if (o.Status == OrderStatus.ReadyForDelivery)
            await hub.OrderReadyAsync(new OrderReadyNotification(o.Id, o.OrderNumber, o.Table?.Number, o.Source.ToString(), now));
    }
}
