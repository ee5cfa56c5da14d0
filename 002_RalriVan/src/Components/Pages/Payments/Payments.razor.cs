/*
 * Shows a paged, filtered history of payments and lets the user export it as a PDF or cancel and
 * refund individual payments. On init it checks access, loads the first page, and subscribes to
 * hub payment-status events; each event reloads the list on the renderer's context, and
 * DisposeAsync detaches the handler. The status, method, search and date filters feed both
 * LoadAsync and the PDF export, so the export matches the list on screen. Cancel and refund share
 * the paymentBusy flag, so a second action is ignored while one is pending. Each reloads the list
 * after it succeeds.
 */
using RalriVan.Models;
using RalriVan.Services.Auth.Interfaces;
using RalriVan.Services.Notification.Interfaces;
using RalriVan.Services.Payment.Interfaces;
using RalriVan.Services.Report.Interfaces;
using RalriVan.Shared.Enums;
using RalriVan.Shared.Models.Payment;
using RalriVan.Utilities;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;

namespace RalriVan.Components.Pages.Payments;

/// <summary>
/// Página de pagamentos: o histórico dos pagamentos, filtrado, paginado e
/// exportável.
/// </summary>
public partial class Payments : ComponentBase, IAsyncDisposable
{
    /// <summary>
    /// Sent with every search. The page count comes back from the service.
    /// </summary>
    private const int PageSize = 20;

    [Inject] private IToastService Toast { get; set; } = null!;
    [Inject] private NavigationManager Navigation { get; set; } = null!;
    [Inject] private INotificationHubService NotificationHub { get; set; } = null!;
    [Inject] private IAuthService AuthService { get; set; } = null!;
    [Inject] private IReportService ReportService { get; set; } = null!;
    [Inject] private IPaymentService PaymentService { get; set; } = null!;

    /// <summary>
    /// Set once in OnInitializedAsync. When false, nothing is loaded and no hub handler is
    /// attached.
    /// </summary>
    private bool _authorized;
    private bool isLoading;
    private bool exporting;

    private bool paymentBusy;

    /// <summary>
    /// One-based page number. It is reset to 1 whenever a period is applied.
    /// </summary>
    private int pageIndex = 1;
    private int totalPages;
    private List<PaymentResponse> payments = [];

    private PaymentStatus? filterStatus;
    private PaymentMethod? filterMethod;
    private string? filterSearch;
    /// <summary>
    /// These defaults are the baseline HasFilters compares against, so a period other than month
    /// start to today counts as a filter.
    /// </summary>
    private DateTime? filterFrom = ReportPeriod.MonthStart;
    private DateTime? filterTo = ReportPeriod.Today;

    /// <summary>
    /// Built once per component from every enum value, using the short display names.
    /// </summary>
    private readonly List<MethodOption> _methodOptions = [.. Enum.GetValues<PaymentMethod>()
        .Select(m => new MethodOption(m, PaymentMethodNames.Short(m)))];

    private readonly List<StatusOption> _statusOptions = [.. Enum.GetValues<PaymentStatus>()
        .Select(s => new StatusOption(s, PaymentStatusNames.Of(s)))];

    /// <summary>
    /// Informa se há um filtro diferente do período padrão — o mês corrente.
    /// </summary>
    private bool HasFilters => filterStatus is not null || filterMethod is not null
        || !string.IsNullOrWhiteSpace(filterSearch)
        || filterFrom != ReportPeriod.MonthStart || filterTo != ReportPeriod.Today;

    private record StatusOption(PaymentStatus? Value, string Text);

    /// <summary>
    /// Título do filtro de método — só os nomes curtos (Dinheiro, PIX…).
    /// </summary>
    private record MethodOption(PaymentMethod? Value, string Text);

    protected override async Task OnInitializedAsync()
    {
        // Returning here skips both the load and the hub subscription. DisposeAsync then removes a
        // handler that was never added, which has no effect on a C# event.
        _authorized = await RoleAccess.EnsureAsync(AuthService, Navigation);
        if (!_authorized) return;

        await LoadAsync();

        // Status de pagamento alterado: recarrega a lista.
        NotificationHub.OnPaymentStatusChanged += HandlePaymentChanged;
        // The handler is attached before the hub starts, so no notification sent after the
        // connection opens is missed.
        await NotificationHub.StartAsync();
    }

    /// <summary>
    /// Pagamento alterado: recarrega e repinta.
    /// </summary>
    private void HandlePaymentChanged(PaymentStatusChangedNotification _)
        => InvokeAsync(async () => { await LoadAsync(); StateHasChanged(); });

    public ValueTask DisposeAsync()
    {
        // Detaches the handler so the hub no longer reloads and repaints a disposed component.
        NotificationHub.OnPaymentStatusChanged -= HandlePaymentChanged;
        return ValueTask.CompletedTask;
    }

    /// <summary>
    /// Joins only the non-blank parts with " · ". With no gateway, for example, the result is just
    /// the formatted date and the external reference.
    /// </summary>
    private static string Details(PaymentResponse p)
        => string.Join(" · ", new[]
        {
            OrderDisplay.FormatOrderDate(p.CreatedAt),
            p.Gateway?.Name,
            p.ExternalReference,
        }.Where(v => !string.IsNullOrWhiteSpace(v)));

