/*
 * Assembles receipts as lists of ReceiptLine values and prints nothing itself. Four public
 * builders make the customer receipt, the kitchen ticket, the cancellation slip and the printer
 * test. Each builder first normalizes the column count, then feeds strings to a private Lines
 * accumulator that word-wraps every string through Wrap and returns the collected list. TwoCols
 * pads a label and an amount to the full width, and FriendlyId and FulfillmentLabel supply the
 * header the three order builders share. Amounts are formatted with the "C" currency pattern of
 * the shared pt-BR culture held in Br.
 */
using System.Globalization;
using RalriVan.Shared.Enums;
using RalriVan.Shared.Models.Item;
using RalriVan.Shared.Models.Food99;
using RalriVan.Shared.Models.IFood;
using RalriVan.Shared.Models.Order;
using RalriVan.Shared.Models.OrderProduct;
using RalriVan.Shared.Rules;
using RalriVan.Utilities;

namespace RalriVan.Services.Printing;

/// <summary>
/// Monta a lista de linhas de um recibo/pedido. NAO imprime nada – só o que sai no papel.
/// </summary>
public static class ReceiptBuilder
{
    /// <summary>
    /// One shared culture instance, so every ToString("C", Br) call below formats amounts the same
    /// Brazilian way.
    /// </summary>
    private static readonly CultureInfo Br = new("pt-BR");

