/*
 * Charges an order from a Syncfusion dialog: the operator picks an amount and a payment method,
 * and the dialog shows the outcome. Open loads an order and resets all per-charge state.
 * OnInitializedAsync loads the PIX and Tap gateways and the company PIX key, which decide which
 * method buttons appear. GenerateAsync creates a payment through the payment service;
 * ChargeTapAsync charges the Tap device first and only then records the payment; ShowPixKey builds
 * a QR code locally without creating anything. The step, isLoading, error, paid, method and
 * qrImage fields together choose what RenderContent draws, and hub notifications matched against
 * createdPaymentId move an open QR screen to paid or failed.
 */
using System.Linq.Expressions;
using RalriVan.Services.Config.Interfaces;
using RalriVan.Services.MethodGateway.Interfaces;
using RalriVan.Services.Notification.Interfaces;
using RalriVan.Services.Offline;
using RalriVan.Services.Payment.Interfaces;
using RalriVan.Services.Tap.Interfaces;
using RalriVan.Shared.Enums;
using RalriVan.Shared.Models.Company;
using RalriVan.Shared.Models.Gateway;
using RalriVan.Shared.Models.MethodGateway;
using RalriVan.Shared.Models.Order;
using RalriVan.Shared.Models.Payment;
using RalriVan.Shared.Rules;
using RalriVan.Utilities;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using QRCoder;
using Syncfusion.Blazor.Buttons;
using Syncfusion.Blazor.DropDowns;
using Syncfusion.Blazor.Inputs;
using Syncfusion.Blazor.Popups;

namespace RalriVan.Components.Shared;

/// <summary>
/// Modal de cobrança de um pedido: mostra o já recebido/restante e os métodos de pagamento.
/// </summary>
public class PaymentModal : ComponentBase, IDisposable
{
    [Inject] private IJSRuntime JS { get; set; } = default!;
    [Inject] private IConnectivityService Connectivity { get; set; } = default!;
    [Inject] private IToastService Toast { get; set; } = default!;
    [Inject] private ICompanyService CompanyService { get; set; } = default!;
    [Inject] private INotificationHubService NotificationHub { get; set; } = default!;
    [Inject] private ITapPaymentService TapService { get; set; } = default!;
    [Inject] private IMethodGatewayService MethodGatewayService { get; set; } = default!;
    [Inject] private IPaymentService PaymentService { get; set; } = default!;

    /// <summary>
    /// Select draws the amount fields and method buttons; Result draws the spinner, a QR screen or
    /// the final success or failure message.
    /// </summary>
    private enum Step { Select, Result }
    /// <summary>
    /// The provider dropdown binds Id and Name by string through its field settings in
    /// RenderSelect, so renaming these properties means changing those strings too.
    /// </summary>
    private sealed record TapGatewayOption(Guid Id, string Name, GatewayType Type);

    /// <summary>
    /// Raised after a payment is created, confirmed or changes status, so the parent can refresh
    /// the order it shows.
    /// </summary>
    [Parameter] public EventCallback OnChanged { get; set; }

    private bool visible;
    private Step step = Step.Select;
    private bool isLoading;
    private bool paid;
    /// <summary>
    /// Guards CollectAsync against a second confirmation while one is in flight; it is separate
    /// from isLoading, which belongs to a charge started inside the dialog.
    /// </summary>
    private bool collecting;
    private string? error;
    /// <summary>
    /// The PIX text, used by copy and share; qrImage is the PNG data URI rendered from it, and a
    /// non-empty qrImage is what lets RenderContent show a QR screen.
    /// </summary>
    private string? qrText;
    private string? qrImage;
    private string copyLabel = "Copiar código";
    private string shortId = string.Empty;
    /// <summary>
    /// Open sets this to remaining; AmountIsValid keeps it above zero and no higher than remaining
    /// before any charge starts.
    /// </summary>
    private decimal amount;
    private decimal remaining;
    private decimal paidSoFar;
    private List<(Guid GatewayId, string Name)> pixGateways = [];
    private List<TapGatewayOption> tapGateways = [];
    private int tapInstallments = 1;
    private string? amountError;
    private decimal? cashReceived;
    private OrderResponse? order;
    private PaymentMethod method;
    /// <summary>
    /// The payment created by the current attempt. HandlePaymentStatusChanged ignores notifications
    /// for any other id, and the field goes back to Guid.Empty whenever a new attempt starts or the
    /// operator goes back.
    /// </summary>
    private Guid createdPaymentId = Guid.Empty;
    private bool pixPicker;
    private CompanyPixResponse? pixKey;

