/*
 * Drives a modal dialog for one order that offers two ways to send it out: assign one of the
 * store's own couriers, or quote every enabled delivery service and hire the chosen quote.
 * OpenAsync resets all state and loads the couriers. The view then switches on whether quotes is
 * null: null shows the options list, and a list shows the quote rows with their fee-versus-freight
 * difference. Every server call goes through busy, which blocks re-entry and disables the buttons
 * until the call ends. OnChanged fires after a successful assignment or request.
 */
using RalriVan.Services.Courier.Interfaces;
using RalriVan.Services.Delivery.Interfaces;
using RalriVan.Services.Notification.Interfaces;
using RalriVan.Services.Offline;
using RalriVan.Shared.Enums;
using RalriVan.Shared.Models.Courier;
using RalriVan.Shared.Models.Delivery;
using RalriVan.Shared.Models.Order;
using RalriVan.Shared.Rules;
using RalriVan.Utilities;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Maui.ApplicationModel;
using Syncfusion.Blazor.Buttons;
using Syncfusion.Blazor.Popups;

namespace RalriVan.Components.Shared;

/// <summary>
/// Lets the lojista call a delivery for an order — the store's own courier or a quoted
/// partner. The two rows here are the clearest place the delivery-fee model is seen
/// back to the merchant: the freight the customer paid versus the fee the chosen
/// service will actually charge, and the loss the lojista takes when the two differ.
/// </summary>
public class CourierDialog : ComponentBase
{
    /// <summary>
    /// Minutes until the order is ready, offered as chips; 0 is shown as "Agora" and is the value
    /// OpenAsync resets to.
    /// </summary>
    private static readonly int[] ReadyOptions = [0, 10, 20, 30];

    /// <summary>
    /// Filled by dependency injection; each server action checks Connectivity first and reports
    /// problems through Toast.
    /// </summary>
    [Inject] private IConnectivityService Connectivity { get; set; } = null!;
    [Inject] private IToastService Toast { get; set; } = null!;
    [Inject] private ICourierService CourierService { get; set; } = null!;
    [Inject] private IPartnerDeliveryService PartnerDeliveryService { get; set; } = null!;

    /// <summary>The delivery services the store has enabled.</summary>
    [Parameter]
    public IReadOnlyList<DeliveryPartner> Partners { get; set; } = [];
    /// <summary>
    /// Raised only after a courier assignment or a partner request succeeds, once the dialog has
    /// been hidden, so the parent can refresh its orders.
    /// </summary>
    [Parameter] public EventCallback OnChanged { get; set; }

    /// <summary>
    /// Bound two-way to the dialog's Visible parameter; hiding the dialog means setting this to
    /// false and letting the next render pass it on.
    /// </summary>
    private bool visible;
    /// <summary>
    /// True while a server call is in flight; every action returns early on it and the rendered
    /// buttons are disabled by it.
    /// </summary>
    private bool busy;
    private OrderResponse? order;
    /// <summary>
    /// Null means the options view, and a list means the quote view; BuildContent and BuildFooter
    /// both branch on this.
    /// </summary>
    private List<PartnerQuoteResponse>? quotes;
    private PartnerQuoteResponse? selected;
    /// <summary>
    /// Null while the courier list is loading, which renders the loading text; an empty list means
    /// none is available.
    /// </summary>
    private List<CourierResponse>? couriers;
    private int readyInMinutes;

    /// <summary>The freight the customer paid.</summary>
    private decimal Freight => order?.Freight ?? 0m;

    /// <summary>The delivery services this order can be quoted with.</summary>
    private IReadOnlyList<DeliveryPartner> AvailablePartners =>
        order is null
            ? Array.Empty<DeliveryPartner>()
            : OrderDisplay.PartnersFor(order, Partners);

