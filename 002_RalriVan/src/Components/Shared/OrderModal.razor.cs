/*
 * Drives a Blazor modal that creates a new order or edits an existing one, for counter, table or
 * delivery service. Every open goes through OpenFormAsync. It blocks re-entry, runs a prepare step
 * that fills lists from CatalogCache and then resets or loads the form fields, and only then shows
 * the modal. A detached refresh then replaces those lists from the API; products, neighborhoods
 * and store settings are refetched at most every five minutes through static fields shared by all
 * instances. Totals come from the item lines, per-item promotion discounts, delivery freight and
 * either a coupon or a manual discount. CreateNewOrder validates the form, sends an update when
 * editingOrderId is set and a create otherwise, and on success closes the modal and raises
 * OnSaved.
 */
using System.Net.Http.Json;
using Microsoft.JSInterop;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Syncfusion.Blazor.Buttons;
using Syncfusion.Blazor.DropDowns;
using Syncfusion.Blazor.Inputs;
using Syncfusion.Blazor.Navigations;
using Syncfusion.Blazor.Popups;
using RalriVan.Shared.Enums;
using RalriVan.Shared.Models.SideDish;
using RalriVan.Shared.Models.Customer;
using RalriVan.Shared.Models.Product;
using RalriVan.Shared.Models.Neighborhood;
using RalriVan.Shared.Models.Promotion;
using RalriVan.Shared.Models.OrderProduct;
using RalriVan.Shared.Models.Order;
using RalriVan.Shared.Models.Company;
using RalriVan.Services.Auth.Interfaces;
using RalriVan.Services.CashRegister.Interfaces;
using RalriVan.Services.Config.Interfaces;
using RalriVan.Services.Neighborhood.Interfaces;
using RalriVan.Services.Promotion.Interfaces;
using RalriVan.Services.Product.Interfaces;
using RalriVan.Services.Order.Interfaces;
using RalriVan.Services.Table.Interfaces;
using RalriVan.Services.Offline;
using RalriVan.Services.Notification.Interfaces;
using RalriVan.Components.Shared;
using TableResponse = RalriVan.Shared.Models.Table.TableResponse;
using RalriVan.Shared.Rules;
using ItemResponse = RalriVan.Shared.Models.Item.ItemResponse;

namespace RalriVan.Components.Shared;

public partial class OrderModal : ComponentBase
{
    /// <summary>
    /// Set only after a prepare step finishes; OpenFormAsync refuses to run while it is true, so a
    /// visible modal is never re-prepared underneath the user.
    /// </summary>
    private bool showNewOrderModal;
    /// <summary>
    /// Non-null means edit mode: it selects the update branch in CreateNewOrder and makes the sale
    /// and promotion channels use editingSource instead of Counter.
    /// </summary>
    private Guid? editingOrderId;

    // Promoções (todas as ativas) — para calcular o preço promocional de cada item.
    private List<PromotionResponse> promotions = new();
    private OrderSource editingSource = OrderSource.Counter; // origem do pedido em edição
    /// <summary>
    /// Manual discount as an amount; newOrderDiscountPercent holds the percent form, and
    /// discountInPercent decides which of the two RequestedDiscount reads.
    /// </summary>
    private decimal? newOrderDiscount;
    private decimal? newOrderDiscountPercent;
    private bool discountInPercent;
    private string? newOrderDiscountReason;
    /// <summary>
    /// A coupon is only restored from a saved order. While couponKind is non-null, the coupon
    /// overrides both manual discount fields, and ClearCoupon resets all three coupon fields
    /// together.
    /// </summary>
    private string? couponCode;
    private CouponKind? couponKind;
    private decimal couponValue;
    /// <summary>
    /// Recomputed from the user's roles on every load. In an update with no requested discount,
    /// admins send 0 and others send null.
    /// </summary>
    private bool canDiscount;
    private List<ProductResponse> availableProducts = new();
    private List<NewOrderItem> newOrderItems = new();
    private List<TableResponse> availableTables = new();
    private List<NeighborhoodResponse> availableNeighborhoods = new();
    /// <summary>
    /// Neighborhood of the order being edited. WithKeptNeighborhood re-adds it even when inactive.
    /// New-order paths clear it before loading so a previous edit's neighborhood is not carried
    /// over.
    /// </summary>
    private NeighborhoodResponse? keptNeighborhood;
    /// <summary>
    /// Store settings from the cache or the API; feed DeliveryPayOptions, GetFreight and the cash
    /// auto-open check after a create.
    /// </summary>
    private CompanyResponse? company;

    private string newOrderCustomerName = string.Empty;
    private string newOrderCustomerPhone = string.Empty;
    private string? newOrderDeliveryAddress;
    private string? newOrderDeliveryComplement;
    private string? newOrderDeliveryNumber;
    private PaymentMethod? newOrderPayMethod;
    private decimal? newOrderChangeFor;
    /// <summary>
    /// When checked, the delivery number is sent as the literal "S/N" and the typed number is
    /// ignored.
    /// </summary>
    private bool newOrderNoNumber;
    /// <summary>
    /// Written only by PrepareEditAsync and read only in edit mode, so ResetForm does not need to
    /// clear it.
    /// </summary>
    private bool editingHadNumber = true;
    private string? newOrderObservations;
    private OrderServiceMode selectedServiceMode = OrderServiceMode.Counter;
    private Guid? selectedTableId;
    private Guid? selectedNeighborhoodId;
    /// <summary>
    /// Service mode derived when an edit starts; null for new orders. CanSwitchInStore compares
    /// against it.
    /// </summary>
    private OrderServiceMode? editingOriginalServiceMode;
    /// <summary>
    /// Set when the modal is opened for a specific table (or an edit asked to lock one), together
    /// with lockedTableNumber for display.
    /// </summary>
    private bool tableLocked;
    private int? lockedTableNumber;
    /// <summary>
    /// Per-field errors from a failed create or update result; cleared when a form is prepared and
    /// again at each submit.
    /// </summary>
    private Dictionary<string, string>? newOrderFieldErrors;
    /// <summary>
    /// Guards CreateNewOrder against a second submit while a request is pending; the finally block
    /// always clears it.
    /// </summary>
    private bool isCreatingOrder;