    /// <summary>
    /// Both conditions must hold: cash 50.00 against amount 42.30 gives 7.70, while exact cash,
    /// less cash, no cash (null compares false) or a zero amount give null.
    /// </summary>
    private decimal? Change => cashReceived > amount && amount > 0 ? cashReceived - amount : null;
    /// <summary>
    /// The Tap button needs device support, at least one Tap gateway and a loaded order.
    /// </summary>
    private bool TapAvailable => TapService.IsSupported && tapGateways.Count > 0 && MachineAvailable;
    /// <summary>
    /// True once Open or CollectAsync has handed over an order; the card-machine buttons depend on
    /// it.
    /// </summary>
    private bool MachineAvailable => order != null;
    /// <summary>
    /// Set to the first Tap gateway by priority in OnInitializedAsync, so with a single provider no
    /// dropdown is needed.
    /// </summary>
    private Guid tapSelectedGatewayId;
    private bool tapPicker;

    /// <summary>
    /// The dialog is built by hand, so each sequence number must stay fixed to its source position
    /// for the renderer to match frames between renders.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<SfDialog>(0);
        builder.AddComponentParameter(1, "Header", "Gerar pagamento");
        builder.AddComponentParameter(2, "IsModal", true);
        builder.AddComponentParameter(3, "ShowCloseIcon", true);
        builder.AddComponentParameter(4, "Width", "100%");
        builder.AddComponentParameter(5, "CssClass", "payment-dialog");
        builder.AddComponentParameter(6, "Visible", visible);
        // Keeps visible in sync when the dialog closes itself, for example through the close icon;
        // without it the next render would pass true again and reopen it.
        builder.AddComponentParameter(7, "VisibleChanged", EventCallback.Factory.Create<bool>(this, v => visible = v));
        builder.AddComponentParameter(8, "ChildContent", (RenderFragment)(dialog =>
        {
            dialog.OpenComponent<DialogAnimationSettings>(9);
            dialog.AddComponentParameter(10, "Effect", DialogEffect.None);
            dialog.CloseComponent();
            dialog.OpenComponent<DialogTemplates>(11);
            dialog.AddComponentParameter(12, "Content", (RenderFragment)RenderContent);
            dialog.AddComponentParameter(13, "FooterTemplate", (RenderFragment)(footer =>
                AddButton(footer, 14, "e-primary", Click(Close), "Fechar")));
            dialog.CloseComponent();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// The branches are checked in this order, so in the Result step a running request hides
    /// everything else and an error wins over paid; if no branch matches, the body stays empty.
    /// </summary>
    private void RenderContent(RenderTreeBuilder b)
    {
        b.OpenElement(20, "div");
        b.AddAttribute(21, "class", "pay-body");
        if (step == Step.Select)
        {
            RenderSelect(b);
        }
        else if (isLoading)
        {
            b.AddMarkupContent(22, "<div class=\"pay-center\"><div class=\"pay-spinner\"></div>" +
                                   "<p class=\"pay-muted\">Gerando pagamento...</p></div>");
        }
        else if (!string.IsNullOrEmpty(error))
        {
            b.OpenElement(30, "div");
            b.AddAttribute(31, "class", "pay-result");
            b.AddMarkupContent(32, "<span class=\"pix-result-icon pix-fail\">✕</span>");
            b.AddMarkupContent(33, "<h3>Pagamento não concluído</h3>");
            b.OpenElement(34, "div");
            b.AddAttribute(35, "class", "pix-alert");
            b.AddContent(36, error);
            b.CloseElement();
            AddButton(b, 37, "e-outline", Click(BackToSelect), "Voltar");
            b.CloseElement();
        }
        else if (paid)
        {
            b.OpenElement(50, "div");
            b.AddAttribute(51, "class", "pay-result");
            b.AddMarkupContent(52, "<span class=\"pix-result-icon pix-success\">✓</span>");
            b.AddMarkupContent(53, "<h3>Pagamento efetuado com sucesso!</h3>");
            b.OpenElement(54, "p");
            b.AddAttribute(55, "class", "pay-muted");
            b.AddContent(56, "Recebido ");
            b.OpenElement(57, "strong");
            b.AddContent(58, $"R$ {amount:N2}");
            b.CloseElement();
            b.CloseElement();
            b.CloseElement();
        }
        else if (method == PaymentMethod.PixKey && !string.IsNullOrEmpty(qrImage))
        {
            RenderPixKey(b);
        }
        else if (method == PaymentMethod.Pix && !string.IsNullOrEmpty(qrImage))
        {
            RenderPixQr(b);
        }
        b.CloseElement();
    }

    private void RenderSelect(RenderTreeBuilder b)
    {
        b.OpenElement(100, "p");
        b.AddContent(101, "Pedido ");
        b.OpenElement(102, "strong");
        b.AddContent(103, $"#{shortId}");
        b.CloseElement();
        b.AddContent(104, " — total ");
        b.OpenElement(105, "strong");
        // Falls back to zero when no order has been opened yet.
        b.AddContent(106, $"R$ {(order?.TotalAmount ?? 0m):N2}");
        b.CloseElement();
        b.CloseElement();

        // The received/remaining line appears only once an earlier approved payment exists.
        if (paidSoFar > 0)
        {
            b.OpenElement(110, "p");
            b.AddAttribute(111, "class", "pay-muted");
            b.AddContent(112, "Já recebido: ");
            b.OpenElement(113, "strong");
            b.AddContent(114, $"R$ {paidSoFar:N2}");
            b.CloseElement();
            b.AddContent(115, " · Restante: ");
            b.OpenElement(116, "strong");
            b.AddContent(117, $"R$ {remaining:N2}");
            b.CloseElement();
            b.CloseElement();
        }

        b.OpenElement(120, "div");
        b.AddAttribute(121, "class", "pay-field");
        b.AddMarkupContent(122, "<label>Valor a cobrar</label>");
        // The text box enforces only the lower bound; the limit of remaining is checked by
        // AmountIsValid when a method button is pressed.
        b.OpenComponent<SfNumericTextBox<decimal>>(123);
        b.AddComponentParameter(124, "Min", 0m);
        b.AddComponentParameter(125, "Format", "N2");
        b.AddComponentParameter(126, "Value", amount);
        b.AddComponentParameter(127, "ValueChanged", EventCallback.Factory.Create<decimal>(this, v => amount = v));
        b.AddComponentParameter(128, "ValueExpression", (Expression<Func<decimal>>)(() => amount));
        b.CloseComponent();
        b.OpenElement(129, "small");
        b.AddAttribute(130, "class", "pay-muted");
        b.AddContent(131, $"máx. R$ {remaining:N2}");
        b.CloseElement();
        b.CloseElement();

        b.OpenElement(140, "div");
        b.AddAttribute(141, "class", "pay-field");
        b.AddMarkupContent(142, "<label>Recebido em dinheiro</label>");
        // Optional; it only feeds Change and the cash checks in GenerateAsync.
        b.OpenComponent<SfNumericTextBox<decimal?>>(143);
        b.AddComponentParameter(144, "Min", (decimal?)0m);
        b.AddComponentParameter(145, "Format", "N2");
        b.AddComponentParameter(146, "Placeholder", "Opcional");
        b.AddComponentParameter(147, "Value", cashReceived);
        b.AddComponentParameter(148, "ValueChanged", EventCallback.Factory.Create<decimal?>(this, v => cashReceived = v));
        b.AddComponentParameter(149, "ValueExpression", (Expression<Func<decimal?>>)(() => cashReceived));
        b.CloseComponent();
        // Shown only when Change has a value, that is when the cash handed over exceeds the
        // amount.
        if (Change is decimal troco)
        {
            b.OpenElement(150, "small");
            b.AddAttribute(151, "class", "pay-change");
            b.AddContent(152, $"Troco: R$ {troco:N2}");
            b.CloseElement();
        }
        b.CloseElement();

        if (!string.IsNullOrEmpty(amountError))
        {
            b.OpenElement(155, "div");
            b.AddAttribute(156, "class", "pix-alert");
            b.AddContent(157, amountError);
            b.CloseElement();
        }

        b.OpenElement(160, "div");
        b.AddAttribute(161, "class", "pay-method-grid");
        // AddButton uses five sequence numbers per button (sequence through sequence+4), which is
        // why these sequences step by five.
        AddButton(b, 162, "e-outline", ClickAsync(() => GenerateAsync(PaymentMethod.Cash)), "Dinheiro");
        if (MachineAvailable)
        {
            AddButton(b, 167, "e-outline", ClickAsync(() => GenerateAsync(PaymentMethod.CreditCard)), "Crédito (maquininha)");
            AddButton(b, 172, "e-outline", ClickAsync(() => GenerateAsync(PaymentMethod.DebitCard)), "Débito (maquininha)");
            AddButton(b, 177, "e-outline", ClickAsync(() => GenerateAsync(PaymentMethod.PixMachine)), "PIX (maquininha)");
        }
        // One PIX gateway charges directly, several open a picker, and none shows a disabled
        // button with a hint.
        if (pixGateways.Count == 1)
        {
            AddButton(b, 182, "e-outline", ClickAsync(() => GenerateAsync(PaymentMethod.Pix, pixGateways[0].GatewayId)), "PIX");
        }
        else if (pixGateways.Count > 1)
        {
            AddButton(b, 187, pixPicker ? "e-outline e-active" : "e-outline", Click(() => pixPicker = !pixPicker), "PIX");
        }
        else
        {
            b.OpenComponent<SfButton>(192);
            b.AddComponentParameter(193, "CssClass", "e-outline");
            b.AddComponentParameter(194, "Disabled", true);
            b.AddComponentParameter(195, "Title", "PIX não configurado (vincule a um gateway)");
            b.AddComponentParameter(196, "ChildContent", (RenderFragment)(c => c.AddContent(197, "PIX")));
            b.CloseComponent();
        }
        // The key button appears only when GetPixAsync succeeded and reported a configured key.
        if (pixKey?.Configured ?? false)
        {
            AddButton(b, 198, "e-outline", Click(ShowPixKey), "PIX (chave)");
        }
        if (TapAvailable)
        {
            AddButton(b, 203, tapPicker ? "e-outline e-active" : "e-outline", Click(() => tapPicker = !tapPicker), "Tap");
        }
        b.CloseElement();

        // Each iteration's button captures its own gateway variable, so each button charges
        // through the gateway it shows.
        if (pixPicker && pixGateways.Count > 1)
        {
            b.OpenElement(210, "div");
            b.AddAttribute(211, "class", "pay-method-grid");
            foreach (var gateway in pixGateways)
            {
                // Reusing sequence 212 inside the loop is the normal pattern: every iteration
                // emits frames from the same source position.
                AddButton(b, 212, "e-outline", ClickAsync(() => GenerateAsync(PaymentMethod.Pix, gateway.GatewayId)), gateway.Name);
            }
            b.CloseElement();
        }

        if (tapPicker && TapAvailable)
        {
            b.AddMarkupContent(220, "<p class=\"pay-muted\">Aproximação (Tap):</p>");
            // The dropdown appears only with several providers; with one, tapSelectedGatewayId
            // already holds it.
            if (tapGateways.Count > 1)
            {
                b.OpenElement(221, "div");
                b.AddAttribute(222, "class", "pay-field");
                b.AddMarkupContent(223, "<label>Provedor</label>");
                b.OpenComponent<SfDropDownList<Guid, TapGatewayOption>>(224);
                b.AddComponentParameter(225, "DataSource", (IEnumerable<TapGatewayOption>)tapGateways);
                b.AddComponentParameter(226, "Value", tapSelectedGatewayId);
                b.AddComponentParameter(227, "ValueChanged", EventCallback.Factory.Create<Guid>(this, v => tapSelectedGatewayId = v));
                b.AddComponentParameter(228, "ValueExpression", (Expression<Func<Guid>>)(() => tapSelectedGatewayId));
                b.AddComponentParameter(229, "ChildContent", (RenderFragment)(c =>
                {
                    c.OpenComponent<DropDownListFieldSettings>(230);
                    c.AddComponentParameter(231, "Value", "Id");
                    c.AddComponentParameter(232, "Text", "Name");
                    c.CloseComponent();
                }));
                b.CloseComponent();
                b.CloseElement();
            }

            b.OpenElement(240, "div");
            b.AddAttribute(241, "class", "pay-field");
            b.AddMarkupContent(242, "<label>Parcelas (crédito)</label>");
            b.OpenComponent<SfNumericTextBox<int>>(243);
            // These bounds match the clamp in ChargeTapAsync.
            b.AddComponentParameter(244, "Min", 1);
            b.AddComponentParameter(245, "Max", 12);
            b.AddComponentParameter(246, "Format", "N0");
            b.AddComponentParameter(247, "Value", tapInstallments);
            b.AddComponentParameter(248, "ValueChanged", EventCallback.Factory.Create<int>(this, v => tapInstallments = v));
            b.AddComponentParameter(249, "ValueExpression", (Expression<Func<int>>)(() => tapInstallments));
            b.CloseComponent();
            b.CloseElement();

            b.OpenElement(250, "div");
            b.AddAttribute(251, "class", "pay-method-grid");
            AddButton(b, 252, "e-outline", ClickAsync(() => ChargeTapAsync("credit", tapInstallments)), "Crédito");
            // Debit is always sent as a single installment, whatever the installments field holds.
            AddButton(b, 257, "e-outline", ClickAsync(() => ChargeTapAsync("debit", 1)), "Débito");
            b.CloseElement();
        }
    }

    /// <summary>
    /// Shown after ShowPixKey, when no payment exists yet; the "Recebi o Pix" button is what
    /// records it, through GenerateAsync with PixKey.
    /// </summary>
    private void RenderPixKey(RenderTreeBuilder b)
    {
        b.OpenElement(400, "div");
        b.AddAttribute(401, "class", "pay-center");
        b.OpenElement(402, "img");
        b.AddAttribute(403, "src", qrImage);
        b.AddAttribute(404, "alt", "QR Code PIX");
        b.AddAttribute(405, "class", "pay-qr");
        b.CloseElement();
        b.OpenElement(406, "strong");
        b.AddContent(407, $"R$ {amount:N2}");
        b.CloseElement();
        b.CloseElement();

        b.OpenElement(410, "div");
        b.AddAttribute(411, "class", "pay-method-grid");
        // The share button appears only when PixShare.WhatsAppUrl returns a URL for this order and
        // code.
        var whatsAppUrl = PixShare.WhatsAppUrl(order, qrText);
        if (whatsAppUrl != null)
            AddButton(b, 412, "e-outline", ClickAsync(() => OpenWhatsAppAsync(whatsAppUrl)), "Enviar no WhatsApp");
        AddButton(b, 417, "e-outline", ClickAsync(CopyAsync), copyLabel);
        AddButton(b, 422, "e-primary", ClickAsync(() => GenerateAsync(PaymentMethod.PixKey)), "Recebi o Pix");
        b.CloseElement();
    }

    /// <summary>
    /// Used for gateway PIX after a payment was created; the waiting spinner stays until
    /// HandlePaymentStatusChanged sets paid or error.
    /// </summary>
    private void RenderPixQr(RenderTreeBuilder b)
    {
        b.OpenElement(500, "img");
        b.AddAttribute(501, "src", qrImage);
        b.AddAttribute(502, "alt", "QR Code PIX");
        b.AddAttribute(503, "class", "pay-qr");
        b.CloseElement();

        b.OpenElement(504, "div");
        b.AddAttribute(505, "class", "pay-field");
        b.AddMarkupContent(506, "<label>PIX copia-e-cola</label>");
        b.OpenComponent<SfTextBox>(507);
        b.AddComponentParameter(508, "Value", qrText);
        b.AddComponentParameter(509, "Multiline", true);
        b.AddComponentParameter(510, "Readonly", true);
        b.CloseComponent();
        b.CloseElement();

        b.OpenElement(520, "div");
        b.AddAttribute(521, "class", "pay-method-grid");
        AddButton(b, 522, "e-outline", ClickAsync(CopyAsync), copyLabel);
        var whatsAppUrl = PixShare.WhatsAppUrl(order, qrText);
        if (whatsAppUrl != null)
            AddButton(b, 527, "e-outline", ClickAsync(() => OpenWhatsAppAsync(whatsAppUrl)), "Enviar no WhatsApp");
        b.CloseElement();

        b.AddMarkupContent(540, "<div class=\"pay-center\"><div class=\"pay-spinner\"></div>" +
                                "<p class=\"pay-muted\">Aguardando confirmação do pagamento…</p></div>");
    }

    private static void AddButton(RenderTreeBuilder b, int sequence, string cssClass,
        EventCallback<MouseEventArgs> onClick, string text)
    {
        b.OpenComponent<SfButton>(sequence);
        b.AddComponentParameter(sequence + 1, "CssClass", cssClass);
        b.AddComponentParameter(sequence + 2, "OnClick", onClick);
        b.AddComponentParameter(sequence + 3, "ChildContent", (RenderFragment)(c => c.AddContent(sequence + 4, text)));
        b.CloseComponent();
    }

    /// <summary>
    /// Creating the callback with this component as receiver makes Blazor re-render after the
    /// handler, which is why toggles such as pixPicker need no StateHasChanged.
    /// </summary>
    private EventCallback<MouseEventArgs> Click(Action handler)
        => EventCallback.Factory.Create<MouseEventArgs>(this, handler);

    private EventCallback<MouseEventArgs> ClickAsync(Func<Task> handler)
        => EventCallback.Factory.Create<MouseEventArgs>(this, handler);

    /// <summary>
    /// Paired with Dispose, which removes the same handler.
    /// </summary>
    protected override void OnInitialized()
        => NotificationHub.OnPaymentStatusChanged += HandlePaymentStatusChanged;

    protected override async Task OnInitializedAsync()
    {
        // Only the first page of up to 100 method-gateway links is read.
        var methodGateways = await MethodGatewayService.GetAllAsync(1, 100);
        // A link qualifies only when it is active and its gateway is active and available on the
        // POS; Priority sets the button order.
        pixGateways = methodGateways?.Items?
            .Where(l => l.Method == PaymentMethod.Pix && l.Active && l.Gateway is { Active: true, AvailableOnPos: true })
            .OrderBy(l => l.Priority)
            .Select(l => (l.Gateway!.Id, l.Gateway!.Name))
            .ToList() ?? [];

        tapGateways = methodGateways?.Items?
            .Where(l => l.Method == PaymentMethod.Tap && l.Active && l.Gateway is { Active: true, AvailableOnPos: true })
            .OrderBy(l => l.Priority)
            .Select(l => new TapGatewayOption(l.Gateway!.Id, l.Gateway!.Name, l.Gateway!.Type))
            .ToList() ?? [];

        // Preselects the highest-priority Tap provider so a charge has a gateway even if the
        // dropdown is never touched.
        if (tapGateways.Count > 0)
            tapSelectedGatewayId = tapGateways[0].Id;

        var pixResult = await CompanyService.GetPixAsync();
        // A failed lookup leaves pixKey null, which hides the "PIX (chave)" button.
        pixKey = pixResult.Success ? pixResult.Data : null;
        StateHasChanged();
    }

    /// <summary>Confirma o pagamento de uma comanda direto do card.</summary>
    public async Task CollectAsync(OrderResponse order)
    {
        // A repeated call while a confirmation is running returns at once without doing anything.
        if (collecting)
            return;
        // With nothing to confirm, or when offline, the card falls back to opening the full
        // dialog.
        var payment = OrderDisplay.ConfirmablePayment(order);
        if (payment == null || !Connectivity.IsOnline)
        {
            Open(order);
            return;
        }

        collecting = true;
        try
        {
            // The confirmation works without the dialog being visible; feedback goes through
            // toasts only.
            var result = await PaymentService.ConfirmAsync(payment.Id);
            if (!result.Success)
            {
                Toast.Error(result.ErrorMessage ?? "Não foi possível confirmar o pagamento.");
                return;
            }
            // The wording depends on whether the order belongs to a table.
            Toast.Success(order.Table == null
                ? $"Pedido #{OrderDisplay.OrderCode(order)} pago."
                : $"Comanda #{OrderDisplay.OrderCode(order)} paga.");
            await NotifyChangedAsync();
        }
        finally { collecting = false; }
    }

    /// <summary>Abre o modal de cobrança: já recebido/restante e os métodos de pagamento.</summary>
    public void Open(OrderResponse order)
    {
        // Resets every field of a previous charge, so reopening never shows a stale QR, error or
        // success screen.
        this.order = order;
        // Only approved payments count: an order of 100.00 with one approved 30.00 and one pending
        // 20.00 has paidSoFar 30.00.
        paidSoFar = order.Payments?.Where(p => p.Status == PaymentStatus.Approved).Sum(p => p.Amount)
            ?? 0m;
        // Clamped at zero, so an overpaid order (total 100.00, approved 120.00) gives remaining 0
        // and amount 0, which AmountIsValid then rejects.
        remaining = Math.Max(order.TotalAmount - paidSoFar, 0m);
        amount = remaining;
        amountError = null;
        // Falls back to a short form of the order id when the order has no positive number.
        shortId = order.OrderNumber > 0 ? order.OrderNumber.ToString() : OrderDisplay.ShortId(order.Id);
        cashReceived = null;
        createdPaymentId = Guid.Empty;
        step = Step.Select;
        isLoading = false;
        paid = false;
        error = null;
        qrText = null;
        qrImage = null;
        copyLabel = "Copiar código";
        pixPicker = false;
        tapPicker = false;
        visible = true;
        StateHasChanged();
    }

    /// <summary>Valida o valor digitado. Bloqueia zero/negativo e acima do saldo da comanda.</summary>
    private bool AmountIsValid()
    {
        // With remaining 80.00, an amount of 100.00 sets the "restante" message and 0 sets the
        // "maior que zero" one; the message is shown by RenderSelect.
        amountError = amount <= 0
            ? "Informe um valor maior que zero."
            : amount > remaining
                ? $"O valor não pode passar do restante (R$ {remaining:N2})."
                : null;
        return amountError == null;
    }

    /// <summary>Mostra o código PIX da chave da empresa (QR + copia-e-cola).</summary>
    private void ShowPixKey()
    {
        // Does nothing before an order is open or when the key is missing or not configured.
        if (order == null || pixKey is not { Configured: true })
            return;

        pixPicker = false;
        tapPicker = false;
        // On failure the message in amountError appears on the select screen, since the click
        // callback re-renders.
        if (!AmountIsValid())
            return;

        method = PaymentMethod.PixKey;
        step = Step.Result;
        isLoading = false;
        paid = false;
        error = null;
        // No payment exists in this flow, so clearing the id makes the hub ignore every
        // notification meanwhile.
        createdPaymentId = Guid.Empty;
        copyLabel = "Copiar código";

        // The code is built locally from the key, the amount and the order number, with no call to
        // a gateway.
        qrText = PixShare.StaticCode(pixKey, amount, order.OrderNumber);
        qrImage = GenerateQr(qrText);
    }

    private async Task OpenWhatsAppAsync(string url)
    {
        try
        {
            // Any failure, including a URL that Uri cannot parse, ends in a toast instead of an
            // exception.
            await Microsoft.Maui.ApplicationModel.Launcher.Default.OpenAsync(new Uri(url));
        }
        catch (Exception ex)
        {
            Toast.Error($"Não foi possível abrir o WhatsApp. {ErrorText.Of(ex)}");
        }
    }

    private async Task GenerateAsync(PaymentMethod selectedMethod, Guid? gatewayId = null)
    {
        // The isLoading check stops a second click from creating a second payment while the first
        // request runs.
        if (order == null || isLoading)
            return;

        pixPicker = false;
        if (!AmountIsValid())
        {
            StateHasChanged();
            return;
        }

        method = selectedMethod;
        step = Step.Result;
        isLoading = true;
        paid = false;
        error = null;
        qrText = null;
        qrImage = null;
        createdPaymentId = Guid.Empty;
        // Renders the spinner before the checks and the request, so the operator sees that the
        // click was taken.
        StateHasChanged();

        // Cash 20.00 against amount 30.00 returns to Select with an error; no cash or zero cash
        // skips this check.
        if (selectedMethod == PaymentMethod.Cash
            && cashReceived is > 0 and var entregue && entregue < amount)
        {
            amountError = "O valor recebido em dinheiro é menor que o valor a cobrar.";
            step = Step.Select;
            isLoading = false;
            StateHasChanged();
            return;
        }
        // The received cash goes to the request only when it exceeds the charge, which is exactly
        // when Change has a value. If the customer hands over the exact amount, ChangeFor is
        // null.
        var cashReceivedAmount = selectedMethod == PaymentMethod.Cash && Change.HasValue ? cashReceived : null;

        var result = await PaymentService.CreateAsync(new CreatePaymentRequest(
            order.Id, selectedMethod, amount, GatewayId: gatewayId,
            ChangeFor: cashReceivedAmount));
        // Cleared before checking the result, so the error or success branch of RenderContent can
        // show.
        isLoading = false;
        if (!result.Success || result.Data == null)
        {
            error = result.ErrorMessage ?? "Não foi possível gerar o pagamento.";
            StateHasChanged();
            return;
        }

        createdPaymentId = result.Data.PaymentId;
        // Methods that PaymentMethodRules.IsInPerson accepts count as paid at once, without
        // waiting for a hub notification.
        if (PaymentMethodRules.IsInPerson(selectedMethod))
        {
            paid = true;
            StateHasChanged();
            await NotifyChangedAsync();
            return;
        }

        // Other methods need the QR text from the gateway; without it the error branch shows
        // instead of the QR screen.
        qrText = result.Data.QrCodeText;
        if (string.IsNullOrWhiteSpace(qrText))
            error = "O gateway não retornou o código PIX.";
        else
            qrImage = GenerateQr(qrText);
        StateHasChanged();
        // The parent is told even while confirmation is pending, because a new payment now exists
        // on the order.
        await NotifyChangedAsync();
    }

    private async Task ChargeTapAsync(string tapMethod, int installments)
    {
        if (order == null || isLoading)
            return;
        // Checks run before any state changes, so a rejected value leaves the Tap picker open on
        // the select screen.
        if (!AmountIsValid())
        {
            StateHasChanged();
            return;
        }
        // For example 0.50 passes AmountIsValid but is refused here.
        if (amount < 1)
        {
            amountError = "O valor mínimo para Tap é R$ 1,00.";
            StateHasChanged();
            return;
        }
        // A typed value outside the text box bounds is still forced into 1 to 12, for example 15
        // becomes 12.
        installments = Math.Clamp(installments, 1, 12);
        // For example 5.00 in 6 installments gives 0.83 each and is refused, while 5 installments
        // give 1.00 and pass.
        if (tapMethod == "credit" && amount / installments < 1)
        {
            amountError = $"Cada parcela precisa ser de pelo menos R$ 1,00 — com {installments}x " +
                          $"cada uma ficaria R$ {amount / installments:N2}. Reduza as parcelas.";
            StateHasChanged();
            return;
        }

        // Unlike GenerateAsync, the Tap path closes only its own picker before moving to the
        // Result step.
        tapPicker = false;

        method = PaymentMethod.Tap;
        step = Step.Result;
        isLoading = true;
        paid = false;
        error = null;
        createdPaymentId = Guid.Empty;
        StateHasChanged();

        // The chosen provider can be missing from the list, for example when the dropdown was
        // never touched and holds a value that is no longer listed. In that case the charge falls
        // back to GatewayType.InfinitePay.
        var gatewayType = tapGateways.FirstOrDefault(g => g.Id == tapSelectedGatewayId)?.Type
                          ?? GatewayType.InfinitePay;
        // Rounded away from zero to whole cents: 12.345 becomes 1234.5 and then 1235.
        var amountInCents = (long)Math.Round(amount * 100m, MidpointRounding.AwayFromZero);
        // Each attempt gets a new id, written as 32 hex digits without hyphens.
        var clientRequestId = Guid.NewGuid().ToString("N");
        var tapResult = await TapService.ChargeAsync(gatewayType, amountInCents, tapMethod, installments, clientRequestId);

        // A device refusal stops here, so no payment is recorded for it.
        if (!tapResult.Success)
        {
            isLoading = false;
            error = tapResult.Warning ?? "O pagamento por aproximação não foi concluído.";
            StateHasChanged();
            return;
        }

        // The device NSU is sent as the external reference, and no gateway id goes with this
        // request.
        var result = await PaymentService.CreateAsync(new CreatePaymentRequest(
            order.Id, PaymentMethod.Tap, amount, ExternalReference: tapResult.Nsu));

        isLoading = false;
        // Reaching here means the device already approved the charge, which is why the fallback
        // message points the operator to the payments list.
        if (!result.Success || result.Data == null)
        {
            error = result.ErrorMessage
                    ?? "O pagamento foi aprovado no aparelho, mas não foi possível registrar. Confira em Pagamentos.";
            StateHasChanged();
            return;
        }

        createdPaymentId = result.Data.PaymentId;
        paid = true;
        StateHasChanged();
        await NotifyChangedAsync();
    }

    /// <summary>
    /// Skipped when the parent bound no handler.
    /// </summary>
    private async Task NotifyChangedAsync()
    {
        if (OnChanged.HasDelegate)
            await OnChanged.InvokeAsync();
    }

    private void HandlePaymentStatusChanged(PaymentStatusChangedNotification n)
    {
        // Notifications arriving while the dialog is hidden, or for a payment other than the
        // current attempt, are dropped.
        if (!visible || n.PaymentExternalId != createdPaymentId)
            return;

        // InvokeAsync runs the update on the component's renderer context, since the hub can raise
        // the event from another thread; the returned task is discarded so the hub is not held.
        _ = InvokeAsync(async () =>
        {
            // Statuses are compared with the enum names, ignoring case.
            if (string.Equals(n.NewStatus, nameof(PaymentStatus.Approved), StringComparison.OrdinalIgnoreCase))
            {
                paid = true;
                error = null;
            }
            else if (string.Equals(n.NewStatus, nameof(PaymentStatus.Rejected), StringComparison.OrdinalIgnoreCase)
                     || string.Equals(n.NewStatus, nameof(PaymentStatus.Cancelled), StringComparison.OrdinalIgnoreCase))
            {
                error = "O pagamento foi recusado ou cancelado.";
            }
            else
            {
                // Any other status, such as a pending one, changes nothing and triggers no render.
                return;
            }

            StateHasChanged();
            await NotifyChangedAsync();
        });
    }

    /// <summary>
    /// Error correction level M, with 10 pixels per module; the result is a data URI used directly
    /// as the img src.
    /// </summary>
    private static string GenerateQr(string text)
    {
        using var g = new QRCodeGenerator();
        using var data = g.CreateQrCode(text, QRCodeGenerator.ECCLevel.M);
        var png = new PngByteQRCode(data);
        var bytes = png.GetGraphic(10);
        return "data:image/png;base64," + Convert.ToBase64String(bytes);
    }

    private async Task CopyAsync()
    {
        // Nothing to copy before a QR code has been generated.
        if (string.IsNullOrEmpty(qrText))
            return;
        try
        {
            await JS.InvokeVoidAsync("navigator.clipboard.writeText", qrText);
            copyLabel = "Copiado!";
        }
        catch
        {
            // Any failure of the browser clipboard call only changes the button label.
            copyLabel = "Copie manualmente";
        }
        StateHasChanged();
    }

    /// <summary>Volta da tela de QR/resultado para a escolha de método, sem fechar o modal.</summary>
    private void BackToSelect()
    {
        // The amount and cash fields are kept; clearing createdPaymentId means a late notification
        // for the abandoned payment cannot change this screen.
        step = Step.Select;
        error = null;
        amountError = null;
        createdPaymentId = Guid.Empty;
        StateHasChanged();
    }

    /// <summary>
    /// Called through a click callback, so the re-render that follows passes the new value to the
    /// dialog.
    /// </summary>
    private void Close() => visible = false;

    /// <summary>
    /// Unsubscribing stops the hub from calling into this component after it is disposed.
    /// </summary>
    public void Dispose()
        => NotificationHub.OnPaymentStatusChanged -= HandlePaymentStatusChanged;
}