    /// <summary>Recibo completo do pedido (cliente/cupom).</summary>
    public static List<ReceiptLine> BuildOrder(OrderResponse order, int columns, string title = "PEDIDO")
    {
        // Widths under 24 become 32, so a caller passing 0 or a negative width still gets
        // 32-column output, and every rule and wrap below uses the normalized value.
        columns = Normalize(columns);
        var lines = new Lines(columns);
        // Both separators are exactly one printer width, so Lines.Add keeps each on a single line;
        // they are always added without large, which would halve the width and split them.
        var rule = new string('-', columns);
        var soft = new string('.', columns);

        lines.Add(title, bold: true, large: true, center: true);
        lines.Add($"#{FriendlyId(order)}", bold: true, large: false, center: true);
        lines.Add(FulfillmentLabel(order), bold: false, large: false, center: true);

        // Each 99Food header line is added only when its value exists, so an order with none of
        // them adds nothing here.
        if (order.Source == OrderSource.Food99)
        {
            if (order.Food99OrderIndex is int dailyIndex)
                lines.Add($"Pedido 99Food: #{dailyIndex}", bold: true, large: false, center: true);
            if (!string.IsNullOrWhiteSpace(order.Food99OrderId))
                lines.Add($"ID 99Food: {order.Food99OrderId}", bold: false, large: false, center: true);
            if (!string.IsNullOrWhiteSpace(order.Food99Locator))
                lines.Add($"Localizador: {order.Food99Locator}", bold: true, large: false, center: true);
            // The property pattern binds and adds the text only when the helper returns non-null.
            if (Food99OrderDisplay.CodeText(order) is { } handoff)
                lines.Add(handoff, bold: true, large: false, center: true);
            if (Food99OrderDisplay.CutleryText(order) is { } cutlery)
                lines.Add($"Enviar talher: {cutlery.ToUpperInvariant()}", bold: true, large: false, center: true);
        }

        lines.Add(rule);
        lines.Add($"Data: {OrderDisplay.FormatOrderDate(order.CreatedAt)}");
        var customer = OrderDisplay.GetCustomerName(order);
        if (!string.IsNullOrWhiteSpace(customer) && customer != "-") lines.Add($"Cliente: {customer}");
        // Computed once and reused for the phone, the tax document and the whole delivery-address
        // section further down, so one privacy decision controls all customer data on the receipt.
        var printsCustomerData = ReceiptPrivacyRules.PrintsCustomerData(
            order.IFoodDeliveredBy, order.DeliveryPartner, order.PartnerDeliveryStatus);

        var phone = OrderDisplay.GetCustomerPhone(order);
        // A "-" from the helper is treated as missing, the same way the customer name is checked
        // above.
        if (printsCustomerData && !string.IsNullOrWhiteSpace(phone) && phone != "-")
            lines.Add($"Telefone: {phone}");

        if (printsCustomerData && !string.IsNullOrWhiteSpace(order.IFoodCustomerDocument))
            lines.Add($"CPF/CNPJ na nota: {order.IFoodCustomerDocument}");

        var localizer = IFoodOrderDisplay.LocalizerText(order);
        if (localizer is not null) lines.Add($"Localizador: {localizer}");
        if (!string.IsNullOrWhiteSpace(order.IFoodReturnCode))
            lines.Add($"Codigo de devolucao: {order.IFoodReturnCode}", bold: true);

        if (IFoodOrderDisplay.IsTurbo(order))
        {
            lines.Add(rule);
            lines.Add("** ENTREGA TURBO **", bold: true, center: true);
        }

        // The three branches are exclusive and checked in order: a SCHEDULED timing wins even when
        // the order type is TAKEOUT, so a scheduled takeout prints only the scheduled block.
        if (string.Equals(order.IFoodOrderTiming, "SCHEDULED", StringComparison.OrdinalIgnoreCase))
        {
            lines.Add(rule);
            lines.Add("** PEDIDO AGENDADO **", bold: true, center: true);
            if (order.IFoodScheduledFor is { } scheduledStart)
            {
                var text = OrderDisplay.FormatOrderDate(scheduledStart);
                // Only the end time's HH:mm is appended, in local time, giving e.g. "<start> -
                // 19:30".
                if (order.IFoodScheduledUntil is { } scheduledEnd)
                    text += $" - {scheduledEnd.ToLocalTime():HH:mm}";
                lines.Add($"Agendado para: {text}", bold: true);
            }
            if (order.IFoodPreparationStart is { } prepStart)
            {
                lines.Add($"Comece prep em: {OrderDisplay.FormatOrderDate(prepStart)}", bold: true);
                // The deadline is the prep start plus 8 minutes in local time; a prep start of
                // 18:50 local prints "Prazo maximo: 18:58".
                lines.Add($"Prazo maximo: {prepStart.AddMinutes(8).ToLocalTime():HH:mm}", bold: true);
            }
        }
        else if (string.Equals(order.IFoodOrderType, "TAKEOUT", StringComparison.OrdinalIgnoreCase))
        {
            lines.Add(rule);
            lines.Add("** PEDIDO PARA RETIRAR **", bold: true, center: true);
            if (order.IFoodScheduledFor is { } pickupTime)
                lines.Add($"Retirada: {OrderDisplay.FormatOrderDate(pickupTime)}", bold: true);
        }
        else if (IFoodOrderDisplay.IsDineIn(order))
        {
            if (order.IFoodScheduledFor is { } diningTime)
            {
                lines.Add(rule);
                lines.Add($"Consumo no local: {OrderDisplay.FormatOrderDate(diningTime)}", bold: true);
            }
        }

        var takeoutMode = IFoodOrderDisplay.TakeoutModeText(order);
        if (takeoutMode is not null) lines.Add($"Modo: {takeoutMode}");
        var pickupArea = IFoodOrderDisplay.PickupAreaText(order);
        if (pickupArea is not null) lines.Add($"Vaga: {pickupArea}", bold: true);
        if (!string.IsNullOrWhiteSpace(order.IFoodTakeoutObservations))
            lines.Add($"Obs retirada: {order.IFoodTakeoutObservations}");

        lines.Add(rule);
        lines.Add("ITENS DO PEDIDO", bold: true, center: true);

        // A null product list is treated as empty, so the section keeps its heading but has no
        // items.
        var products = order.OrderProducts ?? new List<OrderProductResponse>();
        for (var i = 0; i < products.Count; i++)
        {
            var op = products[i];
            var name = op.Product?.Name ?? "Item";
            // The line total comes from price, unit discount and quantity; the promo line below
            // shows the discount separately rather than subtracting it again.
            var lineTotal = OrderTotals.Line(op.Price, op.UnitDiscount, op.Quantity);

            lines.Add(TwoCols($"{OrderDisplay.Qty(op.Quantity)}x {name}", lineTotal.ToString("C", Br), columns));

            // The promo line is added only for a positive unit discount, and its amount is the
            // discount multiplied out over the quantity.
            if (op.UnitDiscount > 0)
                lines.Add($"   Promo {op.PromotionName}: -{OrderTotals.LineDiscount(op.UnitDiscount, op.Quantity).ToString("C", Br)}");

            foreach (var opt in OptionDisplay.Ordered(op.Items))
            {
                if (string.IsNullOrWhiteSpace(opt.Name)) continue;
                var text = OptionDisplay.Text(opt);
                // Highlighted options are uppercased, marked ">>" and printed bold; plain options
                // get "+". Only options with a positive price get a right-aligned amount.
                var line = opt.Highlight ? $"   >> {text.ToUpperInvariant()}" : $"   + {text}";
                lines.Add(opt.Price > 0 ? TwoCols(line, OptionDisplay.Total(opt).ToString("C", Br), columns) : line,
                    bold: opt.Highlight);
            }

            if (!string.IsNullOrWhiteSpace(op.Observation)) lines.Add($"   Obs: {op.Observation}");
            // The dotted separator goes between products, never after the last one.
            if (i < products.Count - 1) lines.Add(soft);
        }

        if (!string.IsNullOrWhiteSpace(order.Observation))
        {
            lines.Add(rule);
            lines.Add($"Obs do pedido: {order.Observation}");
        }

        lines.Add(rule);
        lines.Add(TwoCols("Subtotal", order.SubTotal.ToString("C", Br), columns));
        // A null or zero freight prints no delivery-fee line.
        if (order.Freight is { } freight && freight > 0)
            lines.Add(TwoCols("Taxa de entrega", freight.ToString("C", Br), columns));

        // Fees from both iFood and 99Food lists are printed, with a null list treated as empty.
        foreach (var fee in order.IFoodFees ?? new List<IFoodOrderFeeResponse>())
            lines.Add(TwoCols(IFoodOrderDisplay.FeeText(fee), fee.Value.ToString("C", Br), columns));
        foreach (var fee99 in order.Food99Fees ?? new List<Food99OrderFeeResponse>())
            lines.Add(TwoCols(Food99OrderDisplay.FeeText(fee99.Type), fee99.Value.ToString("C", Br), columns));

        // Benefits, subsidies, coupon and reason are printed only under a positive overall
        // discount; with no discount they are skipped even when present.
        if (order.Discount is { } discount && discount > 0)
        {
            lines.Add(TwoCols("Desconto", $"-{discount.ToString("C", Br)}", columns));
            foreach (var (benefitName, benefitAmount) in IFoodOrderDisplay.BenefitLines(order))
                lines.Add($"  {benefitName}: {benefitAmount.ToString("C", Br)}");
            foreach (var (subsidyName, subsidyAmount) in Food99OrderDisplay.SubsidyLines(order))
                lines.Add($"  {subsidyName}: {subsidyAmount.ToString("C", Br)}");
            if (!string.IsNullOrWhiteSpace(order.CouponCode)) lines.Add($"  Cupom: {order.CouponCode}");
            if (!string.IsNullOrWhiteSpace(order.DiscountReason)) lines.Add($"  ({order.DiscountReason})");
        }

        // The total is taken as stored on the order, not recomputed from the lines printed above.
        lines.Add(TwoCols("VALOR TOTAL", order.TotalAmount.ToString("C", Br), columns), bold: true);

        // Only approved and pending payments are kept; any other status is dropped. Approved ones
        // print "PAGO" and pending ones "COBRAR".
        var payments = (order.Payments ?? new List<Shared.Models.Payment.PaymentResponse>())
            .Where(p => p.Status is PaymentStatus.Approved or PaymentStatus.Pending)
            .ToList();
        if (payments.Count > 0)
        {
            lines.Add(rule);
            lines.Add("FORMAS DE PAGAMENTO", bold: true, center: true);
            foreach (var payment in payments)
            {
                var prefix = payment.Status == PaymentStatus.Approved ? "PAGO" : "COBRAR";
                lines.Add(TwoCols($"{prefix} {IFoodOrderDisplay.PaymentText(payment)}", payment.Amount.ToString("C", Br), columns));
                if (IFoodOrderDisplay.ChangeText(payment) is { } change)
                    lines.Add($"   {change}", bold: true);
            }
        }

        if (printsCustomerData && !string.IsNullOrWhiteSpace(order.DeliveryAddress))
        {
            lines.Add(rule);
            lines.Add("ENTREGA", bold: true, center: true);
            // The formatted address may contain newlines; it is split on them, blank pieces are
            // dropped, and each piece is then wrapped by Lines.
            foreach (var part in DeliveryAddressRules.Line(order.DeliveryAddress, order.DeliveryNumber)
                         .Split('\n', StringSplitOptions.RemoveEmptyEntries))
                lines.Add(part);

            if (!string.IsNullOrWhiteSpace(order.DeliveryAddressComplement))
                lines.Add($"Comp: {order.DeliveryAddressComplement}");
            if (!string.IsNullOrWhiteSpace(order.DeliveryReference))
                lines.Add($"Ref: {order.DeliveryReference}");
            var district = OrderDisplay.DeliveryDistrict(order);
            if (district is not null) lines.Add($"Bairro: {district}");
            var city = OrderDisplay.DeliveryCity(order);
            if (city is not null) lines.Add($"Cidade: {city}");
            if (!string.IsNullOrWhiteSpace(order.DeliveryZipCode))
                lines.Add($"CEP: {order.DeliveryZipCode}");
        }

        lines.Add(rule);
        lines.Add("Impresso por RalriVan", center: true);
        return lines.Items;
    }