    // Montante já estornado do pedido em edição; usado no aviso de valores devolvidos.
    private decimal editingRefunded;
    /// <summary>
    /// Child dialogs dereferenced with !, so they must be assigned before any form is prepared or
    /// closed.
    /// </summary>
    private OrderProductPicker? productPicker;
    private OrderItemCustomization? customizationDialog;
    private OrderItemObservation? observationDialog;
    // Evita abrir a modal duas vezes com cliques/keydown repetidos enquanto a
    // requisição de contexto (catálogo, mesas...) ainda está em curso.
    private bool openingForm;

    // Caixa fechado ao abrir um pedido novo: avisa depois de criar um pedido de balcão.
    private bool cashRegisterClosed;

    /// <summary>
    /// Raised after a successful create or update, once the modal has already been closed and
    /// cleared.
    /// </summary>
    [Parameter]
    public EventCallback OnSaved { get; set; }

    // Métodos de pagamento na entrega configurados pela loja (ou o padrão).
    private List<DeliveryPayOption> DeliveryPayOptions
    {
        // Store-configured methods win when the list has at least one entry; otherwise the
        // defaults apply. Online is always removed, so a saved list of [Cash, Online] yields only
        // Cash.
        get
        {
            var saved = company?.PayOnDeliveryMethods;
            var methods = saved is { Count: > 0 } ? saved : DefaultDeliveryMethods.ToList();
            // Pagamento online do cliente não se aplica à cobrança na entrega.
            return methods.Where(m => m != PaymentMethod.Online)
                .Select(m => new DeliveryPayOption(m, PaymentMethodNames.Full(m))).ToList();
        }
    }

    /// <summary>
    /// Pairs a method with its full display name for the delivery payment selector.
    /// </summary>
    private sealed record DeliveryPayOption(PaymentMethod? Method, string Label);
    private static readonly PaymentMethod[] DefaultDeliveryMethods =
        [PaymentMethod.Cash, PaymentMethod.CreditCard, PaymentMethod.Pix];

    /// <summary>
    /// True exactly while an existing order is loaded.
    /// </summary>
    private bool IsEditMode => editingOrderId != null;

    /// <summary>
    /// Only an edited order that did not start as delivery may move between counter and table; new
    /// orders get false because IsEditMode is false.
    /// </summary>
    private bool CanSwitchInStore => IsEditMode && editingOriginalServiceMode != OrderServiceMode.Delivery;

    /// <summary>
    /// Table orders may be saved without a name; counter and delivery require one.
    /// </summary>
    private bool RequiresCustomerName => selectedServiceMode != OrderServiceMode.Table;

    /// <summary>
    /// A phone is required only for delivery.
    /// </summary>
    private bool RequiresCustomerPhone => selectedServiceMode == OrderServiceMode.Delivery;

    /// <summary>
    /// Shared open path. If prepare throws, the modal stays hidden and the finally block clears
    /// openingForm so the next click can try again.
    /// </summary>
    private async Task OpenFormAsync(Func<Task> prepare)
    {
        if (openingForm || showNewOrderModal) return;

        openingForm = true;
        try
        {
            await prepare();
            showNewOrderModal = true;
            StateHasChanged();
        }
        finally
        {
            openingForm = false;
        }
    }

    /// <summary>
    /// An optional table id preselects table mode without locking the table.
    /// </summary>
    public Task OpenNewAsync(Guid? preselectTableId = null) =>
        OpenFormAsync(() => PrepareNewAsync(preselectTableId));

    /// <summary>
    /// Opens a new order tied to one table and locks the table choice.
    /// </summary>
    public Task OpenNewForTableAsync(Guid tableId, int tableNumber) =>
        OpenFormAsync(() => PrepareNewForTableAsync(tableId, tableNumber));

    /// <summary>
    /// lockTable only takes effect when the order actually has a table.
    /// </summary>
    public Task OpenEditAsync(OrderResponse order, bool lockTable = false) =>
        OpenFormAsync(() => PrepareEditAsync(order, lockTable));

    /// <summary>
    /// keptNeighborhood is cleared before loading so the neighborhood list is built without it.
    /// ResetForm runs after the load, and the preselected table is applied last so the reset does
    /// not wipe it.
    /// </summary>
    private async Task PrepareNewAsync(Guid? preselectTableId)
    {
        keptNeighborhood = null;
        await LoadOrderFormDataAsync();
        ResetForm();
        if (preselectTableId != null)
        {
            selectedServiceMode = OrderServiceMode.Table;
            selectedTableId = preselectTableId;
        }

        // Not awaited: the modal opens without waiting for the cash register lookup, which
        // re-renders on its own when it ends.
        _ = CheckCashRegisterAsync();
    }

    /// <summary>
    /// Sets the flag only when the server answered and reported no current register. Offline,
    /// unreachable or failed lookups leave it false, so no closed-cash warning appears.
    /// </summary>
    private async Task CheckCashRegisterAsync()
    {
        cashRegisterClosed = false;
        if (!Connectivity.IsOnline) return;
        try
        {
            var lookup = await CashRegisterService.GetCurrentAsync();
            cashRegisterClosed = lookup.Reachable && lookup.Current == null;
            StateHasChanged();
        }
        catch
        {
        }
    }

    /// <summary>
    /// Unlike PrepareNewAsync, it does not check the cash register, so the post-create cash warning
    /// depends on an earlier value of cashRegisterClosed.
    /// </summary>
    private async Task PrepareNewForTableAsync(Guid tableId, int tableNumber)
    {
        keptNeighborhood = null;
        await LoadOrderFormDataAsync();
        ResetForm();
        selectedServiceMode = OrderServiceMode.Table;
        selectedTableId = tableId;
        tableLocked = true;
        lockedTableNumber = tableNumber;
    }

