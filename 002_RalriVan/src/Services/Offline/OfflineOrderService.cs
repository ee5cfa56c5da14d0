/*
 * Creates orders while the device is offline and keeps local copies of orders so they can be read
 * and edited without a connection. New orders are checked and priced against the cached menu,
 * tables, neighborhoods, promotions and company settings, then queued in the local store's outbox.
 * After each enqueue or marking edit, the sync service is notified and a print is attempted. Item
 * edits, product replacements and payments all go through ApplyAsync. ApplyAsync edits the cached
 * copy of a server order first. Otherwise it edits a creation still pending in the outbox. Reads
 * merge those pending creations with the cached server orders.
 */
using System.Globalization;
using System.Text.Json;
using RalriVan.Models;
using RalriVan.Services.Auth.Interfaces;
using RalriVan.Services.Notification.Interfaces;
using RalriVan.Services.Printing;
using RalriVan.Shared.Enums;
using RalriVan.Shared.Models.Customer;
using RalriVan.Shared.Models.Item;
using RalriVan.Shared.Models.Neighborhood;
using RalriVan.Shared.Models.Order;
using RalriVan.Shared.Models.OrderProduct;
using RalriVan.Shared.Models.Payment;
using RalriVan.Shared.Models.Product;
using RalriVan.Shared.Models.Promotion;
using RalriVan.Shared.Models.SideDish;
using RalriVan.Shared.Models.Table;
using RalriVan.Shared.Rules;
using RalriVan.Utilities;
using Microsoft.Extensions.Logging;

namespace RalriVan.Services.Offline;

/// <summary>Salva o pedido criado sem conexão e o deixa na fila local (SQLite), acompanhado pelo cache de cardápio.</summary>
public class OfflineOrderService : IOfflineOrderService
{
    /// <summary>
    /// Source of the menu, tables, neighborhoods, promotions and company settings; this class only
    /// reads from it.
    /// </summary>
    readonly ICatalogCache _catalog;
    /// <summary>
    /// Local store holding three kinds of rows: outbox orders, outbox payments and cached copies of
    /// server orders.
    /// </summary>
    readonly ILocalStore _store;
    readonly IAutoPrintService _autoPrint;
    readonly IToastService _toast;
    /// <summary>
    /// Told after each new queued row or marking edit, so its backlog can be picked up.
    /// </summary>
    readonly IOutboxSyncService _outboxSync;
    readonly ITokenStorage _tokenStorage;
    readonly ILogger<OfflineOrderService> _logger;

    public OfflineOrderService(ICatalogCache catalog, ILocalStore store, IAutoPrintService autoPrint,
        IToastService toast, IOutboxSyncService outboxSync, ITokenStorage tokenStorage, ILogger<OfflineOrderService> logger)
    {
        _catalog = catalog;
        _store = store;
        _autoPrint = autoPrint;
        _toast = toast;
        _outboxSync = outboxSync;
        _tokenStorage = tokenStorage;
        _logger = logger;
    }

