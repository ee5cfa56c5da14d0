using RalriVan.Services.Notification.Interfaces;
using RalriVan.Shared.Enums;
using RalriVan.Shared.Models.Order;
using RalriVan.Shared.Models.OrderProduct;
using RalriVan.Shared.Models.Payment;
using RalriVan.Shared.Rules;

namespace RalriVan.Utilities;

/// <summary>
/// Como um pedido aparece nas telas. O mesmo dado tem que ter a mesma cara em todo
/// lugar, então cor de status, origem e "pronto de verdade" saem daqui, e não copiados
/// em cada página.
/// </summary>
public static class OrderDisplay
{
    /// <summary>Janela da 99Food para aceitar o pedido: 5 minutos a partir da criação.</summary>
    public const int Food99AcceptMinutes = 5;

    /// <summary>A partir daqui (em minutos) a lista marca o pedido em ATRASO.</summary>
    public const int LateAfterMinutes = 20;

    public const string IFoodCancellationSentText = "Cancelamento enviado ao iFood. O pedido será cancelado quando o iFood confirmar.";

    /// <summary>
    /// Quantidade para tela, sem o .00 que o campo decimal carrega: 1.00 vira 1, 1.50 fica 1.5.
    /// </summary>
    public static string Qty(decimal quantity) => quantity.ToString("0.###");

    public static string GetStatusClass(OrderStatus status) => status switch
    {
        OrderStatus.Pending => "status-pending",
        OrderStatus.InPreparation => "status-inpreparation",
        OrderStatus.ReadyForDelivery => "status-ready",
        OrderStatus.OutForDelivery => "status-outfordelivery",
        OrderStatus.Delivered => "status-delivered",
        OrderStatus.Cancelled => "status-cancelled",
        OrderStatus.Finished => "status-finalizado",
        _ => string.Empty
    };

    public static string GetStatusText(OrderStatus status)
    {
        return status != OrderStatus.ReadyForDelivery ? OrderStatusNames.Of(status) : "Pronto";
    }

    /// <summary>
    /// "Pronto" sozinho quebra a régua nos pedidos que não são de mesa nem balcão: o cliente
    /// ainda espera que alguém vá buscar ou ser entregue. Por isso estes pedidos dizem
    /// "Pronto para _____". Mesa e balcão continuam no "Pronto" de sempre.
    /// </summary>
    public static string GetStatusText(OrderStatus status, OrderResponse order)
    {
        // Only a Ready status on an order that is neither a table nor counter order gets the
        // longer text. Every other combination falls back to the single-argument text.
        if (status != OrderStatus.ReadyForDelivery || order.Table != null || order.Source == OrderSource.Counter)
        {
            return GetStatusText(status);
        }

        // IsDeliveryOrder decides between delivery and pickup. An iFood order with no order type
        // counts as delivery here.
        return IsDeliveryOrder(order) ? "Pronto para entrega" : "Pronto para retirada";
    }

    /// <summary>
    /// Status do item na tela do pedido. Só faz sentido para quem vai para a cozinha:
    /// os demais itens não mostram etapa de preparo.
    /// </summary>
    public static string? GetItemPrepLabel(OrderProductResponse op)
    {
        // Unconfirmed items and items whose product is missing or not sent to the kitchen return
        // null, so the screen shows no preparation step at all.
        if (!op.Confirmed || op.Product?.SendToKitchen != true)
        {
            return null;
        }

        return op.Prepared ? "Pronto" : "Em preparação";
    }

    /// <summary>
    /// This does not check whether the item goes to the kitchen. Callers are expected to use it
    /// only where GetItemPrepLabel returned a label.
    /// </summary>
    public static string GetItemPrepClass(OrderProductResponse op) =>
        op.Prepared ? "item-prep-ready" : "item-prep-cooking";

    /// <summary>
    /// Matching is case-insensitive. An unknown type is shown as it came, and a null type shows
    /// "-".
    /// </summary>
    public static string GetIFoodOrderTypeLabel(string? orderType) => orderType?.ToUpperInvariant() switch
    {
        "DELIVERY" => "Entrega",
        "TAKEOUT" => "Retirada",
        "DINE_IN" => "Consumo no local",
        "INDOOR" => "Mesa",
        _ => orderType ?? "-"
    };