    /// <summary>
    /// Brings every field back to a blank counter order; editingHadNumber and editingRefunded are
    /// left alone because they are only read in edit mode.
    /// </summary>
    private void ResetForm()
    {
        editingOrderId = null;
        editingOriginalServiceMode = null;
        tableLocked = false;
        lockedTableNumber = null;
        newOrderItems.Clear();
        newOrderCustomerName = string.Empty;
        newOrderCustomerPhone = string.Empty;
        newOrderDeliveryAddress = null;
        newOrderDeliveryComplement = null;
        newOrderDeliveryNumber = null;
        newOrderPayMethod = null;
        newOrderChangeFor = null;
        newOrderNoNumber = false;
        newOrderObservations = null;
        newOrderDiscount = null;
        newOrderDiscountPercent = null;
        discountInPercent = false;
        newOrderDiscountReason = null;
        ClearCoupon();
        editingSource = OrderSource.Counter;
        selectedTableId = null;
        selectedNeighborhoodId = null;
        selectedServiceMode = OrderServiceMode.Counter;
        newOrderFieldErrors = null;
        // Also clears whatever the customization dialog held from a previous product.
        customizationDialog!.Reset();
    }

    /// <summary>
    /// keptNeighborhood is set before loading so the order's neighborhood is guaranteed a place in
    /// the list even if it was deactivated.
    /// </summary>
    private async Task PrepareEditAsync(OrderResponse order, bool lockTable)
    {
        // Bairro salvo mas hoje desativado (ex.: fora da área): tem que aparecer na lista.
        keptNeighborhood = order.Neighborhood;
        await LoadOrderFormDataAsync();

        editingOrderId = order.Id;
        tableLocked = lockTable && order.Table != null;
        lockedTableNumber = tableLocked ? order.Table?.Number : null;
        newOrderCustomerName = order.CustomerName ?? order.Customer?.Name ?? string.Empty;
        newOrderCustomerPhone = order.Customer?.Phone ?? string.Empty;

        // The table takes precedence, then delivery (a neighborhood or a non-empty address), else
        // counter. An order with both a table and an address is treated as a table order.
        if (order.Table != null) selectedServiceMode = OrderServiceMode.Table;
        else if (order.Neighborhood != null || !string.IsNullOrEmpty(order.DeliveryAddress))
            selectedServiceMode = OrderServiceMode.Delivery;
        else selectedServiceMode = OrderServiceMode.Counter;
        editingOriginalServiceMode = selectedServiceMode;

        // A mesa ocupada pelo próprio pedido não vem entre as disponíveis: sem isso
        // o seletor ficaria sem a opção da mesa do pedido.
        if (order.Table != null && availableTables.All(t => t.Id != order.Table.Id))
            availableTables.Insert(0, order.Table);
        // Set after the list patch above, so the selector can show the order's own table.
        selectedTableId = order.Table?.Id;
        selectedNeighborhoodId = order.Neighborhood?.Id;
        newOrderDeliveryAddress = order.DeliveryAddress;
        newOrderDeliveryComplement = order.DeliveryAddressComplement;
        // Remembered here so WarnReturned can compare it with the saved result after the update.
        editingRefunded = RalriVan.Utilities.OrderDisplay.RefundedTotal(order);
        // The literal "S/N" becomes the no-number checkbox, and the number field is left empty in
        // that case.
        newOrderNoNumber = order.DeliveryNumber == "S/N";
        // Pedido salvo sem número algum: editá-lo sem tocar nesse campo não passa a exigi-lo.
        editingHadNumber = !string.IsNullOrWhiteSpace(order.DeliveryNumber);
        newOrderDeliveryNumber = newOrderNoNumber ? null : order.DeliveryNumber;
        newOrderObservations = order.Observation;
        // The saved discount is always loaded as a plain amount, with percent mode off.
        newOrderDiscount = order.Discount;
        newOrderDiscountPercent = null;
        discountInPercent = false;
        newOrderDiscountReason = order.DiscountReason;
        // Restoring the coupon makes RequestedDiscount recompute the coupon discount from its kind
        // and value against the current totals.
        couponCode = order.CouponCode;
        couponKind = order.CouponKind;
        couponValue = order.CouponValue ?? 0;
        editingSource = order.Source;

        newOrderItems.Clear();
        // Saved lines are Locked so they keep their recorded UnitDiscount and PromotionName
        // instead of getting a new promotion. OrderProductId is kept so the update can match
        // existing lines. UnitPrice comes from ChargedBase using the saved price and options.
        foreach (var op in order.OrderProducts ?? new List<RalriVan.Shared.Models.OrderProduct.OrderProductResponse>())
        {
            newOrderItems.Add(new NewOrderItem
            {
                ProductId = op.Product.Id.ToString(),
                ProductName = op.Product.Name ?? string.Empty,
                Quantity = op.Quantity,
                UnitPrice = OptionDisplay.ChargedBase(op.Price, op.Items),
                SideItems = op.Items?.ToList() ?? new List<ItemResponse>(),
                Observation = op.Observation,
                OrderProductId = op.Id,
                Locked = true,
                UnitDiscount = op.UnitDiscount,
                PromotionName = op.PromotionName,
            });
        }
        // Errors from an earlier session of the modal are dropped.
        newOrderFieldErrors = null;
        customizationDialog!.Reset();
    }