    /// <summary>
    /// Every validation runs before anything is written, so a failed request leaves the store
    /// untouched and prints nothing.
    /// </summary>
    public async Task<ApiResult<OrderResponse>> CreateOfflineAsync(CreateOrderRequest request)
    {
        // Duplicate product ids keep only the first entry, as in QueueUpdateProductsAsync.
        var products = (await _catalog.GetProductsAsync()).GroupBy(p => p.Id).ToDictionary(g => g.Key, g => g.First());
        // An empty product cache is taken to mean the menu was never downloaded; it gets its own
        // message, separate from the single-missing-product case.
        if (products.Count == 0)
            return ApiResult<OrderResponse>.Fail("Cardápio ainda não foi baixado. Conecte ao servidor uma vez.");
        // The comparison with true lets a null Products list pass; such an order is saved with no
        // lines and a zero subtotal.
        if (request.Products?.Any(pr => !products.ContainsKey(pr.ProductId)) == true)
            return ApiResult<OrderResponse>.Fail("Um dos produtos não está no cache offline. Conecte ao servidor para atualizar o cardápio.");

        TableResponse? table = null;
        // The assignment inside the condition leaves table null when no TableId was sent, and
        // fails only when an id was sent but is absent from the cache.
        if (request.TableId is Guid tableId
            && (table = (await _catalog.GetTablesAsync()).FirstOrDefault(t => t.Id == tableId)) is null)
            return ApiResult<OrderResponse>.Fail("A mesa não está no cache offline. Conecte ao servidor para atualizar as mesas.");

        NeighborhoodResponse? neighborhood = null;
        if (request.NeighborhoodId is Guid neighborhoodId
            && (neighborhood = (await _catalog.GetNeighborhoodsAsync()).FirstOrDefault(n => n.Id == neighborhoodId)) is null)
            return ApiResult<OrderResponse>.Fail("O bairro não está no cache offline. Conecte ao servidor para atualizar os bairros.");

        // This value stamps CreatedAt and UpdatedAt on the order and its lines; promotions are
        // judged against the separate StoreRules.BrazilNow value below.
        var now = DateTimeOffset.Now;
        var promotions = await _catalog.GetPromotionsAsync();
        // The promotion channel depends on the request source and on whether a table was resolved.
        var channel = PromotionRules.ChannelOf(request.Source, table is not null);
        var promotionTime = StoreRules.BrazilNow();

        // Each line is priced from the cached menu and the best promotion running now. The line id
        // is the external id OrderService stamped, so the sync sends the same key as the online POST.
        var lines = new List<OrderProductResponse>();
        foreach (var pr in request.Products ?? new List<CreateOrderProductRequest>())
        {
            // This lookup cannot miss, because the earlier check rejected any product id absent
            // from the dictionary.
            var product = products[pr.ProductId];
            var sides = ResolveSides(product, pr.Items);
            var unitPrice = OptionDisplay.UnitPrice(OptionDisplay.BasePrice(product), sides);
            // A null result means no promotion applies, so the line gets a unit discount of 0 and
            // no promotion name.
            var promo = PromotionRules.BestForUnit(promotions, product.Id, product.Category?.Id, product.Price,
                product.Pizza is not null, unitPrice, channel, promotionTime);
            lines.Add(new OrderProductResponse(
                pr.ExternalId ?? Guid.NewGuid(), pr.Quantity, unitPrice, sides, product, now, null,
                string.IsNullOrWhiteSpace(pr.Observation) ? null : pr.Observation.Trim(),
                true, false, promo?.UnitDiscount ?? 0m, promo?.PromotionName, null));
        }

        // The subtotal is built from the discounted lines, so the promotion discounts are already
        // inside it before the order discount is clamped.
        var subTotal = lines.Sum(op => OrderTotals.Line(op.Price, op.UnitDiscount, op.Quantity));
        // Freight follows the same rule as the order form: only delivery orders pay it.
        decimal? freight = null;
        // Table and pickup orders with neither a neighborhood nor an address keep freight null
        // rather than 0.
        if (neighborhood is not null || !string.IsNullOrWhiteSpace(request.DeliveryAddress))
        {
            // The company settings may be missing; free delivery then counts as off, with a
            // minimum of 0.
            var company = await _catalog.GetCompanyAsync();
            freight = StoreRules.CalculateFreight(subTotal, neighborhood?.FixedDeliveryFee, neighborhood?.FreeDeliveryAbove,
                company?.DeliveryFee, company?.UseFreeDeliveryAboveMinimum ?? false, company?.FreeDeliveryMinimumValue ?? 0);
        }
        // The requested discount is clamped against the subtotal and the freight, so the stored
        // total comes from the clamped value.
        var discount = OrderTotals.ClampDiscount(request.Discount, subTotal, freight);
        var customerName = string.IsNullOrWhiteSpace(request.CustomerName) ? null : request.CustomerName.Trim();
        // A customer is attached only when a phone is given; it has an empty id and an empty name
        // when no name was typed.
        var customer = string.IsNullOrWhiteSpace(request.CustomerPhone)
            ? null
            : new CustomerResponse(Guid.Empty, customerName ?? "", request.CustomerPhone.Trim(), now, null);

        // OrderNumber 0 marks an order the server has not numbered yet. The id doubles as the
        // outbox key, so a repeated request with the same ClientRequestId keeps the same order.
        var order = new OrderResponse(
            request.ClientRequestId ?? Guid.NewGuid(), 0, subTotal, freight, discount,
            OrderTotals.Total(subTotal, freight, discount), OrderStatus.Pending, request.Source,
            string.IsNullOrWhiteSpace(request.Observations) ? null : request.Observations.Trim(),
            request.DeliveryAddress, request.DeliveryAddressComplement, new List<PaymentResponse>(),
            table, neighborhood, null, customer, null, lines, now, null,
            DiscountReason: request.DiscountReason,
            DeliveryNumber: request.DeliveryNumber,
            CustomerName: customerName);

        // LocalExternalId and ClientId are the same Guid, dashed and 32-digit "N" form
        // respectively; CreatedBy may be null when no token can be read.
        await _store.EnqueueOrderAsync(new OutboxOrder
        {
            LocalExternalId = order.Id.ToString(),
            ClientId = order.Id.ToString("N"),
            OrderJson = JsonSerializer.Serialize(order, JsonConfiguration.DefaultOptions),
            LocalNumber = OrderDisplay.ShortId(order.Id),
            Status = "Pending",
            CreatedAt = DateTime.UtcNow,
            CreatedBy = await CurrentUserAsync()
        });
        // The notification follows the enqueue, so the sync side sees the new row when it reacts.
        _outboxSync.NotifyBacklogChanged();

        _logger.LogInformation("[Offline] Pedido {Local} de {Total:C} salvo offline.", OrderDisplay.ShortId(order.Id), order.TotalAmount);

        // The order is saved either way; a print failure is only reported.
        var printError = await _autoPrint.PrintOfflineAsync(order);
        if (printError != null)
            _toast.Warning($"Pedido salvo offline, mas não foi impresso. {printError}", "Impressão");

        return ApiResult<OrderResponse>.Ok(order);
    }