    /// <summary>Ticket de cozinha/producao (sem dados financeiros).</summary>
    public static List<ReceiptLine> BuildKitchen(OrderResponse order, IReadOnlyList<OrderProductResponse> items,
        int columns, string title = "COZINHA")
    {
        // Prints no prices, payments or address. The items are passed in separately, so the caller
        // chooses which products go on the ticket.
        columns = Normalize(columns);
        var lines = new Lines(columns);
        var rule = new string('-', columns);
        var soft = new string('.', columns);

        lines.Add(title, bold: true, large: true, center: true);
        lines.Add($"#{FriendlyId(order)}", bold: true, large: false, center: true);
        lines.Add(FulfillmentLabel(order), bold: true, large: false, center: true);
        lines.Add(rule);
        lines.Add($"Hora: {OrderDisplay.FormatOrderDate(order.CreatedAt)}");
        var customer = OrderDisplay.GetCustomerName(order);
        if (!string.IsNullOrWhiteSpace(customer) && customer != "-") lines.Add($"Cliente: {customer}");
        if (IFoodOrderDisplay.IsTurbo(order)) lines.Add("** TURBO **", bold: true, large: true, center: true);
        // The scheduled branch needs both the SCHEDULED timing and a scheduled time; without the
        // time it falls through to the recommended prep start.
        if (string.Equals(order.IFoodOrderTiming, "SCHEDULED", StringComparison.OrdinalIgnoreCase)
            && order.IFoodScheduledFor is { } scheduledStart)
        {
            lines.Add($"AGENDADO: {OrderDisplay.FormatOrderDate(scheduledStart)}", bold: true);
            if (order.IFoodPreparationStart is { } prepStart)
                lines.Add($"Comece prep: {OrderDisplay.FormatOrderDate(prepStart)}", bold: true);
        }
        else if (order.IFoodRecommendedPreparationStart is { } preparationStart)
        {
            lines.Add($"Preparar as: {OrderDisplay.FormatOrderDate(preparationStart)}", bold: true);
        }
        lines.Add(rule);

        for (var i = 0; i < items.Count; i++)
        {
            var op = items[i];
            var name = op.Product?.Name ?? "Item";
            lines.Add($"{OrderDisplay.Qty(op.Quantity)}x {name}", bold: true);
            // Highlights are added as large, so they wrap at half width; with 32 columns that is
            // 16 characters per line.
            foreach (var highlight in OptionDisplay.HighlightTexts(op.Items))
                lines.Add($">> {highlight.ToUpperInvariant()}", bold: true, large: true);
            foreach (var opt in OptionDisplay.Extras(op.Items))
            {
                if (!string.IsNullOrWhiteSpace(opt.Name)) lines.Add($"   + {OptionDisplay.Text(opt)}");
            }
            if (!string.IsNullOrWhiteSpace(op.Observation)) lines.Add($"   Obs: {op.Observation}");
            if (i < items.Count - 1) lines.Add(soft);
        }

        // Unlike BuildOrder, the ticket ends after the last item, with no closing rule or footer.
        return lines.Items;
    }