    public static string GetFulfillmentLabel(OrderResponse order)
    {
        // A table takes priority over every source, so a table order from any channel reads "Mesa
        // N".
        if (order.Table?.Number is { } tableNumber)
        {
            return $"Mesa {tableNumber}";
        }

        if (order.Source == OrderSource.IFood)
        {
            return "iFood · " + GetIFoodOrderTypeLabel(order.IFoodOrderType);
        }

        if (order.Source == OrderSource.Food99)
        {
            // Anything other than Pickup, including Platform, reads "Entrega".
            return "99Food · " + (order.Food99DeliveryType == Food99DeliveryType.Pickup
                ? "Retirada"
                : "Entrega");
        }

        if (order.Source == OrderSource.Counter)
        {
            return "Balcão";
        }

        // For web and WhatsApp orders, either a street address or a neighborhood is enough to
        // count as delivery.
        var delivery = !string.IsNullOrWhiteSpace(order.DeliveryAddress) || order.Neighborhood != null
            ? "Delivery"
            : "Retirada";

        // Any source not matched above, not only Web, gets the "Web" prefix.
        return order.Source == OrderSource.WhatsApp ? $"WhatsApp · {delivery}" : $"Web · {delivery}";
    }

    /// <summary>Cor do CHIP do status (paleta dos cards de ação do caixa), usado também na tabela de Pedidos.</summary>
    public static string GetStatusChipClass(OrderStatus status) => status switch
    {
        OrderStatus.Pending => "sc-pending",
        OrderStatus.InPreparation => "sc-inprep",
        OrderStatus.ReadyForDelivery => "sc-ready",
        OrderStatus.OutForDelivery => "sc-outfordelivery",
        OrderStatus.Delivered => "sc-delivered",
        OrderStatus.Cancelled => "sc-cancelled",
        OrderStatus.Finished => "sc-finalizado",
        _ => "sc-default"
    };

    /// <summary>Bairro, com fallback para o cadastro (pedidos antigos não guardavam o nome).</summary>
    public static string? DeliveryDistrict(OrderResponse o) =>
        !string.IsNullOrWhiteSpace(o.DeliveryDistrict) ? o.DeliveryDistrict : o.Neighborhood?.Name;

    /// <summary>Cidade (e estado), com fallback para o cadastro.</summary>
    public static string? DeliveryCity(OrderResponse o)
    {
        if (!string.IsNullOrWhiteSpace(o.DeliveryCity))
        {
            // The order's own city is preferred. The neighborhood's city is used only when the
            // order has none stored.
            return DeliveryAddressRules.CityLine(o.DeliveryCity, o.DeliveryState);
        }

        return DeliveryAddressRules.CityLine(o.Neighborhood?.City?.Name, o.Neighborhood?.City?.State);
    }

    public static bool HasDeliveryAddress(OrderResponse o) =>
        !string.IsNullOrWhiteSpace(o.DeliveryAddress) || DeliveryDistrict(o) != null;

    /// <summary>Pedido de entrega: não é retirada nem balcão.</summary>
    public static bool IsDeliveryOrder(OrderResponse order) =>
        order.Source == OrderSource.Food99
            ? order.Food99DeliveryType != Food99DeliveryType.Pickup
            : order.Source == OrderSource.IFood
                ? string.IsNullOrWhiteSpace(order.IFoodOrderType) ||
                  string.Equals(order.IFoodOrderType, "DELIVERY", StringComparison.OrdinalIgnoreCase)
                : !string.IsNullOrWhiteSpace(order.DeliveryAddress) || order.Neighborhood != null;

    /// <summary>
    /// Há item confirmado que tem que ir para a cozinha e ainda não foi marcado como pronto.
    /// </summary>
    public static bool HasPendingKitchen(OrderResponse order) =>
        (order.OrderProducts ?? new List<OrderProductResponse>())
        .Any(op => op.Confirmed && op.Product?.SendToKitchen == true && !op.Prepared);

    /// <summary>
    /// Tem ao menos um item confirmado que precisa da cozinha.
    /// </summary>
    public static bool HasKitchenItems(OrderResponse order) =>
        (order.OrderProducts ?? new List<OrderProductResponse>())
            .Any(op => op.Confirmed && op.Product?.SendToKitchen == true);