    /// <summary>
    /// Sequence numbers are fixed literals per source location so Blazor's diff can match frames
    /// between renders; loop bodies reuse the same numbers on each pass.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<SfDialog>(0);
        builder.AddComponentParameter(1, "Header", "Chamar entregador");
        builder.AddComponentParameter(2, "IsModal", true);
        builder.AddComponentParameter(3, "ShowCloseIcon", true);
        builder.AddComponentParameter(4, "Width", "380px");
        builder.AddComponentParameter(5, "Visible", visible);
        // Keeps the field in step when the dialog closes itself, for example through its close
        // icon.
        builder.AddComponentParameter(6, "VisibleChanged", EventCallback.Factory.Create<bool>(this, SetVisible));
        builder.AddAttribute(7, "ChildContent", (RenderFragment)BuildDialog);
        builder.CloseComponent();
    }

    private void SetVisible(bool value) => visible = value;

    private void BuildDialog(RenderTreeBuilder builder)
    {
        builder.OpenComponent<DialogAnimationSettings>(8);
        // Turns off the open and close animation.
        builder.AddComponentParameter(9, "Effect", DialogEffect.None);
        builder.CloseComponent();

        builder.OpenComponent<DialogTemplates>(11);
        builder.AddAttribute(12, "Content", (RenderFragment)BuildContent);
        builder.AddAttribute(116, "FooterTemplate", (RenderFragment)BuildFooter);
        builder.CloseComponent();
    }

    /// <summary>
    /// Renders one of two views: the options (couriers and delivery services) while quotes is null,
    /// otherwise the quote rows.
    /// </summary>
    private void BuildContent(RenderTreeBuilder builder)
    {
        builder.OpenElement(13, "div");
        builder.AddAttribute(14, "class", "cd-body");

        if (quotes is null)
        {
            // Couriers still loading, so only the loading text appears above any services section.
            if (couriers is null)
            {
                builder.AddMarkupContent(16, "<p class=\"cd-empty\">Carregando entregadores…</p>");
            }
            else if (couriers.Count > 0)
            {
                builder.AddMarkupContent(17, "<span class=\"cd-section\">Entregadores da loja</span>");
                foreach (var courier in couriers)
                {
                    builder.OpenElement(18, "button");
                    builder.AddAttribute(19, "type", "button");
                    builder.AddAttribute(20, "class", "cd-option");
                    builder.AddAttribute(21, "disabled", busy);
                    // foreach gives each pass its own courier variable, so every button's lambda
                    // assigns its own courier.
                    builder.AddAttribute(22, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => AssignAsync(courier)));

                    builder.OpenElement(24, "span");
                    builder.AddAttribute(25, "class", "cd-name");
                    builder.OpenElement(27, "span");
                    builder.AddAttribute(28, "class", "cd-dot " + (courier.Available ? "on" : ""));
                    builder.CloseElement();
                    builder.AddContent(30, courier.Name);
                    // Adds an in-route count only when the courier has at least one active
                    // delivery.
                    builder.AddContent(31, courier.ActiveDeliveries > 0 ? $" · {courier.ActiveDeliveries} em rota" : "");
                    builder.CloseElement();

                    builder.OpenElement(33, "span");
                    builder.AddAttribute(34, "class", "cd-text");
                    builder.AddContent(36, courier.Available ? "Disponível" : "Indisponível no app");
                    builder.AddContent(37, string.IsNullOrWhiteSpace(courier.Vehicle) ? "" : " · " + courier.Vehicle);
                    builder.CloseElement();

                    builder.CloseElement();
                }
            }

            // Read once into a local because the property computes a new list on each access.
            var partners = AvailablePartners;
            if (partners.Count > 0)
            {
                builder.AddMarkupContent(38, "<span class=\"cd-section\">Serviços de entrega</span>");

                // The ready-in chips appear only when this partner is among those offered, and the
                // chosen value is sent with the quote request.
                if (partners.Contains(DeliveryPartner.Uber))
                {
                    builder.OpenElement(39, "div");
                    builder.AddAttribute(40, "class", "cd-ready");
                    builder.AddMarkupContent(42, "<span class=\"cd-text\">Pronto em</span>");
                    foreach (var minutes in ReadyOptions)
                    {
                        builder.OpenElement(43, "button");
                        builder.AddAttribute(44, "type", "button");
                        builder.AddAttribute(45, "class", "cd-chip " + (readyInMinutes == minutes ? "selected" : ""));
                        builder.AddAttribute(46, "disabled", busy);
                        // Creating the callback against this makes the component re-render after
                        // the click, so the selected chip class moves.
                        builder.AddAttribute(47, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { readyInMinutes = minutes; }));
                        builder.AddContent(49, minutes == 0 ? "Agora" : $"{minutes} min");
                        builder.CloseElement();
                    }
                    builder.CloseElement();
                }

                builder.OpenElement(50, "button");
                builder.AddAttribute(51, "type", "button");
                builder.AddAttribute(52, "class", "cd-option");
                builder.AddAttribute(53, "disabled", busy);
                // A single button quotes all listed services at once; its label joins their names
                // with " · ".
                builder.AddAttribute(54, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, QuoteAsync));

                builder.OpenElement(56, "span");
                builder.AddAttribute(57, "class", "cd-name");
                builder.AddContent(59, string.Join(" · ", partners.Select(p => PartnerDeliveryRules.Name(p))));
                builder.CloseElement();

                builder.OpenElement(61, "span");
                builder.AddAttribute(62, "class", "cd-text");
                builder.AddContent(64, busy ? "Cotando…" : "Cotar entrega");
                builder.CloseElement();

                builder.CloseElement();
            }
            else if (couriers is { Count: 0 })
            {
                // The pattern matches only a loaded, empty list, so this message does not show
                // while couriers is still null.
                builder.AddMarkupContent(65, "<p class=\"cd-empty\">Nenhum entregador cadastrado nem serviço de entrega ativado.</p>");
            }
        }
        else
        {
            builder.OpenElement(66, "div");
            builder.AddAttribute(67, "class", "cd-quote");

            builder.OpenElement(69, "div");
            builder.AddAttribute(70, "class", "cd-row");
            builder.AddMarkupContent(72, "<span>Frete cobrado do cliente</span>");
            builder.OpenElement(73, "strong");
            builder.AddContent(75, "R$ ");
            builder.AddContent(76, Freight.ToString("N2"));
            builder.CloseElement();
            builder.CloseElement();

            // Only the first quote carrying both coordinates is used, so at most one map row
            // appears even when several services located the address.
            var located = quotes.FirstOrDefault(q => q.LocatedLatitude.HasValue && q.LocatedLongitude.HasValue);
            if (located is not null)
            {
                builder.OpenElement(77, "div");
                builder.AddAttribute(78, "class", "cd-row cd-located");
                builder.AddMarkupContent(80, "<span>Local achado pelo endereço</span>");
                builder.OpenElement(81, "button");
                builder.AddAttribute(82, "type", "button");
                builder.AddAttribute(83, "class", "cd-link");
                builder.AddAttribute(84, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this,
                    () => OpenMapAsync(located.LocatedLatitude!.Value, located.LocatedLongitude!.Value)));
                builder.AddContent(86, "Ver no mapa");
                builder.CloseElement();
                builder.CloseElement();
            }

            foreach (var item in quotes)
            {
                builder.OpenElement(87, "button");
                builder.AddAttribute(88, "type", "button");
                builder.AddAttribute(89, "class", "cd-option " + (selected == item ? "selected" : ""));
                // A quote without a QuoteId, such as a declined service, cannot be selected, since
                // RequestAsync needs the id.
                builder.AddAttribute(90, "disabled", busy || item.QuoteId is null);
                builder.AddAttribute(91, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { selected = item; }));

                builder.OpenElement(93, "span");
                builder.AddAttribute(94, "class", "cd-row");
                builder.OpenElement(96, "span");
                builder.AddAttribute(97, "class", "cd-name");
                builder.AddContent(99, PartnerDeliveryRules.Name(item.Partner));
                builder.CloseElement();
                // Declined quotes have no Fee and show only the partner name in this row.
                if (item.Fee is decimal fee)
                {
                    builder.OpenElement(100, "strong");
                    builder.AddContent(102, "R$ ");
                    builder.AddContent(103, fee.ToString("N2"));
                    builder.CloseElement();
                }
                builder.CloseElement();

                if (item.Fee is decimal cost)
                {
                    // Fee minus the freight the customer paid; for example a fee of 18.50 against
                    // a freight of 12.00 gives 6.50, rendered with the loss class as "a loja paga
                    // R$ 6,50" in a Portuguese culture, while a fee of 9.00 gives -3.00 and shows
                    // "sobra R$ 3,00".
                    var difference = cost - Freight;
                    builder.OpenElement(104, "span");
                    builder.AddAttribute(105, "class", "cd-text");
                    // The duration prefix is added only when the service returned one.
                    builder.AddContent(107, item.DurationMinutes is int duration
                        ? $"Entrega em cerca de {duration} min · "
                        : "");
                    builder.OpenElement(108, "span");
                    builder.AddAttribute(109, "class", difference > 0m ? "cd-loss" : "cd-gain");
                    builder.AddContent(111, difference > 0m
                        ? $"a loja paga R$ {difference:N2}"
                        : difference < 0m
                            ? $"sobra R$ {-difference:N2}"
                            : "sem diferença");
                    builder.CloseElement();
                    builder.CloseElement();
                }
                else
                {
                    builder.OpenElement(112, "span");
                    builder.AddAttribute(113, "class", "cd-text");
                    // With no fee the row shows the service's error text in its place.
                    builder.AddContent(115, item.Error);
                    builder.CloseElement();
                }

                builder.CloseElement();
            }

            builder.CloseElement();
        }

        builder.CloseElement();
    }

    private void BuildFooter(RenderTreeBuilder builder)
    {
        // The quote view's footer offers Back and Request; the options view gets only a Close
        // button.
        if (quotes is not null)
        {
            builder.OpenComponent<SfButton>(117);
            builder.AddComponentParameter(118, "CssClass", "e-flat");
            builder.AddComponentParameter(119, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Back));
            builder.AddComponentParameter(120, "Disabled", busy);
            builder.AddAttribute(121, "ChildContent", (RenderFragment)(content => content.AddContent(122, "Voltar")));
            builder.CloseComponent();

            builder.OpenComponent<SfButton>(124);
            builder.AddComponentParameter(125, "CssClass", "e-primary");
            builder.AddComponentParameter(126, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, RequestAsync));
            // Request stays disabled until a quote is selected; QuoteAsync preselects one when any
            // quote carries an id.
            builder.AddComponentParameter(127, "Disabled", busy || selected is null);
            builder.AddAttribute(128, "ChildContent", (RenderFragment)(content => content.AddContent(129,
                busy
                    ? "Chamando…"
                    : selected is null
                        ? "Escolha uma entrega"
                        : "Chamar " + PartnerDeliveryRules.Name(selected.Partner))));
            builder.CloseComponent();
            return;
        }

        builder.OpenComponent<SfButton>(130);
        builder.AddComponentParameter(131, "CssClass", "e-flat");
        builder.AddComponentParameter(132, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Close));
        builder.AddAttribute(133, "ChildContent", (RenderFragment)(content => content.AddContent(134, "Fechar")));
        builder.CloseComponent();
    }

    /// <summary>
    /// Clears everything from a previous opening before showing the dialog, so stale quotes,
    /// selection or ready-in minutes never carry over.
    /// </summary>
    public async Task OpenAsync(OrderResponse target)
    {
        order = target;
        quotes = null;
        selected = null;
        busy = false;
        couriers = null;
        readyInMinutes = 0;
        visible = true;
        // Renders the dialog at once with the loading text, before the courier request is awaited.
        StateHasChanged();

        // The store's couriers load after the dialog opens. Offline, or where the
        // order's source does not allow a courier, the list just starts empty.
        var list = Connectivity.IsOnline &&
            IFoodShippingRules.CourierAllowed(target.Source, target.IFoodOrderType, target.IFoodDeliveredBy)
            ? await CourierService.GetActiveAsync() ?? []
            : [];
        // If the dialog was reopened for another order during the load, this list belongs to the
        // earlier one and is dropped; a null reply from the service has already become an empty
        // list.
        if (order?.Id != target.Id) return;

        couriers = list;
        StateHasChanged();
    }

    /// <summary>
    /// Sends the order to one of the store's own couriers.
    /// </summary>
    private async Task AssignAsync(CourierResponse courier)
    {
        // busy blocks a second click from starting another assignment while one is in flight.
        if (order is null || busy) return;
        if (!Connectivity.IsOnline)
        {
            Toast.Error("Sem conexão com o servidor.");
            return;
        }

        // Set before the await so the rendered buttons are disabled during the call; the finally
        // clears it on the early return and on exceptions too.
        busy = true;
        try
        {
            var result = await CourierService.AssignAsync(order.Id, courier.Id);
            if (!result.Success)
            {
                Toast.Error(result.ErrorMessage ?? "Não foi possível chamar o entregador.");
                return;
            }

            // Hidden before the success toast and OnChanged, so the parent refreshes with the
            // dialog already closed.
            visible = false;
            Toast.Success($"Pedido enviado para {courier.Name}.");
            await OnChanged.InvokeAsync();
        }
        finally
        {
            busy = false;
        }
    }

    /// <summary>
    /// Only hides the dialog; the fields keep their values until the next OpenAsync resets them.
    /// </summary>
    private void Close() => visible = false;

    /// <summary>
    /// Backs out of the quotes to the delivery options; the chosen quote is dropped,
    /// the ready-in minutes chosen stay.
    /// </summary>
    private void Back()
    {
        // Clearing quotes switches both the content and the footer back to the options view;
        // couriers is kept, so the list is not loaded again.
        quotes = null;
        selected = null;
    }

    /// <summary>
    /// Opens the point a quote located for the destination in the system map.
    /// </summary>
    private static async Task OpenMapAsync(double latitude, double longitude)
    {
        // Opens the link that MapLinks.Search returns for the coordinates; a failure to open is
        // swallowed.
        try { await Browser.Default.OpenAsync(MapLinks.Search(latitude, longitude)); }
        catch { /* the browser is unavailable — nothing to open */ }
    }

    /// <summary>
    /// Quotes the delivery with every service the store offers — a partner that
    /// declines still yields a row with its error, so the lojista sees why it is out.
    /// </summary>
    private async Task QuoteAsync()
    {
        if (order is null || busy) return;
        if (!Connectivity.IsOnline)
        {
            Toast.Error("Sem conexão com o servidor.");
            return;
        }

        busy = true;
        try
        {
            // Holds the order in a local so the identity check after the await can tell whether
            // order was replaced meanwhile.
            var target = order;
            var result = await PartnerDeliveryService.QuoteAsync(target.Id, readyInMinutes);
            // The dialog may have been reopened for another order while quoting; these quotes
            // belong to the earlier order and are dropped.
            if (order?.Id != target.Id) return;
            // A failed call or an empty payload leaves quotes null, so the view stays on the
            // options.
            if (!result.Success || result.Data is null)
            {
                Toast.Error(result.ErrorMessage ?? "Não foi possível cotar a entrega.");
                return;
            }

            // Successful quotes first, cheapest at the top; declined ones below.
            quotes = result.Data
                .OrderBy(q => !q.Fee.HasValue)
                .ThenBy(q => q.Fee)
                .ToList();
            // Preselects the first quote with an id; with fees 15, none and 9 the sorted order is
            // 9, 15, then the declined row, and 9 is chosen if it has an id, otherwise the next
            // one that does.
            selected = quotes.FirstOrDefault(q => q.QuoteId is not null);
        }
        finally
        {
            busy = false;
        }
    }

    /// <summary>
    /// Hires the selected service for the order with the chosen quote.
    /// </summary>
    private async Task RequestAsync()
    {
        // Needs both an order and a selected quote with an id; the disabled footer button normally
        // prevents reaching this otherwise.
        if (order is null || selected?.QuoteId is null || busy) return;
        if (!Connectivity.IsOnline)
        {
            Toast.Error("Sem conexão com o servidor.");
            return;
        }

        busy = true;
        try
        {
            // The partner name is taken before the await and used in both the failure and the
            // success message.
            var name = PartnerDeliveryRules.Name(selected.Partner);
            var result = await PartnerDeliveryService.RequestAsync(order.Id, selected.Partner, selected.QuoteId);
            if (!result.Success || result.Data is null)
            {
                Toast.Error(result.ErrorMessage ?? $"Não foi possível chamar {name}.");
                return;
            }

            // On success the dialog closes and the parent is told through OnChanged; on failure it
            // stays open on the quotes so another one can be picked.
            visible = false;
            Toast.Success($"Entrega {name} solicitada.");

            await OnChanged.InvokeAsync();
        }
        finally
        {
            busy = false;
        }
    }
}