    /// <summary>
    /// Intervalo do filtro de data, em hora local. A data de fim inclui o
    /// dia todo.
    /// </summary>
    private (DateTimeOffset? From, DateTimeOffset? To) Range() => (
        filterFrom is { } from ? new DateTimeOffset(from.Date) : null,
        filterTo is { } to ? new DateTimeOffset(to.Date.AddDays(1).AddTicks(-1)) : null);

    /// <summary>
    /// Aplicar do seletor de período: período novo, volta à 1ª página.
    /// </summary>
    private async Task ApplyAsync((DateTime? From, DateTime? To) period)
    {
        (filterFrom, filterTo) = period;
        // A page beyond the new result's last page could otherwise be requested.
        pageIndex = 1;
        await LoadAsync();
    }

    /// <summary>
    /// Limpar os filtros: volta ao período padrão — o mês corrente.
    /// </summary>
    private async Task ClearAsync()
    {
        filterStatus = null;
        filterMethod = null;
        filterSearch = null;
        // ApplyAsync resets the page and reloads, so clearing needs no separate load.
        await ApplyAsync((ReportPeriod.MonthStart, ReportPeriod.Today));
    }

    private async Task GoToPageAsync(int page)
    {
        pageIndex = page;
        await LoadAsync();
    }

    private async Task LoadAsync()
    {
        // Range stretches the end date to the last tick of that day. For a filter of the 1st to
        // the 10th, From is midnight on the 1st and To is 23:59:59.9999999 on the 10th.
        var (from, to) = Range();
        var result = await PaymentService.SearchAsync(new PaymentFilterRequest(
            PageIndex: pageIndex,
            PageSize: PageSize,
            Status: filterStatus,
            Method: filterMethod,
            null,
            SearchTerm: filterSearch?.Trim(),
            DateFrom: from,
            DateTo: to));

        // A null result shows an error and falls back to an empty list with one page.
        if (result == null) Toast.Error("Não foi possível carregar os pagamentos.");
        payments = result?.Items ?? [];
        // Keeps at least one page for the pager even when the service reports 0 pages.
        totalPages = Math.Max(1, result?.TotalPages ?? 1);
        isLoading = false;
    }

    /// <summary>
    /// Baixa o PDF só do filtro ativo e abre no visualizador embutido.
    /// </summary>
    private async Task ExportPdfAsync()
    {
        // The busy state is rendered before the awaited download begins.
        exporting = true;
        StateHasChanged();
        try
        {
            var (from, to) = Range();
            var pdf = await ReportService.GetPaymentsPdfAsync(
                filterStatus, filterMethod, filterSearch?.Trim(), from, to);
            // OpenAsync returns an error message, or null when the viewer opened.
            var error = await PdfViewer.OpenAsync(pdf, "pagamentos.pdf", "Pagamentos");
            if (error != null) Toast.Error(error);
        }
        finally
        {
            // Runs even if the download throws, so the export control never stays disabled.
            exporting = false;
            StateHasChanged();
        }
    }

    /// <summary>
    /// Confirma e cancela um pagamento pendente.
    /// </summary>
    private async Task CancelPayment(PaymentResponse payment)
    {
        // Also ignores clicks made while the confirmation dialog is still open.
        if (paymentBusy)
        {
            return;
        }
        // Set before the first await, so a click during confirmation reaches the guard above.
        paymentBusy = true;
        try
        {
            var confirmed = await Toast.ConfirmAsync("Cancelar este pagamento?", okText: "Confirmar", cancelText: "Cancelar");
            if (!confirmed)
            {
                return;
            }
            var result = await PaymentService.CancelAsync(payment.Id);
            if (!result.Success)
            {
                Toast.Error(result.ErrorMessage ?? "Não foi possível concluir a operação.");
                return;
            }
            // The list is reloaded before the success toast, so the new status is already visible.
            await LoadAsync();
            Toast.Success("Pagamento cancelado.");
        }
        finally
        {
            // Cleared on every exit path: declined confirmation, a failed result, or an exception.
            paymentBusy = false;
        }
    }

    /// <summary>
    /// Estorna um pagamento confirmado.
    /// </summary>
    private async Task RefundPayment(PaymentResponse payment)
    {
        if (paymentBusy)
        {
            return;
        }
        paymentBusy = true;
        try
        {
            // The confirmation and success texts are both built from the payment being refunded.
            var confirmed = await Toast.ConfirmAsync(OrderDisplay.RefundConfirmText(payment), "Estornar", okText: "Estornar", cancelText: "Voltar");
            if (!confirmed)
            {
                return;
            }
            var result = await PaymentService.RefundAsync(payment.Id);
            if (!result.Success)
            {
                Toast.Error(result.ErrorMessage ?? "Não foi possível estornar o pagamento.");
                return;
            }
            await LoadAsync();
            Toast.Success(OrderDisplay.RefundDoneText(payment));
        }
        finally
        {
            // Same release as in CancelPayment, so either action can run again afterwards.
            paymentBusy = false;
        }
    }
}