    /// <summary>
    /// Etapas que o atendente pode escolher agora. O atual entra sempre.
    /// Enquanto a cozinha tem item pendente, as etapas de pronto em diante ficam de fora.
    /// </summary>
    public static List<OrderStatus> GetSelectableStatuses(OrderResponse order)
    {
        var options = GetSelectableStatuses(order.Status, order.Table != null,
            IsDeliveryOrder(order), order.Source == OrderSource.IFood, HasKitchenItems(order));
        if (HasPendingKitchen(order))
        {
            // Only the ready-or-later steps are removed, never the current status. An order
            // already sitting in Ready still shows Ready even while a kitchen item is pending.
            options.RemoveAll(s => s != order.Status && s is OrderStatus.ReadyForDelivery or OrderStatus.Delivered or OrderStatus.OutForDelivery);
        }

        // Quando a plataforma entrega, a loja não marca saída, entrega nem finalização.
        if (PlatformDelivers(order))
        {
            // This runs after the kitchen filter, so both removals can apply together. The current
            // status always survives, because the select must still show where the order is.
            options.RemoveAll(s => s != order.Status && s is OrderStatus.Delivered or OrderStatus.Finished or OrderStatus.OutForDelivery);
        }

        return options;
    }

    public static List<OrderStatus> GetSelectableStatuses(
        OrderStatus current,
        bool hasTable,
        bool isDelivery = false,
        bool isIFood = false,
        bool hasKitchen = true)
    {
        // Delivered may be offered before Ready only for table orders or orders with nothing for
        // the kitchen. Any other order has to pass through Ready first.
        var canClosePayment = hasTable || !hasKitchen;
        // The current status is always the first option, so the list is never empty, even for
        // statuses with no case below.
        var options = new List<OrderStatus> { current };
        switch (current)
        {
            case OrderStatus.Pending:
                options.Add(OrderStatus.InPreparation);
                // Sem item de cozinha, o pedido pode ir direto para Pronto.
                if (!hasKitchen)
                {
                    options.Add(OrderStatus.ReadyForDelivery);
                }
                // Entrega sem item de cozinha pode sair direto.
                if (!hasKitchen && isDelivery)
                {
                    options.Add(OrderStatus.OutForDelivery);
                }
                if (canClosePayment) options.Add(OrderStatus.Delivered);
                options.Add(OrderStatus.Cancelled);
                break;
            case OrderStatus.InPreparation:
                options.Add(OrderStatus.ReadyForDelivery);
                if (canClosePayment) options.Add(OrderStatus.Delivered);
                options.Add(OrderStatus.Cancelled);
                break;
            case OrderStatus.ReadyForDelivery:
                if (isDelivery)
                {
                    options.Add(OrderStatus.OutForDelivery);
                }
                options.Add(OrderStatus.Delivered);
                options.Add(OrderStatus.Cancelled);
                break;
            case OrderStatus.OutForDelivery:
                options.Add(OrderStatus.Delivered);
                options.Add(OrderStatus.Cancelled);
                break;
            case OrderStatus.Delivered:
                if (hasTable) options.Add(OrderStatus.Finished);
                options.Add(OrderStatus.Cancelled);
                break;
        }

        // This removal also drops Delivered from the Pending, InPreparation, Ready and
        // OutForDelivery options. An iFood order at Delivered keeps only Delivered and Cancelled.
        if (isIFood)
        {
            // No iFood a loja não marca Entregue nem Finalizado por conta própria.
            options.RemoveAll(s => s != current
                && (s == OrderStatus.Delivered || s == OrderStatus.Finished));
        }

        return options;
    }

    /// <summary>Número curto do pedido para exibir na tela (só informativo; o id inteiro segue nas queries).</summary>
    public static string ShortId(Guid id) => id.ToString("N")[..6].ToUpperInvariant();

    /// <summary>O número do pedido: o #N sequencial, quando o backend o mandou.</summary>
    public static string OrderCode(OrderResponse o)
    {
        // A number of zero or less means the sequential number is not set, so the first six hex
        // characters of the id are shown instead.
        return o.OrderNumber > 0 ? o.OrderNumber.ToString() : ShortId(o.Id);
    }

    /// <summary>Data do pedido na lista: vem em UTC do backend, mostra no horário local.</summary>
    public static string FormatOrderDate(DateTimeOffset date)
    {
        // The default value stands for a date that never arrived, so it shows "--" instead of
        // 01/01/0001.
        if (date == default)
        {
            return "--";
        }

        // The offset is normalised to UTC before comparing Kind, and UtcDateTime always reports
        // Utc. In practice every non-default date is shown in the machine's local time.
        var local = date.UtcDateTime.Kind == DateTimeKind.Utc ? date.ToLocalTime() : date;
        return local.ToString("dd/MM/yyyy HH:mm");
    }

    public static string GetCustomerName(OrderResponse order) =>
        NormalizeValue(string.IsNullOrWhiteSpace(order.CustomerName) ? order.Customer?.Name : order.CustomerName);