    /// <summary>
    /// Everything is filled first from CatalogCache, so the form works offline. Only active
    /// products are kept, and only active tables with Available status, sorted by number. When
    /// online, an API refresh starts without being awaited.
    /// </summary>
    private async Task LoadOrderFormDataAsync()
    {
        canDiscount = RalriVan.Utilities.RoleAccess.IsAdmin(await AuthService.GetRolesAsync());

        var products = await CatalogCache.GetProductsAsync();
        availableProducts = products.Where(p => p.Active).ToList();

        var tables = await CatalogCache.GetTablesAsync();
        availableTables = tables
            .Where(t => t.Active && t.Status == TableStatus.Available)
            .OrderBy(t => t.Number)
            .ToList();

        // Filters to active neighborhoods and re-adds keptNeighborhood when needed.
        availableNeighborhoods = WithKeptNeighborhood(await CatalogCache.GetNeighborhoodsAsync());
        company = await CatalogCache.GetCompanyAsync();
        promotions = await CatalogCache.GetPromotionsAsync();

        if (Connectivity.IsOnline)
            _ = RefreshOrderFormDataFromApiAsync();
    }

    /// <summary>
    /// Static, so the five-minute window is shared by every instance; MinValue makes the first
    /// refresh always fetch.
    /// </summary>
    private static DateTime catalogFetchedAt = DateTime.MinValue;
    private static readonly TimeSpan CatalogRefreshInterval = TimeSpan.FromMinutes(5);

    // Versão do catálogo vista na última busca ao servidor; quando a versão do
    // cache muda, a validade de 5 min deixa de valer no próximo preenchimento do pedido.
    private static long catalogVersionSeen = -1L;

    // Catálogo e disponibilidade de mesas sempre partem do cache persistido
    // (instantâneo, mesmo offline); aqui são atualizados da API quando dá. As
    // buscas que raramente mudam (produtos, bairros, loja) só acontecem a cada
    // 5 min ou quando o catálogo foi sinalizado como alterado.
    private async Task RefreshOrderFormDataFromApiAsync()
    {
        // The table and promotion requests start before the catalog branch, so they run alongside
        // it, and they run on every open regardless of staleness.
        try
        {
            var tablesTask = TableService.ListAllAsync();
            var promotionsTask = PromotionService.GetActiveAsync();

            // Stale when five minutes have passed, nothing is remembered yet, or the cache version
            // moved. Example: fetched three minutes ago, same version, products remembered, so
            // nothing is fetched and the remembered lists are reused.
            var catalogStale = DateTime.UtcNow - catalogFetchedAt >= CatalogRefreshInterval
                || recentProducts == null
                || catalogVersionSeen != CatalogCache.Version;

            // Reuse path: the remembered lists are reapplied because LoadOrderFormDataAsync has
            // just overwritten the fields from the persisted cache.
            if (!catalogStale)
            {
                // Catálogo em memória recém-buscado: reaproveita sem ir ao servidor.
                availableProducts = recentProducts!.Where(p => p.Active).ToList();
                if (recentNeighborhoods != null)
                    availableNeighborhoods = WithKeptNeighborhood(recentNeighborhoods);
                // A missing remembered company keeps the value already loaded from the cache.
                company = recentCompany ?? company;
            }
            else
            {
                var productsTask = ProductService.ListAllAsync();
                var neighborhoodsTask = NeighborhoodService.GetAllAsync();
                var companyTask = CompanyService.GetCompanyAsync();
                // If any of the three requests throws, control goes to the catch and the
                // cache-loaded values stay in place.
                await Task.WhenAll(productsTask, neighborhoodsTask, companyTask);
                // When connectivity is lost during the fetch, the results are dropped and the
                // method ends before tables, promotions or a re-render are applied.
                if (!Connectivity.IsOnline) return;

                company = companyTask.Result ?? company;
                var remoteProducts = productsTask.Result;
                if (remoteProducts != null)
                    availableProducts = remoteProducts.Where(p => p.Active).ToList();
                var remoteNeighborhoods = neighborhoodsTask.Result;
                if (remoteNeighborhoods != null)
                    availableNeighborhoods = WithKeptNeighborhood(remoteNeighborhoods);

                // The fetch is remembered only when products came back; otherwise the next open
                // retries the whole catalog.
                if (productsTask.Result != null)
                {
                    recentProducts = productsTask.Result;
                    recentNeighborhoods = neighborhoodsTask.Result;
                    recentCompany = companyTask.Result;
                    catalogFetchedAt = DateTime.UtcNow;
                    catalogVersionSeen = CatalogCache.Version;
                }
            }

            // AvailableTables keeps the currently selected table even when it is not free.
            var remoteTables = await tablesTask;
            if (remoteTables != null && Connectivity.IsOnline)
                availableTables = AvailableTables(remoteTables);

            var remotePromotions = await promotionsTask;
            if (remotePromotions != null && Connectivity.IsOnline)
                promotions = remotePromotions;

            // Runs through InvokeAsync because this method runs detached from the UI event that
            // opened the modal.
            await InvokeAsync(StateHasChanged);
        }
        catch
        {
            // Falha silenciosa: o modal continua usando o catálogo do cache persistido.
        }
    }

    // Recarrega só as mesas do servidor, depois que a mesa escolhida foi recusada.
    private async Task RefreshAvailableTablesAsync()
    {
        // Exceptions are not caught here; they reach CreateNewOrder, whose finally block still
        // clears isCreatingOrder.
        var remote = await TableService.ListAllAsync();
        if (remote != null)
            availableTables = AvailableTables(remote);
    }

    /// <summary>
    /// Keeps the selected table regardless of status, so an edited order's occupied table stays
    /// selectable. All other tables must be active and Available. The result is ordered by number.
    /// </summary>
    private List<TableResponse> AvailableTables(IEnumerable<TableResponse> tables) =>
        tables
            .Where(t => t.Id == selectedTableId
                || (t.Active && t.Status == TableStatus.Available))
            .OrderBy(t => t.Number)
            .ToList();