    /// <summary>
    /// Outbox rows with blank or unreadable JSON are skipped with a logged warning instead of
    /// failing the whole list.
    /// </summary>
    public async Task<List<OrderResponse>> GetPendingLocalOrdersAsync()
    {
        var rows = await _store.GetPendingOrdersAsync();
        var orders = new List<OrderResponse>();
        foreach (var row in rows)
        {
            if (string.IsNullOrWhiteSpace(row.OrderJson)) continue;
            try
            {
                var order = JsonSerializer.Deserialize<OrderResponse>(row.OrderJson, JsonConfiguration.DefaultOptions);
                if (order != null) orders.Add(order);
            }
            catch (Exception ex)
            {
                _logger.LogWarning(ex, "[Offline] Pedido salvo no aparelho não pôde ser lido e foi ignorado.");
            }
        }
        // Reverses whatever order the store returned the rows in; GetOfflineOrdersAsync re-sorts
        // them anyway.
        orders.Reverse();
        return orders;
    }

    /// <summary>Espelha no cache local o que o servidor acabou de devolver, para abrir sem internet depois.</summary>
    public async Task CacheServerOrdersAsync(IReadOnlyList<OrderResponse> orders, IReadOnlyCollection<OrderStatus>? complete = null)
    {
        // Any failure is only logged; deletions already done are not undone if the upsert that
        // follows fails.
        try
        {
            // Lista cheia destes status: o que sumiu dela sai do cache também.
            // Nunca apaga o que ainda vai subir (Dirty) nem o que veio na lista.
            if (complete is { Count: > 0 })
            {
                // Ids are compared in the dashed string form, the same form stored in ExternalId.
                var fresh = orders.Select(o => o.Id.ToString()).ToHashSet();
                var stale = new List<string>();
                foreach (var row in await _store.GetCachedOrdersAsync())
                {
                    if (row.Dirty || fresh.Contains(row.ExternalId)) continue;
                    var cached = Deserialize(row.Json);
                    // Example with complete = {Pending}: a clean cached Pending order missing from
                    // the list is deleted, a dirty one is kept, and one in another status is kept.
                    // Unreadable rows are deleted too.
                    if (cached is null || complete.Contains(cached.Status)) stale.Add(row.ExternalId);
                }
                await _store.DeleteCachedOrdersAsync(stale);
            }

            if (orders is null || orders.Count == 0) return;
            // Each server order becomes one row holding its JSON and the UTC ticks of its
            // CreatedAt.
            var rows = orders.Select(o => new CachedOrder
            {
                ExternalId = o.Id.ToString(),
                Json = JsonSerializer.Serialize(o, JsonConfiguration.DefaultOptions),
                CreatedAtTicks = o.CreatedAt.UtcTicks
            });
            await _store.UpsertCachedOrdersAsync(rows);
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "[Offline] Falha ao cachear pedidos do servidor.");
        }
    }

    /// <summary>
    /// Pending local creations are combined with the cached server copies, and the combined list is
    /// sorted newest first by CreatedAt.
    /// </summary>
    public async Task<List<OrderResponse>> GetOfflineOrdersAsync()
    {
        var result = new List<OrderResponse>();

        // Pedidos criados aqui sem conexão que ainda não subiram.
        result.AddRange(await GetPendingLocalOrdersAsync());

        // Espelho dos pedidos do servidor.
        var rows = await _store.GetCachedOrdersAsync();
        foreach (var row in rows)
        {
            if (string.IsNullOrWhiteSpace(row.Json)) continue;
            try
            {
                var order = JsonSerializer.Deserialize<OrderResponse>(row.Json, JsonConfiguration.DefaultOptions);
                if (order != null) result.Add(order);
            }
            catch (Exception ex)
            {
                _logger.LogWarning(ex, "[Offline] Pedido salvo no aparelho não pôde ser lido e foi ignorado.");
            }
        }
        return result.OrderByDescending(o => o.CreatedAt).ToList();
    }

    /// <summary>
    /// Goes through the marking overload of ApplyAsync, so a cached order becomes Dirty. The Cached
    /// flag is discarded, and failure means only that the id was found in neither place.
    /// </summary>
    public async Task<ApiResult<OrderResponse>> QueueEditItemsAsync(Guid orderId, IReadOnlyList<OrderItemEdit> edits)
    {
        var (result, _) = await ApplyAsync(orderId, o => ApplyEdits(o, edits));
        return result is null
            ? ApiResult<OrderResponse>.Fail("Pedido não encontrado no cache offline.")
            : ApiResult<OrderResponse>.Ok(result);
    }

    /// <summary>
    /// Replaces the whole product list with the request's list, so existing lines the request
    /// leaves out are dropped from the order.
    /// </summary>
    public async Task<ApiResult<OrderResponse>> QueueUpdateProductsAsync(Guid orderId, UpdateOrderRequest request)
    {
        var products = (await _catalog.GetProductsAsync()).GroupBy(p => p.Id).ToDictionary(g => g.Key, g => g.First());
        if (products.Count == 0)
            return ApiResult<OrderResponse>.Fail("Cardápio ainda não foi baixado. Conecte ao servidor uma vez.");
        var missing = request.Products?.FirstOrDefault(pr => !products.ContainsKey(pr.ProductId));
        if (missing != null)
            return ApiResult<OrderResponse>.Fail("Um dos produtos não está no cache offline. Conecte ao servidor para atualizar o cardápio.");

        // Vale a mesma regra de preço, com a promoção mais recente do cache.
        var now = DateTimeOffset.Now;
        var promotions = await _catalog.GetPromotionsAsync();
        var promotionTime = StoreRules.BrazilNow();
        // The transform captures the product dictionary, the promotions and the timestamps read
        // before the stored order is loaded.
        var result = (await ApplyAsync(orderId, o =>
        {
            var channel = PromotionRules.ChannelOf(o.Source, o.Table is not null);
            // Works on a copy so that removing matched lines never touches the stored order's
            // list; a removed line cannot be matched twice.
            var current = (o.OrderProducts ?? new List<OrderProductResponse>()).ToList();
            var lines = new List<OrderProductResponse>();
            foreach (var pr in request.Products ?? new List<UpdateOrderProductRequest>())
            {
                var product = products[pr.ProductId];
                var sides = ResolveSides(product, pr.Items);
                var observation = string.IsNullOrWhiteSpace(pr.Observation) ? null : pr.Observation!.Trim();

                // With an Id, a line matches only if both its id and its product agree. Without an
                // Id, the first line with the same product, observation and sides matches.
                var existing = pr.Id is Guid lineId
                    ? current.FirstOrDefault(op => op.Id == lineId && op.Product.Id == pr.ProductId)
                    : current.FirstOrDefault(op => SameLine(op, pr.ProductId, sides, observation));
                if (existing is not null) current.Remove(existing);

                // A match with unchanged sides keeps its original price and promotion. Example:
                // quantity 2 becomes 3, so the line gets Quantity 3 and a new UpdatedAt at the old
                // price. An identical line is reused untouched.
                if (existing is not null && OptionDisplay.Key(existing.Items) == OptionDisplay.Key(sides))
                {
                    lines.Add(existing.Quantity == pr.Quantity && existing.Observation == observation
                        ? existing
                        : existing with { Quantity = pr.Quantity, Observation = observation, UpdatedAt = now });
                }
                else
                {
                    // Lines that are new or have changed sides are repriced with the promotion
                    // that is best at this moment.
                    var unitPrice = OptionDisplay.UnitPrice(OptionDisplay.BasePrice(product), sides);
                    var promo = PromotionRules.BestForUnit(promotions, product.Id, product.Category?.Id, product.Price,
                        product.Pizza is not null, unitPrice, channel, promotionTime);
                    // A matched line keeps its id. A new line takes the requested id only if no
                    // line in the order uses it yet.
                    lines.Add(new OrderProductResponse(
                        existing?.Id ?? NewLineId(pr.Id, o.OrderProducts), pr.Quantity, unitPrice, sides, product, now, null,
                        observation, true, false, promo?.UnitDiscount ?? 0m, promo?.PromotionName, null));
                }
            }
            var subTotal = lines.Sum(op => OrderTotals.Line(op.Price, op.UnitDiscount, op.Quantity));
            // Freight is carried over from the stored order rather than recalculated; only the
            // discount follows the new subtotal.
            var discount = DiscountFor(o, subTotal);
            return o with
            {
                OrderProducts = lines,
                SubTotal = subTotal,
                Discount = discount,
                TotalAmount = OrderTotals.Total(subTotal, o.Freight, discount),
                UpdatedAt = now
            };
        })).Order;

        return result is null
            ? ApiResult<OrderResponse>.Fail("Pedido não encontrado no cache offline.")
            : ApiResult<OrderResponse>.Ok(result);
    }

    /// <summary>Converte as escolhas da linha nos adicionais do cadastro do produto; escolha que não está no cadastro é ignorada.</summary>
    static List<ItemResponse> ResolveSides(ProductResponse product, List<OptionChoice>? choices)
    {
        // With no choices, the line has no sides and the product list of side dishes is not read.
        if (choices is not { Count: > 0 }) return new List<ItemResponse>();

        // Duplicate side dish group ids keep the first group.
        var groups = (product.SideDishes ?? new List<SideDishResponse>())
            .GroupBy(g => g.Id).ToDictionary(g => g.Key, g => g.First());
        var sides = new List<ItemResponse>();
        foreach (var choice in choices)
        {
            if (!groups.TryGetValue(choice.SideDishId, out var group)) continue;
            var item = (group.Items ?? new List<ItemResponse>()).FirstOrDefault(i => i.Id == choice.ItemId);
            // A quantity of zero or below is raised to 1.
            if (item is not null) sides.Add(OptionDisplay.Chosen(group, item, Math.Max(1, choice.Quantity)));
        }
        // When OptionDisplay.Priced returns null, the unpriced chosen sides are used as they are.
        return OptionDisplay.Priced(product.Pizza, product.SideDishes, sides) ?? sides;
    }

    public async Task<PaymentProviderResponse> QueuePaymentAsync(CreatePaymentRequest request)
    {
        // The same id serves as the local payment id, the outbox key and the id in the queued
        // payload, so a retried request with the same ClientRequestId reuses it.
        var clientRequestId = request.ClientRequestId ?? Guid.NewGuid();
        var enriched = request with { ClientRequestId = clientRequestId };

        var now = DateTimeOffset.Now;

        // Aparece no resumo do pedido na hora, como em um pedido salvo online.
        await ApplyAsync(request.OrderId, false, o =>
        {
            // The new Pending payment is appended to a copy of the existing payments.
            var payments = new List<PaymentResponse>(o.Payments ?? new List<PaymentResponse>())
            {
                new(clientRequestId, request.Method, request.Amount, PaymentStatus.Pending, null, null, now, null,
                    null, request.ChangeFor, null, null, false)
            };
            return o with { Payments = payments, UpdatedAt = now };
        });

        // The outbox payment is keyed by the 32-digit form of the id and linked to its order by
        // the dashed form.
        await _store.EnqueuePaymentAsync(new OutboxPayment
        {
            ClientId = clientRequestId.ToString("N"),
            OrderExternalId = request.OrderId.ToString(),
            PayloadJson = JsonSerializer.Serialize(enriched, JsonConfiguration.DefaultOptions),
            Status = "Pending",
            CreatedAt = DateTime.UtcNow,
            CreatedBy = await CurrentUserAsync()
        });
        _outboxSync.NotifyBacklogChanged();

        _logger.LogInformation("[Offline] Pagamento {Method} de {Amount:C} registrado offline.", request.Method, request.Amount);

        // The response reports the client-generated id as PaymentId with a Pending status.
        return new PaymentProviderResponse
        {
            PaymentId = clientRequestId,
            OrderId = request.OrderId,
            Amount = request.Amount,
            Status = PaymentStatus.Pending.ToString(),
        };
    }

    /// <summary>Usuário logado no aparelho, ou null quando não há token.</summary>
    async Task<string> CurrentUserAsync()
    {
        // Any exception while reading the token is swallowed and yields null, so CreatedBy and
        // EditedBy can be null.
        try { return (await _tokenStorage.GetTokenAsync())?.UserName; } catch { return null; }
    }

    /// <summary>
    /// Returns null for blank or invalid JSON; the cache pruning treats such rows as stale.
    /// </summary>
    static OrderResponse Deserialize(string json)
    {
        if (string.IsNullOrWhiteSpace(json)) return null;
        try { return JsonSerializer.Deserialize<OrderResponse>(json, JsonConfiguration.DefaultOptions); }
        catch { return null; }
    }

    /// <summary>Usa o Id pedido quando ele ainda não está em uso no pedido; senão gera um novo.</summary>
    static Guid NewLineId(Guid? requested, IEnumerable<OrderProductResponse> lines) =>
        requested is Guid id && (lines ?? Array.Empty<OrderProductResponse>()).All(op => op.Id != id)
            ? id
            : Guid.NewGuid();

    /// <summary>
    /// A null observation and an empty one compare equal, using ordinal comparison. Sides are
    /// compared through OptionDisplay.Key.
    /// </summary>
    static bool SameLine(OrderProductResponse op, Guid productId, List<ItemResponse> sides, string observation) =>
        op.Product.Id == productId
        && string.Equals(op.Observation ?? "", observation ?? "", StringComparison.Ordinal)
        && OptionDisplay.Key(op.Items) == OptionDisplay.Key(sides);

    /// <summary>
    /// Lines without an edit are kept unchanged, and edits naming ids that are not in the order
    /// have no effect.
    /// </summary>
    static OrderResponse ApplyEdits(OrderResponse o, IReadOnlyList<OrderItemEdit> edits)
    {
        // "Last" evita derrubar a offline inteira se a lista vier com o mesmo prato duas vezes.
        var byLine = edits.GroupBy(e => e.OrderProductId).ToDictionary(g => g.Key, g => g.Last());
        var lines = new List<OrderProductResponse>();

        foreach (var op in o.OrderProducts ?? new List<OrderProductResponse>())
        {
            if (!byLine.TryGetValue(op.Id, out var edit)) { lines.Add(op); continue; }
            if (edit.Quantity <= 0) continue; // remoção da linha toda

            var line = op;
            // Example: a line priced 30 loses a side totalling 5 and drops to 25, floored at 0.
            // The unit discount is re-clamped so it cannot exceed the new price.
            if (edit.RemoveSideItemIds is { Count: > 0 })
            {
                var removedIds = edit.RemoveSideItemIds.ToHashSet();
                var kept = line.Items?.Where(i => !removedIds.Contains(i.Id)).ToList();
                var removed = line.Items?.Where(i => removedIds.Contains(i.Id)).Sum(OptionDisplay.Total) ?? 0m;
                var price = Math.Max(0m, line.Price - removed);
                line = line with { Items = kept, Price = price, UnitDiscount = OrderTotals.ClampUnitDiscount(line.UnitDiscount, price) };
            }
            // Quantity can only go down. An edit asking for 5 on a line of 3 leaves 3, though the
            // line still gets a new UpdatedAt.
            if (edit.Quantity < line.Quantity)
                line = line with { Quantity = edit.Quantity };

            lines.Add(line with { UpdatedAt = DateTimeOffset.Now });
        }

        // Totals are rebuilt from the edited lines; freight stays as stored.
        var subTotal = lines.Sum(op => OrderTotals.Line(op.Price, op.UnitDiscount, op.Quantity));
        var discount = DiscountFor(o, subTotal);
        return o with
        {
            OrderProducts = lines,
            SubTotal = subTotal,
            Discount = discount,
            TotalAmount = OrderTotals.Total(subTotal, o.Freight, discount),
            UpdatedAt = DateTimeOffset.Now
        };
    }

    /// <summary>Com cupom, o desconto é recalculado sobre o novo subtotal; sem cupom, fica o desconto já gravado no pedido.</summary>
    static decimal? DiscountFor(OrderResponse o, decimal subtotal)
    {
        // Coupon recalculation treats a null freight as 0.
        return o.CouponKind is { } kind
            ? CouponRules.Discount(kind, o.CouponValue ?? 0m, subtotal, o.Freight ?? 0m)
            : o.Discount;
    }

    /// <summary>Aplica a mudança na cópia guardada do pedido (offline).</summary>
    async Task<(OrderResponse Order, bool Cached)> ApplyAsync(Guid orderId, Func<OrderResponse, OrderResponse> transform)
        => await ApplyAsync(orderId, true, transform);

    /// <summary>
    /// Tries the cached server copy first, then a pending creation in the outbox. Cached is true
    /// only when the cached copy was changed.
    /// </summary>
    async Task<(OrderResponse Order, bool Cached)> ApplyAsync(Guid orderId, bool markDirty, Func<OrderResponse, OrderResponse> transform)
    {
        var row = await _store.GetCachedOrderAsync(orderId.ToString());
        if (row != null)
        {
            try
            {
                var current = JsonSerializer.Deserialize<OrderResponse>(row.Json, JsonConfiguration.DefaultOptions);
                if (current != null)
                {
                    var updated = transform(current);
                    // Só a primeira mudança do pedido marca como base: as outras se acumulam na mesma cópia.
                    if (markDirty && !row.Dirty)
                    {
                        // On the first marking edit, the pre-edit state is saved: its last update
                        // time as an ISO "o" string and its line ids in "N" form joined by commas.
                        row.BaseUpdatedAt = (current.UpdatedAt ?? current.CreatedAt).ToString("o", CultureInfo.InvariantCulture);
                        row.BaseProductIds = string.Join(",", (current.OrderProducts ?? new List<OrderProductResponse>())
                            .Select(op => op.Id.ToString("N")));
                        // Attempts and LastError start over for the new round of edits.
                        row.Attempts = 0;
                        row.LastError = null;
                        row.EditedBy = await CurrentUserAsync();
                    }
                    row.Json = JsonSerializer.Serialize(updated, JsonConfiguration.DefaultOptions);
                    // Dirty is never cleared here; a non-marking call leaves it as it was.
                    row.Dirty = row.Dirty || markDirty;
                    await _store.UpsertCachedOrderAsync(row);
                    // Only marking edits notify the sync service.
                    if (markDirty) _outboxSync.NotifyBacklogChanged();
                    return (updated, true);
                }
            }
            catch (Exception ex)
            {
                // Read or transform errors on the cached row are logged, and the search then
                // continues in the outbox.
                _logger.LogWarning(ex, "[Offline] Pedido salvo no aparelho não pôde ser lido e foi ignorado.");
            }
        }

        // Fallback: ainda pode estar na outbox como pedido de criação pendente.
        var pending = await _store.GetPendingOrdersAsync();
        // Each pending entry is read until its id matches, and unreadable entries are skipped. The
        // matching entry is rewritten in place, with no dirty flag or base snapshot.
        foreach (var entry in pending)
        {
            if (string.IsNullOrWhiteSpace(entry.OrderJson)) continue;
            try
            {
                var current = JsonSerializer.Deserialize<OrderResponse>(entry.OrderJson, JsonConfiguration.DefaultOptions);
                if (current?.Id != orderId) continue;

                var updated = transform(current);
                entry.OrderJson = JsonSerializer.Serialize(updated, JsonConfiguration.DefaultOptions);
                await _store.UpdateOrderAsync(entry);
                return (updated, false);
            }
            catch (Exception ex)
            {
                _logger.LogWarning(ex, "[Offline] Pedido salvo no aparelho não pôde ser lido e foi ignorado.");
            }
        }

        // A null order tells callers the id is unknown locally; the queue methods turn that into a
        // failure result.
        return (null, false);
    }
}