    public static string GetCustomerPhone(OrderResponse order) =>
        NormalizeValue(order.Customer?.Phone);

    public static decimal GetPaidAmount(OrderResponse order) =>
        order.Payments?.Where(payment => payment.Status == PaymentStatus.Approved).Sum(payment => payment.Amount) ?? 0;

    /// <summary>Pago integralmente: libera "Marcar como entregue".</summary>
    public static bool IsFullyPaid(OrderResponse order) =>
        order.TotalAmount > 0 && GetPaidAmount(order) >= order.TotalAmount;

    private static string NormalizeValue(string? value, string fallback = "-") =>
        string.IsNullOrWhiteSpace(value) ? fallback : value.Trim();

    /// <summary>
    /// O pagamento pendente que este botão confirma, ou null quando o botão vira
    /// "Registrar pagamento" e recolhe o que falta pelas formas de sempre.
    /// Confirma só quando há UM pendente, sem gateway, de uma forma que o painel
    /// pode comprovar sozinho e com o valor exato do que falta.
    /// </summary>
    public static PaymentResponse? ConfirmablePayment(OrderResponse o)
    {
        if (!CanCollect(o))
        {
            return null;
        }

        // With zero or several pending payments the button cannot tell which one to confirm, so it
        // falls back to recording a new payment.
        var pending = (o.Payments ?? []).Where(p => p.Status == PaymentStatus.Pending).ToList();
        if (pending.Count != 1)
        {
            return null;
        }

        var payment = pending[0];
        // Payments tied to a gateway, sent as a link or paid online (app, partner or wallet) are
        // confirmed elsewhere, not by this button.
        if (payment.Gateway is not null ||
            payment.Method is PaymentMethod.Link or PaymentMethod.Online)
        {
            return null;
        }

        // Both sides are rounded to cents, so a pending payment matching the balance only below
        // the second decimal still counts as the exact amount. Example: total 50.00, approved
        // 20.00, pending 30.00 is confirmable; a pending 29.99 is not.
        if (Math.Round(payment.Amount, 2) != Math.Round(o.TotalAmount - GetPaidAmount(o), 2))
        {
            return null;
        }

        return payment;
    }

    public static string CollectLabel(OrderResponse o)
    {
        var payment = ConfirmablePayment(o);
        return payment is null ? "Registrar pagamento" : $"Marcar como pago · {IFoodOrderDisplay.PaymentText(payment)}";
    }

    public static bool CanEdit(OrderResponse o) =>
        o.Status != OrderStatus.Cancelled && o.Source is not OrderSource.IFood and not OrderSource.Food99;

    public static bool CanCollect(OrderResponse o) =>
        o.Status != OrderStatus.Cancelled && !IsFullyPaid(o) && !PlatformDelivers(o);