    /// <summary>
    /// Example: neighborhoods A (active) and B (inactive), editing an order in B: the result is [B,
    /// A], with the kept one first and the rest sorted by name.
    /// </summary>
    private List<NeighborhoodResponse> WithKeptNeighborhood(IEnumerable<NeighborhoodResponse> neighborhoods)
    {
        var list = neighborhoods.Where(n => n.Active).OrderBy(n => n.Name).ToList();

        // Edição de um pedido cujo bairro foi desativado nesse intervalo: não pode
        // sumir da lista, senão o select fica vazio e a modal recusa salvar.
        if (keptNeighborhood != null && list.All(n => n.Id != keptNeighborhood.Id))
            list.Insert(0, keptNeighborhood);

        return list;
    }

    /// <summary>
    /// Clears the form and hides the modal. It does not clear newOrderFieldErrors, which each
    /// prepare step does.
    /// </summary>
    private void CloseNewOrderModal()
    {
        showNewOrderModal = false;
        editingOrderId = null;
        tableLocked = false;
        lockedTableNumber = null;
        newOrderItems.Clear();
        selectedServiceMode = OrderServiceMode.Counter;
        selectedTableId = null;
        selectedNeighborhoodId = null;
        newOrderCustomerName = string.Empty;
        newOrderCustomerPhone = string.Empty;
        newOrderDeliveryAddress = null;
        newOrderDeliveryComplement = null;
        newOrderDeliveryNumber = null;
        newOrderPayMethod = null;
        newOrderChangeFor = null;
        newOrderNoNumber = false;
        newOrderObservations = null;
        newOrderDiscount = null;
        newOrderDiscountPercent = null;
        discountInPercent = false;
        newOrderDiscountReason = null;
        ClearCoupon();
        editingSource = OrderSource.Counter;
        customizationDialog!.Reset();
    }

    /// <summary>
    /// The three coupon fields are always cleared together so couponKind alone tells whether a
    /// coupon applies.
    /// </summary>
    private void ClearCoupon()
    {
        couponCode = null;
        couponKind = null;
        couponValue = 0;
    }

    /// <summary>
    /// The picker is expected to report choices through OnProductSelected.
    /// </summary>
    private void OpenProductPicker() => productPicker!.Open();

    // Último catálogo buscado do servidor, compartilhado entre aberturas da modal.
    private static List<ProductResponse>? recentProducts;
    private static List<NeighborhoodResponse>? recentNeighborhoods;
    private static CompanyResponse? recentCompany;

    // Canal de venda do pedido: a origem define o canal e edição preserva a história.
    private SaleChannel CurrentSaleChannel =>
        SaleChannelRules.ChannelOf(
            editingOrderId == null ? OrderSource.Counter : editingSource,
            selectedServiceMode == OrderServiceMode.Table,
            selectedServiceMode == OrderServiceMode.Delivery);

    // Catálogo do picker: só os produtos que o canal em uso vende.
    private IEnumerable<ProductResponse> SellableProducts =>
        availableProducts.Where(p => SaleChannelRules.Sells(p.SaleChannels, CurrentSaleChannel));

    /// <summary>
    /// Counts every line of the product whatever its options. Two plain lines of quantity 1 and a
    /// line of 1 with an observation give 3.
    /// </summary>
    private decimal QuantityInCart(ProductResponse product) =>
        newOrderItems.Where(i => i.ProductId == product.Id.ToString()).Sum(i => i.Quantity);

    /// <summary>
    /// Products with at least one option group go through the customization dialog, which calls
    /// OnCustomized; others are added directly with no options.
    /// </summary>
    private void OnProductSelected(ProductResponse product)
    {
        if (OptionDisplay.MenuGroups(product).Count > 0)
            customizationDialog!.Open(product);
        else
            AddProductToOrder(product, new List<ItemResponse>(), null);
    }

    /// <summary>
    /// Callback for the customization dialog's confirmed choice.
    /// </summary>
    private void OnCustomized(OrderItemCustomization.CustomizedProduct chosen) =>
        AddProductToOrder(chosen.Product, chosen.Options, chosen.Observation);

    /// <summary>
    /// A line with the same product, the same option key and no observation gets its quantity
    /// raised by one. Anything with an observation always becomes a new line. New lines are not
    /// Locked, so their promotion is computed live from the base price plus options.
    /// </summary>
    private void AddProductToOrder(ProductResponse product, List<ItemResponse> options, string? observation)
    {
        var hasObservation = !string.IsNullOrWhiteSpace(observation);
        var key = OptionDisplay.Key(options);
        // Item igual (mesmas opções e sem observação) só soma a quantidade.
        var existing = hasObservation ? null : newOrderItems.FirstOrDefault(i =>
            i.ProductId == product.Id.ToString()
            && OptionDisplay.Key(i.SideItems) == key
            && string.IsNullOrWhiteSpace(i.Observation));

        if (existing != null)
            existing.Quantity++;
        else
            newOrderItems.Add(new NewOrderItem
            {
                ProductId = product.Id.ToString(),
                ProductName = product.Name ?? string.Empty,
                Quantity = 1,
                UnitPrice = OptionDisplay.BasePrice(product),
                SideItems = options,
                Observation = hasObservation ? observation!.Trim() : null
            });

        StateHasChanged();
    }

    /// <summary>
    /// Raising the quantity keeps Locked, so a saved line keeps its recorded unit discount.
    /// </summary>
    private void IncreaseQuantity(NewOrderItem item)
    {
        item.Quantity++;
        StateHasChanged();
    }

    /// <summary>
    /// The quantity never goes below 1 here; a line is removed only through RemoveItem.
    /// </summary>
    private void DecreaseQuantity(NewOrderItem item)
    {
        if (item.Quantity > 1)
        {
            item.Quantity--;
            StateHasChanged();
        }
    }

    /// <summary>
    /// Line whose observation dialog is open, so the dialog's save callback knows which line to
    /// update.
    /// </summary>
    private NewOrderItem? observationItem;

    private void OpenItemObservation(NewOrderItem item)
    {
        observationItem = item;
        observationDialog!.Open(item.ProductName, item.Observation);
    }