    /// <summary>Recibo de pedido cancelado (mostra os itens confirmados).</summary>
    public static List<ReceiptLine> BuildCancelled(OrderResponse order, int columns, string title = "PEDIDO")
    {
        columns = Normalize(columns);
        var lines = new Lines(columns);
        var rule = new string('-', columns);

        lines.Add(title, bold: true, center: true);
        lines.Add("CANCELADO", bold: true, large: true, center: true);
        lines.Add($"#{FriendlyId(order)}", bold: true, large: true, center: true);
        lines.Add(FulfillmentLabel(order), bold: true, large: false, center: true);
        lines.Add(rule);
        lines.Add($"Hora: {OrderDisplay.FormatOrderDate(order.CreatedAt)}");
        var customer = OrderDisplay.GetCustomerName(order);
        if (!string.IsNullOrWhiteSpace(customer) && customer != "-") lines.Add($"Cliente: {customer}");
        if (!string.IsNullOrWhiteSpace(order.CancellationReason)) lines.Add($"Motivo: {order.CancellationReason}");
        lines.Add(rule);

        // Only confirmed products are listed, with no prices. The target-typed new() stands in for
        // a null product list.
        foreach (var op in (order.OrderProducts ?? new()).Where(op => op.Confirmed))
            lines.Add($"{OrderDisplay.Qty(op.Quantity)}x {op.Product?.Name ?? "Item"}", bold: true);

        lines.Add(rule);
        lines.Add("NAO PREPARAR / NAO ENVIAR", bold: true, center: true);
        return lines.Items;
    }