    // Em entrega ainda conta como pedido ativo.
    public static bool IsActive(OrderResponse o) => o.Status is OrderStatus.Pending or OrderStatus.InPreparation or OrderStatus.ReadyForDelivery or OrderStatus.OutForDelivery;
    /// <summary>
    /// Timing and type come as text from iFood and are compared without regard to case.
    /// </summary>
    public static bool IsScheduled(OrderResponse o) => string.Equals(o.IFoodOrderTiming, "SCHEDULED", StringComparison.OrdinalIgnoreCase);
    public static bool IsTakeout(OrderResponse o) => string.Equals(o.IFoodOrderType, "TAKEOUT", StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// Prazo para o pedido sair de PENDING: na 99Food, 5 minutos a partir da criação;
    /// no iFood (retirada ou entrega), 8 minutos a partir da criação, ou do início do
    /// preparo quando o pedido é agendado.
    /// Null quando o aceite não tem prazo.
    /// </summary>
    public static DateTimeOffset? AcceptDeadline(OrderResponse o)
    {
        // The 99Food deadline counts from creation, whatever the delivery type.
        if (o?.Source == OrderSource.Food99 && o.Status == OrderStatus.Pending)
        {
            return o.CreatedAt.AddMinutes(Food99AcceptMinutes);
        }

        // On iFood, only takeout or delivery orders get a deadline. Other order types return null.
        if (o.Source == OrderSource.IFood && o.Status == OrderStatus.Pending &&
            (IsTakeout(o) || IFoodShippingRules.IsDelivery(o.IFoodOrderType)))
        {
            if (!IsScheduled(o))
            {
                // Non-scheduled iFood orders get 8 minutes from creation. For example, created at
                // 12:00, the deadline is 12:08.
                return o.CreatedAt.AddMinutes(8);
            }

            // Agendado: o prazo conta a partir do início do preparo.
            if (o.IFoodPreparationStart is { } opens)
            {
                // A scheduled order with no preparation start yet has no deadline and falls
                // through to null.
                return opens.AddMinutes(8);
            }
        }

        return null;
    }

    public static string ScheduledText(OrderResponse o) =>
        o.IFoodScheduledFor is { } start
            ? $"Agendado {start.ToLocalTime():dd/MM HH:mm}{(o.IFoodScheduledUntil is { } until ? $"-{until.ToLocalTime():HH:mm}" : "")}"
            : "Agendado";

    public static string IFoodCardCss(OrderResponse o) => o.Source switch
    {
        OrderSource.IFood => o.Status == OrderStatus.Cancelled ? " cg-ifood-card cg-ifood-cancelled" : " cg-ifood-card",
        OrderSource.Food99 => o.Status == OrderStatus.Cancelled ? " cg-food99-card cg-ifood-cancelled" : " cg-food99-card",
        _ => string.Empty
    };

    public enum OriginKind { Table, Counter, Delivery, IFood, Food99 }

    public static OriginKind KindOf(OrderResponse o)
    {
        // Table is checked first, so a marketplace order linked to a table is classified as Table.
        if (o.Table != null)
        {
            return OriginKind.Table;
        }

        if (o.Source == OrderSource.IFood)
        {
            return OriginKind.IFood;
        }
        if (o.Source == OrderSource.Food99)
        {
            return OriginKind.Food99;
        }

        // Any other source without an address or neighborhood falls to Counter, WhatsApp and web
        // pickups included.
        return !string.IsNullOrWhiteSpace(o.DeliveryAddress) || o.Neighborhood != null ? OriginKind.Delivery : OriginKind.Counter;
    }

    public static string OriginLabel(OrderResponse o) => KindOf(o) switch
    {
        OriginKind.Table => $"Mesa {o.Table!.Number}",
        OriginKind.IFood => string.IsNullOrWhiteSpace(o.IFoodDisplayId) ? "iFood" : $"iFood #{o.IFoodDisplayId}",
        OriginKind.Food99 => o.Food99OrderIndex is { } index ? $"99Food #{index}" : "99Food",
        OriginKind.Delivery => "Delivery",
        _ => "Balcão"
    };

    /// <summary>O aviso escrito do card, o de maior prioridade. Atraso fica fora: tem borda e cor próprias.</summary>
    public static string? AlertText(OrderResponse o)
    {
        // O cliente pediu cancelamento e a janela de resposta está aberta: vale sobre tudo.
        if (AwaitsFood99CancellationAnswer(o))
        {
            return "Cliente pediu cancelamento";
        }

        // Checks run in priority order and the first match wins. A pending QR order from a table
        // comes right after a 99Food cancellation request.
        if (o.Source == OrderSource.Table && o.Status == OrderStatus.Pending)
        {
            return "Confirmar pedido da mesa";
        }

        if (o.Source == OrderSource.IFood && IsActive(o))
        {
            // For active iFood orders, scheduled beats a preparation time, which beats takeout.
            if (IsScheduled(o))
            {
                return ScheduledText(o);
            }

            if (IFoodOrderDisplay.PreparationStart(o) is { } start)
            {
                return $"Preparar às {start.ToLocalTime():HH:mm}";
            }

            if (IsTakeout(o))
            {
                return "Retirada no local";
            }
        }

        return null;
    }

    /// <summary>
    /// Age uses the local clock. A CreatedAt set in the future gives a negative age, which reads as
    /// "agora" and is never late.
    /// </summary>
    public static TimeSpan Age(OrderResponse o) => DateTimeOffset.Now - o.CreatedAt;

    // Acima de 12h é resíduo de pedido parado: não vira alarme.
    public static bool IsLate(OrderResponse o) =>
        o.Status is OrderStatus.Pending or OrderStatus.InPreparation or OrderStatus.ReadyForDelivery &&
        Age(o).TotalMinutes >= LateAfterMinutes && Age(o).TotalHours < 12;

    /// <summary>"há 14 min" / "há 2 h 09" / data quando o pedido já passou do dia.</summary>
    public static string Ago(OrderResponse o)
    {
        var age = Age(o);
        if (age.TotalMinutes < 1)
        {
            return "agora";
        }

        if (age.TotalHours < 1)
        {
            return $"há {(int)age.TotalMinutes} min";
        }

        if (age.TotalDays < 1)
        {
            // The whole hours come from TotalHours and the minutes come from the Minutes
            // component. For example, 2 h 9 min shows "há 2 h 09".
            return $"há {(int)age.TotalHours} h {age.Minutes:D2}";
        }

        // From one day on, the creation date and time are shown instead of a relative age.
        return o.CreatedAt.ToLocalTime().ToString("dd/MM HH:mm");
    }

    public static string PaymentStatusTone(PaymentStatus status) => status switch
    {
        PaymentStatus.Approved => "ok",
        PaymentStatus.Pending => "warn",
        PaymentStatus.Rejected or PaymentStatus.Cancelled => "bad",
        _ => "neutral"
    };

    /// <summary>Onde o dinheiro sai: de volta pelo mesmo canal, só o dinheiro devolve na gaveta.</summary>
    public static string RefundPlace(PaymentResponse p) => p.Method switch
    {
        PaymentMethod.Cash => "em dinheiro",
        PaymentMethod.Pix or PaymentMethod.CreditCardMachine or PaymentMethod.DebitCardMachine => "na maquininha",
        PaymentMethod.Online => "pelo app do banco",
        _ => p.Gateway?.Name is { Length: > 0 } g ? "no app ou painel do " + g : "no app do banco ou da maquininha"
    };

    /// <summary>A pergunta do modal, antes de sair mexendo em caixa e status.</summary>
    public static string RefundConfirmText(PaymentResponse p) =>
        p.Method == PaymentMethod.Cash
            ? $"Estornar R$ {p.Amount:N2} em dinheiro? O valor sai como Saída no caixa e você devolve em espécie ao cliente."
            : $"Marcar R$ {p.Amount:N2} como estornado? O sistema não devolve sozinho: faça a devolução {RefundPlace(p)}.";

    /// <summary>O que virou depois do clique.</summary>
    public static string RefundDoneText(PaymentResponse p) =>
        p.Method == PaymentMethod.Cash
            ? "Pagamento estornado. Saída registrada no caixa."
            : $"Marcado como estornado. Faça a devolução {RefundPlace(p)}.";

    /// <summary>A pergunta do modal antes de cancelar a comanda, com a devolução esperada quando há.</summary>
    public static string CancelConfirmText(OrderResponse o, string code)
    {
        // Only approved payments are mentioned as being refunded. Pending ones are not counted in
        // the amount shown.
        var approvedTotal = (o.Payments ?? []).Where(p => p.Status == PaymentStatus.Approved).Sum(p => p.Amount);
        return approvedTotal > 0
            ? $"Cancelar a comanda #{code}? Os pagamentos aprovados (R$ {approvedTotal:N2}) serão marcados como estornados e a devolução ao cliente é manual. Esta ação não pode ser desfeita."
            : $"Cancelar a comanda #{code}? Esta ação não pode ser desfeita.";
    }

    /// <summary>O passo em que o enviado está, em texto do painel. Vazio quando não há envio.</summary>
    public static string PartnerStatus(PartnerDeliveryStatus? status) => status switch
    {
        PartnerDeliveryStatus.Searching => "Procurando entregador",
        PartnerDeliveryStatus.GoingToPickup => "Entregador a caminho da loja",
        PartnerDeliveryStatus.PickedUp => "Pedido coletado",
        PartnerDeliveryStatus.InTransit => "A caminho do cliente",
        PartnerDeliveryStatus.Delivered => "Entregue",
        PartnerDeliveryStatus.Cancelled => "Cancelada",
        PartnerDeliveryStatus.Returned => "Devolvida à loja",
        PartnerDeliveryStatus.Failed => "Sem entregador",
        _ => "",
    };

    // ---- Ações extras da tela de detalhes ----

    public static bool AwaitsIFoodCancellation(OrderResponse? o) =>
        o is not null && o.Source == OrderSource.IFood && o.IFoodCancellationRequestedAt is not null &&
        o.Status != OrderStatus.Cancelled;

    /// <summary>
    /// The delegated rule decides whether an iFood driver can be requested from this source, type
    /// and who-delivers value.
    /// </summary>
    public static bool IsIFoodShipping(OrderResponse o) =>
        IFoodShippingRules.CanRequestDriver(o.Source, o.IFoodOrderType, o.IFoodDeliveredBy);

    /// <summary>
    /// A 99Food abriu a janela de resposta: o cliente pediu cancelamento e a loja
    /// ainda pode responder. Depois da janela, ou com o pedido encerrado, vira falso sozinho.
    /// </summary>
    public static bool AwaitsFood99CancellationAnswer(OrderResponse? o)
    {
        // Null orders, other sources and orders with no request time all answer false.
        if (o?.Source != OrderSource.Food99 || o.Food99CancelApplyAt is not { } apply)
        {
            return false;
        }

        // The window is measured from the request time against UTC now. An order that has left the
        // active statuses stops asking for an answer even inside the window.
        return IsActive(o) &&
               DateTimeOffset.UtcNow - apply < Food99CancelReasons.AnswerWindow;
    }

    /// <summary>
    /// O mesmo do cancelamento, na janela de resposta do pedido de reembolso.
    /// </summary>
    public static bool AwaitsFood99RefundAnswer(OrderResponse? o)
    {
        if (o?.Source != OrderSource.Food99 || o.Food99RefundApplyAt is not { } apply)
        {
            return false;
        }

        // Unlike the cancellation check, this one ignores the order status and depends only on the
        // window.
        return DateTimeOffset.UtcNow - apply < Food99RefundReasons.AnswerWindow;
    }

    /// <summary>
    /// Pedido da 99Food com valor em dinheiro para a loja ainda sem confirmação de
    /// recebimento, em preparo ou pronto. Some sozinho depois da confirmação, que grava a data.
    /// </summary>
    public static bool NeedsFood99CashConfirmation(OrderResponse? o) =>
        o?.Source == OrderSource.Food99 &&
        o.Food99DeliveryType == Food99DeliveryType.Platform &&
        o.Food99CashConfirmedAt is null &&
        o.Food99ShopPaidMoney is > 0 &&
        o.Status is OrderStatus.InPreparation or OrderStatus.ReadyForDelivery;

    /// <summary>
    /// A plataforma é quem entrega neste pedido. Nesse caso a loja não despacha nem
    /// cobra pelo painel.
    /// </summary>
    public static bool PlatformDelivers(OrderResponse o) =>
        MarketplaceDeliveryRules.PlatformDelivers(o.Source, o.IFoodDeliveredBy, o.DeliveryPartner,
            o.PartnerDeliveryStatus, o.Food99DeliveryType);

    /// <summary>Rótulo do resumo financeiro: de onde veio o pagamento antecipado.</summary>
    public static string? PlatformPaymentText(OrderResponse o)
    {
        if (IsFullyPaid(o) || !PlatformDelivers(o))
        {
            return null;
        }

        // Any platform-delivered order that is not from 99Food is labelled iFood.
        return o.Source == OrderSource.Food99 ? "Com a 99Food" : "Com o iFood";
    }

    /// <summary>Total já devolvido neste pedido, para medir o quanto um cancelamento passou do que o cliente paga.</summary>
    public static decimal RefundedTotal(OrderResponse? o) =>
        (o?.Payments ?? []).Where(p => p.Status == PaymentStatus.Refunded).Sum(p => p.Amount);

    /// <summary>
    /// Avisa o quanto devolver ao cliente quando a operação aumentou o total estornado.
    /// </summary>
    public static void WarnReturned(IToastService toast, decimal refundedBefore, OrderResponse? after)
    {
        // The caller must capture RefundedTotal before the operation. A null order after the
        // operation counts as zero refunded, so no warning appears.
        var returned = RefundedTotal(after) - refundedBefore;
        if (returned > 0)
        {
            toast.Warning($"Devolva {returned.ToString("C", BrazilCulture.Value)} ao cliente. A devolução foi registrada.", "Pedido pago a mais");
        }
    }

    /// <summary>Itens do iFood não se editam; na 99Food só até haver cancelamento parcial.</summary>
    public static bool CanEditItems(OrderResponse o) =>
        o.Source != OrderSource.IFood && (o.Source != OrderSource.Food99 || o.Food99PartialCancelledAt is null);

    /// <summary>Remover opcional não vale para pedidos de marketplace: o pedido nasce na plataforma.</summary>
    public static bool CanRemoveOptions(OrderResponse o) =>
        o.Source is not OrderSource.IFood and not OrderSource.Food99;

    /// <summary>
    /// A loja da 99Food entrega? Só no tipo de entrega pela loja. Fora do pedido da
    /// 99Food não há distinção.
    /// </summary>
    public static bool Food99StoreDelivers(OrderResponse o) =>
        o.Source != OrderSource.Food99 || o.Food99DeliveryType == Food99DeliveryType.Store;

    /// <summary>
    /// Os entregadores que o botão "Meus entregadores" oferece neste pedido. No iFood,
    /// só quando o pedido permite pedir entregador.
    /// </summary>
    public static IReadOnlyList<DeliveryPartner> PartnersFor(OrderResponse o,
        IReadOnlyList<DeliveryPartner> partners) =>
        Food99StoreDelivers(o) && (o.Source != OrderSource.IFood || IsIFoodShipping(o))
            ? partners
            : Array.Empty<DeliveryPartner>();

    /// <summary>Retirada com código gerado e ainda não conferido, em preparo ou pronto.</summary>
    public static bool CanValidatePickup(OrderResponse o)
    {
        // The status pattern binds only to o.Status, so this requires a code, no confirmation yet,
        // and an InPreparation or Ready status.
        var pending = !string.IsNullOrWhiteSpace(o.IFoodPickupCode) && o.IFoodPickupConfirmedAt is null
            && o.Status is OrderStatus.InPreparation or OrderStatus.ReadyForDelivery;

        return pending && IFoodShippingRules.DeliveredByIFood(o.IFoodDeliveredBy,
            o.DeliveryPartner, o.PartnerDeliveryStatus);
    }

    /// <summary>A mudança para o status pedido exige antes a leitura do código de retirada.</summary>
    public static bool AwaitsPickupCode(OrderResponse o, OrderStatus target) =>
        IFoodShippingRules.NeedsPickupCode(o.Status, target)
        && IFoodShippingRules.AwaitsPickupCode(o.IFoodPickupCode, o.IFoodPickupConfirmedAt,
            o.IFoodDeliveredBy, o.DeliveryPartner, o.PartnerDeliveryStatus, o.IFoodDriverStatus);

    /// <summary>O despacho ainda está vivo do lado do parceiro (procurando, a caminho, coletado, na rota): cancelar manda o comando de volta.</summary>
    public static bool CanCancelPartner(OrderResponse o) =>
        PartnerDeliveryRules.IsActive(o.PartnerDeliveryStatus)
        && IFoodShippingRules.DriverRequestCancellable(o.Source, o.DeliveryPartner, o.PartnerDeliveryStatus);

    /// <summary>
    /// O cancelamento do envio ativo que vai para o parceiro como comando; pedidos do iFood ficam de fora.
    /// </summary>
    public static bool CancelsPartnerDelivery(OrderResponse o) =>
        o.Source != OrderSource.IFood && PartnerDeliveryRules.IsActive(o.PartnerDeliveryStatus);

    /// <summary>
    /// Chamar entregador: a loja pode despachar, o pedido tem endereço, não é de mesa,
    /// está pronto e não há envio ativo.
    /// </summary>
    public static bool CanCallCourier(OrderResponse o, IReadOnlyList<DeliveryPartner> partners) =>
        (IFoodShippingRules.CourierAllowed(o.Source, o.IFoodOrderType, o.IFoodDeliveredBy)
         || PartnersFor(o, partners).Count > 0)
        && Food99StoreDelivers(o)
        && o.Table == null &&
        !string.IsNullOrWhiteSpace(o.DeliveryAddress) &&
        o.Status == OrderStatus.ReadyForDelivery &&
        !PartnerDeliveryRules.IsActive(o.PartnerDeliveryStatus)
        && !CourierRules.IsActive(o.CourierStatus);

    /// <summary>O envio interno (Courier) em texto de painel: chamado, a caminho da loja, saiu, entregue.</summary>
    public static string CourierStatus(CourierAssignmentStatus status) => status switch
    {
        CourierAssignmentStatus.Sent => "Aguardando aceite",
        CourierAssignmentStatus.Accepted => "A caminho da loja",
        CourierAssignmentStatus.PickedUp => "Saiu para entrega",
        CourierAssignmentStatus.Delivered => "Entregue",
        CourierAssignmentStatus.Rejected => "Recusou",
        CourierAssignmentStatus.Cancelled => "Cancelada",
        _ => "",
    };

    /// <summary>
    /// This is the display order of statuses, with Cancelled last as the branch outside the normal
    /// flow.
    /// </summary>
    public static readonly OrderStatus[] StatusFlow =
    {
        OrderStatus.Pending,
        OrderStatus.InPreparation,
        OrderStatus.ReadyForDelivery,
        OrderStatus.OutForDelivery,
        OrderStatus.Delivered,
        OrderStatus.Finished,
        OrderStatus.Cancelled
    };
}