    /// <summary>
    /// The text is stored as the dialog returns it; AddProductToOrder trims only on first add.
    /// </summary>
    private void SaveItemObservation(string text)
    {
        if (observationItem != null)
            observationItem.Observation = text;
    }

    /// <summary>
    /// Removing a line also drops its OrderProductId from the next update request.
    /// </summary>
    private void RemoveItem(NewOrderItem item)
    {
        newOrderItems.Remove(item);
        StateHasChanged();
    }

    /// <summary>
    /// Unlocking forces DiscountOf to use the current best promotion for the new price instead of
    /// the saved discount.
    /// </summary>
    private void RemoveSideItem(NewOrderItem item, ItemResponse side)
    {
        item.SideItems.Remove(side);
        // Item alterado deixa de usar o desconto gravado e volta a ter a promoção recalculada.
        item.Locked = false;
        StateHasChanged();
    }

    /// <summary>
    /// Line totals already have promotion discounts taken off, so freight and the order discount
    /// are based on the discounted sum.
    /// </summary>
    private decimal CalculateItemsTotal() =>
        newOrderItems.Sum(ItemTotal);

    // Canal da promoção: define quais promoções valem para este pedido (origem e se é de mesa).
    private PromotionChannel CurrentChannel =>
        PromotionRules.ChannelOf(
            editingOrderId == null ? OrderSource.Counter : editingSource,
            selectedServiceMode == OrderServiceMode.Table);

    // Melhor promoção para o produto, pelo preço unitário em uso no item (unitPrice).
    private PromotionPrice? PromotionFor(ProductResponse product, decimal unitPrice) =>
        promotions.Count > 0
            ? PromotionRules.BestForUnit(promotions, product.Id, product.Category?.Id, product.Price,
                product.Pizza != null, unitPrice, CurrentChannel, StoreRules.BrazilNow())
            : null;

    // Promoção atual do item, pelo preço unitário com os complementos.
    private PromotionPrice? PromotionOf(NewOrderItem item)
    {
        // A product missing from availableProducts (inactive or removed) gets no promotion.
        var product = availableProducts.FirstOrDefault(p => p.Id.ToString() == item.ProductId);
        return product == null ? null : PromotionFor(product, item.FullUnitPrice);
    }

    /// <summary>
    /// Locked lines use the saved unit discount, clamped against the full unit price; other lines
    /// use the best current promotion, or 0 when none applies.
    /// </summary>
    private decimal DiscountOf(NewOrderItem item) =>
        item.Locked ? OrderTotals.ClampUnitDiscount(item.UnitDiscount, item.FullUnitPrice) : PromotionOf(item)?.UnitDiscount ?? 0;

    // Item salvo: mostra a promoção gravada enquanto houver desconto gravado.
    private string? PromotionNameOf(NewOrderItem item) =>
        item.Locked ? (item.UnitDiscount > 0 ? item.PromotionName : null) : PromotionOf(item)?.PromotionName;

    // Total do item considerando o desconto promocional.
    private decimal ItemTotal(NewOrderItem item) =>
        OrderTotals.Line(item.FullUnitPrice, DiscountOf(item), item.Quantity);

    /// <summary>
    /// Total promotion savings across all lines, computed per line from the unit discount and
    /// quantity.
    /// </summary>
    private decimal PromotionSavings() =>
        newOrderItems.Sum(i => OrderTotals.LineDiscount(DiscountOf(i), i.Quantity));

    /// <summary>
    /// Freight is 0 unless delivering. With no neighborhood selected, only the store-wide settings
    /// are passed; the item total passed here is already net of promotions.
    /// </summary>
    private decimal GetFreight()
    {
        if (selectedServiceMode != OrderServiceMode.Delivery) return 0;
        var neighborhood = selectedNeighborhoodId is { } neighborhoodId
            ? availableNeighborhoods.FirstOrDefault(n => n.Id == neighborhoodId)
            : null;
        return StoreRules.CalculateFreight(
            CalculateItemsTotal(), neighborhood?.FixedDeliveryFee, neighborhood?.FreeDeliveryAbove,
            company?.DeliveryFee, company?.UseFreeDeliveryAboveMinimum ?? false,
            company?.FreeDeliveryMinimumValue ?? 0);
    }

    // Com cupom aplicado, o campo mostra o desconto do cupom; digitar outro valor o substitui.
    private decimal? DiscountInput
    {
        // With a coupon, the field shows the coupon's computed discount. Writing back that same
        // value is ignored so the coupon survives a re-render; any other value becomes a manual
        // amount and drops the coupon.
        get => couponKind != null ? RequestedDiscount : newOrderDiscount;
        set
        {
            if (couponKind != null && value == RequestedDiscount) return;
            newOrderDiscount = value;
            ClearCoupon();
        }
    }

    private decimal? DiscountPercentInput
    {
        // Clearing the percent field to null keeps the coupon; entering any number removes it.
        get => newOrderDiscountPercent;
        set
        {
            newOrderDiscountPercent = value;
            if (value != null) ClearCoupon();
        }
    }
    /// <summary>
    /// Precedence is coupon, then percent, then amount. Example in percent mode: items 83.35 at 10%
    /// gives 8.335, rounded away from zero to 8.34; a percent of 150 is clamped to 100.
    /// </summary>
    private decimal? RequestedDiscount =>
        couponKind is { } kind
            ? CouponRules.Discount(kind, couponValue, CalculateItemsTotal(), GetFreight())
            : discountInPercent
                ? Math.Round(CalculateItemsTotal() * Math.Clamp(newOrderDiscountPercent ?? 0, 0, 100) / 100m, 2, MidpointRounding.AwayFromZero)
                : newOrderDiscount;

    /// <summary>
    /// RequestedDiscount is what gets sent; this clamped value drives the displayed total and
    /// whether a reason is sent.
    /// </summary>
    private decimal GetDiscount() => OrderTotals.ClampDiscount(RequestedDiscount, CalculateItemsTotal(), GetFreight());