    /// <summary>Recibo de teste da impressora.</summary>
    public static List<ReceiptLine> BuildTest(int columns, string name)
    {
        // The width printed on the test slip is the normalized one, so asking for 20 columns
        // reports 32.
        columns = Normalize(columns);
        var lines = new Lines(columns);
        lines.Add("TESTE DE IMPRESSAO", bold: true, center: true);
        lines.Add(new string('-', columns));
        lines.Add($"Impressora: {name}");
        lines.Add($"Largura: {columns} colunas");
        lines.Add($"Se voce esta lendo isto,");
        lines.Add($"a impressao esta OK!");
        return lines.Items;
    }

    // ---------- helpers ----------

    private static int Normalize(int columns) => columns >= 24 ? columns : 32;

    /// <summary>
    /// The label is chosen in order: the iFood display id when not blank, then a positive order
    /// number, then the short form of the order Id.
    /// </summary>
    private static string FriendlyId(OrderResponse order)
        => !string.IsNullOrWhiteSpace(order.IFoodDisplayId) ? order.IFoodDisplayId!
        : order.OrderNumber > 0 ? order.OrderNumber.ToString()
        : OrderDisplay.ShortId(order.Id);

    private static string FulfillmentLabel(OrderResponse order)
        => OrderDisplay.GetFulfillmentLabel(order).ToUpperInvariant();

    /// <summary>Junta esquerda e direita numa única linha, separadas por espaços.</summary>
    private static string TwoCols(string left, string value, int columns)
    {
        // With 32 columns, "Subtotal" (8 chars) and an 8-char amount leave a gap of 16, giving
        // exactly 32 characters. When the gap is zero or negative, one space joins the parts, and
        // Lines then wraps the over-long result.
        var gap = columns - left.Length - value.Length;
        return gap > 0 ? left + new string(' ', gap) + value : left + " " + value;
    }

    /// <summary>Quebra texto em linhas de até <paramref name="columns"/> caracteres.</summary>
    private static IEnumerable<string> Wrap(string text, int columns)
    {
        // A width below 1 falls back to 32.
        if (columns < 1) columns = 32;
        // Text that already fits is returned unchanged as one line; an empty string yields one
        // empty line.
        if (text.Length <= columns) { yield return text; yield break; }

        // Words split on single spaces are packed greedily: a word joins the current line if it
        // fits after one space, otherwise the line is emitted and the word starts a new one.
        var words = text.Split(' ');
        var line = new System.Text.StringBuilder();
        foreach (var word in words)
        {
            if (line.Length == 0) line.Append(word);
            else if (line.Length + 1 + word.Length <= columns) line.Append(' ').Append(word);
            else
            {
                yield return line.ToString();
                line.Clear().Append(word);
            }
            // A word longer than the width is cut into full-width pieces and the remainder carries
            // on as the current line; with width 10, a 25-character word gives two 10-character
            // lines and keeps 5 characters.
            while (line.Length > columns)
            {
                yield return line.ToString(0, columns);
                var rest = line.ToString(columns, line.Length - columns);
                line.Clear().Append(rest);
            }
        }
        // Emits the last partial line, which the loop itself never yields.
        if (line.Length > 0) yield return line.ToString();
    }

    /// <summary>
    /// Accumulates lines for one receipt at a fixed width; every builder adds through it and
    /// returns its Items list.
    /// </summary>
    private sealed class Lines
    {
        private readonly int _columns;
        public Lines(int columns) { _columns = columns; Items = new List<ReceiptLine>(); }
        public List<ReceiptLine> Items { get; }

        /// <summary>Adiciona texto (quebrando). Com large=true, a largura vira a metade.</summary>
        public void Add(string text, bool bold = false, bool large = false, bool center = false)
        {
            // Integer division, so 32 columns give 16 for large text and 25 give 12.
            var width = large ? _columns / 2 : _columns;
            foreach (var part in ReceiptBuilder.Wrap(text, width))
                Items.Add(new ReceiptLine(part, bold, large, center));
        }
    }
}