    // Com cupom aplicado, o motivo digitado não é enviado.
    private string? DiscountReasonToSend =>
        couponKind == null && GetDiscount() > 0 && !string.IsNullOrWhiteSpace(newOrderDiscountReason)
            ? newOrderDiscountReason.Trim()
            : null;

    /// <summary>
    /// Final total from the discounted items, freight and the clamped discount.
    /// </summary>
    private decimal CalculateTotal() => OrderTotals.Total(CalculateItemsTotal(), GetFreight(), GetDiscount());

    /// <summary>
    /// Checks run in a fixed order, and the first failure shows its warning and returns false, so
    /// only one warning appears per attempt.
    /// </summary>
    private bool ValidateNewOrderInputs()
    {
        if (newOrderItems.Count == 0)
        {
            Toast.Warning("Adicione pelo menos um produto ao pedido.");
            return false;
        }

        if (selectedServiceMode == OrderServiceMode.Table && selectedTableId == null)
        {
            Toast.Warning("Selecione uma mesa disponível.");
            return false;
        }

        if (RequiresCustomerName && string.IsNullOrWhiteSpace(newOrderCustomerName))
        {
            Toast.Warning("Informe o nome do cliente.");
            return false;
        }

        if (RequiresCustomerPhone && string.IsNullOrWhiteSpace(newOrderCustomerPhone))
        {
            Toast.Warning("Informe o telefone para contato.");
            return false;
        }

        if (selectedServiceMode == OrderServiceMode.Delivery)
        {
            if (string.IsNullOrWhiteSpace(newOrderDeliveryAddress))
            {
                Toast.Warning("Informe o endereço completo de entrega.");
                return false;
            }

            // The number is required unless "no number" is checked. When editing, it is required
            // only if the order was saved with one.
            if (!newOrderNoNumber && string.IsNullOrWhiteSpace(newOrderDeliveryNumber)
                // Pedido salvo sem número: a edição não passa a exigi-lo.
                // O aviso continua valendo para pedido novo e para quem tinha número.
                && (editingOrderId == null || editingHadNumber))
            {
                Toast.Warning("Informe o número ou marque sem número.");
                return false;
            }

            if (selectedNeighborhoodId == null)
            {
                Toast.Warning("Selecione o bairro para entrega.");
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Validation failures re-render without setting isCreatingOrder. After that point, every exit
    /// passes through the finally block.
    /// </summary>
    private async Task CreateNewOrder()
    {
        if (isCreatingOrder) return;

        if (!ValidateNewOrderInputs())
        {
            StateHasChanged();
            return;
        }

        isCreatingOrder = true;
        newOrderFieldErrors = null;
        StateHasChanged();

        try
        {
            // A phone without any digit, such as a bare input mask, is sent as null.
            var trimmedCustomerName = string.IsNullOrWhiteSpace(newOrderCustomerName) ? null : newOrderCustomerName.Trim();
            string? trimmedCustomerPhone =
                string.IsNullOrWhiteSpace(newOrderCustomerPhone) || !newOrderCustomerPhone.Any(char.IsDigit)
                    ? null
                    : newOrderCustomerPhone.Trim();
            var trimmedAddress = selectedServiceMode == OrderServiceMode.Delivery && !string.IsNullOrWhiteSpace(newOrderDeliveryAddress)
                ? newOrderDeliveryAddress.Trim()
                : null;
            // Non-delivery orders send no number; "no number" sends "S/N"; otherwise the trimmed
            // number, or null when blank.
            var trimmedNumber = selectedServiceMode != OrderServiceMode.Delivery ? null
                : newOrderNoNumber ? "S/N"
                : string.IsNullOrWhiteSpace(newOrderDeliveryNumber) ? null : newOrderDeliveryNumber.Trim();
            var trimmedComplement = selectedServiceMode == OrderServiceMode.Delivery && !string.IsNullOrWhiteSpace(newOrderDeliveryComplement)
                ? newOrderDeliveryComplement.Trim()
                : null;
            var trimmedObservation = string.IsNullOrWhiteSpace(newOrderObservations) ? null : newOrderObservations.Trim();

            if (editingOrderId != null)
            {
                // Existing lines keep their OrderProductId; lines added in this session get a
                // fresh Guid.
                var productRequests = newOrderItems
                    .Select(i => new UpdateOrderProductRequest(
                        Guid.Parse(i.ProductId),
                        i.Quantity,
                        OptionDisplay.Choices(i.SideItems),
                        i.Observation,
                        i.OrderProductId ?? Guid.NewGuid()))
                    .ToList();

                // A coupon order sends a null discount. Otherwise it sends RequestedDiscount, and
                // when that is null, 0 for admins and null for others. Source, payment method and
                // change are not part of the update.
                var updateRequest = new UpdateOrderRequest
                {
                    CustomerName = trimmedCustomerName,
                    CustomerPhone = trimmedCustomerPhone,
                    DeliveryAddress = trimmedAddress,
                    DeliveryAddressComplement = trimmedComplement,
                    DeliveryNumber = trimmedNumber,
                    Observation = trimmedObservation,
                    TableId = selectedServiceMode == OrderServiceMode.Table ? selectedTableId : null,
                    NeighborhoodId = selectedServiceMode == OrderServiceMode.Delivery ? selectedNeighborhoodId : null,
                    Discount = couponKind != null ? null : RequestedDiscount ?? (canDiscount ? 0 : null),
                    DiscountReason = DiscountReasonToSend,
                    Products = productRequests
                };

                // A failure keeps the modal open with field errors and a message.
                var updateResult = await OrderService.UpdateAsync(editingOrderId.Value, updateRequest);

                if (!updateResult.Success)
                {
                    newOrderFieldErrors = updateResult.FieldErrors;
                    Toast.Error(updateResult.ErrorMessage ?? "Não foi possível atualizar o pedido.");
                    return;
                }

                // The modal is closed before OnSaved runs. The stock and returned-value warnings
                // use the saved order returned by the service.
                CloseNewOrderModal();
                await OnSaved.InvokeAsync();
                Toast.Success("Pedido atualizado.");
                RalriVan.Utilities.StockAlerts.Warn(Toast, updateResult.Data);
                RalriVan.Utilities.OrderDisplay.WarnReturned(Toast, editingRefunded, updateResult.Data);
                return;
            }

            // The create branch is reached only when editingOrderId is null.
            var createProductRequests = newOrderItems
                .Select(i => new CreateOrderProductRequest(
                    Guid.Parse(i.ProductId),
                    i.Quantity,
                    OptionDisplay.Choices(i.SideItems),
                    i.Observation))
                .ToList();

            // New orders from this modal are always Counter source. The payment method is sent
            // only for delivery, and change only for delivery paid in cash.
            var request = new CreateOrderRequest(
                CustomerName: trimmedCustomerName,
                CustomerPhone: trimmedCustomerPhone,
                TableId: selectedServiceMode == OrderServiceMode.Table ? selectedTableId : null,
                DeliveryAddress: trimmedAddress,
                NeighborhoodId: selectedServiceMode == OrderServiceMode.Delivery ? selectedNeighborhoodId : null,
                Discount: RequestedDiscount,
                Observations: trimmedObservation,
                Source: OrderSource.Counter,
                Products: createProductRequests)
            {
                DeliveryNumber = trimmedNumber,
                DeliveryAddressComplement = trimmedComplement,
                DiscountReason = DiscountReasonToSend,
                PaymentMethod = selectedServiceMode == OrderServiceMode.Delivery ? newOrderPayMethod : null,
                ChangeFor = selectedServiceMode == OrderServiceMode.Delivery && newOrderPayMethod == PaymentMethod.Cash ? newOrderChangeFor : null,
            };

            var createResult = await OrderService.CreateAsync(request);

            if (!createResult.Success)
            {
                var message = createResult.ErrorMessage ?? "Não foi possível criar o pedido.";
                newOrderFieldErrors = createResult.FieldErrors;

                // When the server reports the table as unavailable, the table list is reloaded and
                // the selection cleared so a new table must be chosen.
                if (selectedServiceMode == OrderServiceMode.Table && createResult.ErrorCode == "mesa_indisponivel")
                {
                    await RefreshAvailableTablesAsync();
                    selectedTableId = null;
                    Toast.Warning("A mesa selecionada ficou indisponível. Escolha outra mesa da lista atualizada.");
                }
                else
                {
                    Toast.Error(message);
                }

                return;
            }

            // Computed before CloseNewOrderModal, which resets selectedServiceMode to Counter and
            // would otherwise make every create qualify.
            var openCashAfter = cashRegisterClosed && company?.CashAutoOpen != true && selectedServiceMode == OrderServiceMode.Counter;
            RalriVan.Utilities.StockAlerts.Warn(Toast, createResult.Data);
            CloseNewOrderModal();
            await OnSaved.InvokeAsync();
            Toast.Success("Pedido criado com sucesso!");
            if (openCashAfter)
                Toast.Warning("O caixa está fechado. Abra o caixa para receber o pagamento deste pedido.");
        }
        finally
        {
            // Runs on every exit after validation, including early returns and exceptions, so the
            // submit button is never left blocked.
            isCreatingOrder = false;
            StateHasChanged();
        }
    }

    /// <summary>
    /// Leaving table mode drops the table. Leaving delivery clears address, number, payment, change
    /// and neighborhood, so hidden delivery data is not sent.
    /// </summary>
    private void SelectServiceMode(OrderServiceMode mode)
    {
        selectedServiceMode = mode;
        if (mode != OrderServiceMode.Table) selectedTableId = null;
        if (mode != OrderServiceMode.Delivery)
        {
            newOrderDeliveryAddress = null;
            newOrderDeliveryComplement = null;
            newOrderDeliveryNumber = null;
            newOrderNoNumber = false;
            newOrderPayMethod = null;
            newOrderChangeFor = null;
            selectedNeighborhoodId = null;
        }

        StateHasChanged();
    }

    /// <summary>
    /// Shows the table number with its status name.
    /// </summary>
    private string GetTableDisplay(TableResponse table)
    {
        return $"Mesa {table.Number} - {TableStatusNames.Of(table.Status)}";
    }

    /// <summary>
    /// Local service choice; it maps to TableId or NeighborhoodId in requests and to the channel
    /// flags.
    /// </summary>
    private enum OrderServiceMode
    {
        Table,
        Counter,
        Delivery
    }

    /// <summary>
    /// Mutable cart line edited in place by the quantity and observation handlers.
    /// </summary>
    private class NewOrderItem
    {
        /// <summary>
        /// Kept as text and parsed with Guid.Parse when a request is built.
        /// </summary>
        public string ProductId { get; set; } = string.Empty;
        public string ProductName { get; set; } = string.Empty;
        public decimal Quantity { get; set; }
        /// <summary>
        /// Base price without options; FullUnitPrice adds the option prices.
        /// </summary>
        public decimal UnitPrice { get; set; }
        public List<ItemResponse> SideItems { get; set; } = new();
        public string? Observation { get; set; }

        // Item carregado de um pedido para edição: mantém o desconto gravado
        // em vez de recalcular a promoção.
        public bool Locked { get; set; }

        /// <summary>
        /// Null for lines added in this session.
        /// </summary>
        public Guid? OrderProductId { get; set; }
        /// <summary>
        /// Discount recorded on the saved line; read only while Locked.
        /// </summary>
        public decimal UnitDiscount { get; set; }
        public string? PromotionName { get; set; }

        // Unitário com os complementos somados ao preço base (UnitPrice).
        public decimal FullUnitPrice => OptionDisplay.UnitPrice(UnitPrice, SideItems);
    }
}
