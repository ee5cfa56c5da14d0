/*
 * Blazor page component, built by hand with a RenderTreeBuilder, that runs the point-of-sale cash
 * drawer. It shows the open register, opens a new one with a starting float, records supplies,
 * withdrawals and outflows, closes the register against a counted amount and shows the closing
 * report. On init it checks role access, subscribes to connectivity changes, loads the current
 * register through ICashRegisterService and then loads the auto-open and auto-close settings
 * through ICompanyService. Opening, movement and closing each await their service call, show a
 * toast and, on success, call LoadCurrent so the summary and statement are rebuilt from the
 * server's data. The loading, unreachable and current fields pick the one card the page shows,
 * while the three modal dialogs are always rendered and shown or hidden through their visibility
 * flags.
 */
using System.Linq.Expressions;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Syncfusion.Blazor.Buttons;
using Syncfusion.Blazor.Calendars;
using Syncfusion.Blazor.Grids;
using Syncfusion.Blazor.Inputs;
using Syncfusion.Blazor.Popups;
using Syncfusion.Blazor.Spinner;
using RalriVan.Models;
using RalriVan.Services.Auth.Interfaces;
using RalriVan.Services.CashRegister.Interfaces;
using RalriVan.Services.Config.Interfaces;
using RalriVan.Services.Notification.Interfaces;
using RalriVan.Services.Offline;
using RalriVan.Shared.Enums;
using RalriVan.Shared.Models.CashRegister;
using RalriVan.Shared.Models.Company;
using RalriVan.Utilities;
using GridTextAlign = Syncfusion.Blazor.Grids.TextAlign;

namespace RalriVan.Components.Pages.CashRegister
{
    /// <summary>
    /// Operação do caixa: abertura do dia, movimentações, fechamento e relatório.
    /// <para>Funciona sem caixa aberto (admite abrir) e tolera servidor inacessível sem trancar o PDV.</para>
    /// </summary>
    [Route("/cashregister")]
    public class CashRegister : ComponentBase, IDisposable
    {
        [Inject] private ICompanyService CompanyService { get; set; } = default!;
        [Inject] private IConnectivityService Connectivity { get; set; } = default!;
        [Inject] private IToastService Toast { get; set; } = default!;
        [Inject] private NavigationManager Navigation { get; set; } = default!;
        [Inject] private IAuthService AuthService { get; set; } = default!;
        [Inject] private ICashRegisterService CashRegisterService { get; set; } = default!;

        // Atributo do CSS isolado da página.
        private const string Scope = "b-u0wz6xzcpt";

        /// <summary>
        /// Starts true so the first render shows the spinner instead of the "no register open" card
        /// before the first lookup has finished.
        /// </summary>
        private bool loading = true;
        /// <summary>
        /// One guard shared by opening, movement and closing, so only one of these requests can be
        /// in flight at a time, and a second click while busy is ignored.
        /// </summary>
        private bool busy;
        /// <summary>
        /// Null means either that the server reports no open register or that the lookup could not
        /// reach it; unreachable tells the two apart for rendering.
        /// </summary>
        private CashRegisterResponse? current;
        private CashRegisterResponse? detail;  // registro fechado, para o relatório
        private bool showDetail;
        /// <summary>
        /// When true, the page shows the retry card and hides the automation panel, even if current
        /// was loaded earlier.
        /// </summary>
        private bool unreachable;

        // ── Configuração: abertura e fechamento automáticos ──
        // Carregada à parte (depende do servidor).
        private bool autoCloseLoaded;
        /// <summary>
        /// The switch state and the picker value are kept apart: autoCloseOn says whether a time is
        /// saved, and autoCloseTime always holds a value so the picker has something to show when
        /// the switch is turned on.
        /// </summary>
        private bool autoCloseOn;
        /// <summary>
        /// Typed DateTime? because the time picker binds that type; only the time of day is read
        /// back, in SaveAutoCloseAsync.
        /// </summary>
        private DateTime? autoCloseTime;
        private bool savingAutoClose;
        private bool autoOpenOn;
        private bool savingAutoOpen;

        // Horário sugerido quando a automação é ligada.
        private static readonly TimeOnly DefaultAutoClose = new(2, 0);

        // Abertura
        private decimal initialAmount;
        private string? openingNote;

        // Movimentação
        private bool showMovement;
        private CashMovementType movementType = CashMovementType.Supply;
        private decimal movementAmount;
        private string? movementDescription;
        /// <summary>
        /// Last submitted movement plus the key sent with it. SaveMovement reuses the key while
        /// type, amount and description stay the same, so a retry after a failure carries the same
        /// key as the first try.
        /// </summary>
        private (CashMovementType Type, decimal Amount, string? Description, Guid Key)? movementAttempt;

        // Fechamento
        private bool showClose;
        private decimal countedAmount;
        private string? closingNote;

        protected override async Task OnInitializedAsync()
        {
            // If the role check fails, the method returns before subscribing to connectivity or
            // loading anything, so the page renders only its initial spinner state.
            if (!await RoleAccess.EnsureAsync(AuthService, Navigation))
            {
                return;
            }

            // Subscribed before the first load, so a reconnect during that load can still trigger
            // a reload through OnConnectivityChanged.
            Connectivity.Changed += OnConnectivityChanged;
            await LoadCurrent();
            // Runs after the register lookup and separately from it, so a failed settings load
            // only hides the automation panel and does not block the register card.
            await LoadAutoCloseAsync();
        }

        /// <summary>
        /// Loads the automation settings from the company record. When offline or when no company
        /// comes back, it returns without touching the fields, so on first load autoCloseLoaded
        /// stays false and the panel stays hidden.
        /// </summary>
        private async Task LoadAutoCloseAsync()
        {
            if (!Connectivity.IsOnline)
            {
                return;
            }

            var company = await CompanyService.GetCompanyAsync();
            if (company == null)
            {
                return;
            }

            // The saved close time becomes both the switch state and the picker value through
            // ApplyAutoClose.
            ApplyAutoClose(company.CashAutoCloseTime);
            autoOpenOn = company.CashAutoOpen;
            autoCloseLoaded = true;
            StateHasChanged();
        }

        /// <summary>Separa o interruptor do valor do campo; ligado sem hora traz um padrão.</summary>
        private void ApplyAutoClose(TimeOnly? time)
        {
            // Example: a saved 22:30 gives autoCloseOn true and a picker set to today at 22:30. A
            // null time gives autoCloseOn false and a picker preset to 02:00, the DefaultAutoClose
            // suggestion.
            autoCloseOn = time.HasValue;
            autoCloseTime = DateTime.Today + (time ?? DefaultAutoClose).ToTimeSpan();
        }

        /// <summary>Salva de imediato ao alternar o interruptor ou trocar o horário.</summary>
        private async Task SaveAutoCloseAsync()
        {
            // Only the time of day of the picker value is sent. Null is sent when the switch is
            // off, and the default time is used if the picker was cleared while the switch is on.
            TimeOnly? time = autoCloseOn
                ? TimeOnly.FromDateTime(autoCloseTime ?? (DateTime.Today + DefaultAutoClose.ToTimeSpan()))
                : null;

            savingAutoClose = true;
            try
            {
                var result = await CompanyService.UpdateCashAutoCloseAsync(time);
                // A missing Data counts as failure too, because the success branch needs the saved
                // company to reapply its time.
                if (!result.Success || result.Data == null)
                {
                    Toast.Error(result.ErrorMessage ?? "Não foi possível salvar o fechamento automático.");
                    // On failure the settings are read again from the server, so the switch and
                    // picker return to the saved values when the server can be reached.
                    await LoadAutoCloseAsync();
                    return;
                }

                // Reapplies the time the server returned, not the local one, so the page shows
                // what was actually stored.
                ApplyAutoClose(result.Data.CashAutoCloseTime);
                Toast.Success(time.HasValue ? $"Caixa vai fechar sozinho às {time.Value:HH\\:mm}." : "Fechamento automático desligado.");
            }
            finally
            {
                savingAutoClose = false;
                StateHasChanged();
            }
        }

        /// <summary>Salva de imediato ao alternar o interruptor de abertura automática.</summary>
        private async Task SaveAutoOpenAsync()
        {
            savingAutoOpen = true;
            try
            {
                // autoOpenOn already holds the new switch position here; RenderSwitch's bound
                // setter wrote it before this save method runs.
                var result = await CompanyService.UpdateCashAutoOpenAsync(autoOpenOn);
                if (!result.Success || result.Data == null)
                {
                    Toast.Error(result.ErrorMessage ?? "Não foi possível salvar a abertura automática.");
                    // A failed save reloads the settings so the switch goes back to the server's
                    // value.
                    await LoadAutoCloseAsync();
                    return;
                }

                // Takes the flag from the server response, so the switch matches what was stored.
                autoOpenOn = result.Data.CashAutoOpen;
                Toast.Success(autoOpenOn ? "Caixa vai abrir sozinho ao receber." : "Abertura automática desligada.");
            }
            finally
            {
                savingAutoOpen = false;
                StateHasChanged();
            }
        }

        /// <summary>
        /// Only the offline-to-online transition while the page is in the unreachable state causes
        /// a reload; other changes are ignored, so an open register on screen is not refetched.
        /// </summary>
        private void OnConnectivityChanged(bool online)
        {
            // Conexão voltou com uma tentativa antiga sem resposta: recarrega sozinho.
            if (online && unreachable)
            {
                // InvokeAsync runs LoadCurrent on the component's dispatcher, since the event can
                // come from outside the render context. The task is discarded, so errors are not
                // observed here.
                _ = InvokeAsync(LoadCurrent);
            }
        }

        public void Dispose() => Connectivity.Changed -= OnConnectivityChanged;

        /// <summary>
        /// Fetches the open register and sets unreachable and current together. It re-renders
        /// before and after, so the spinner shows during the lookup. It is the common refresh point
        /// after every successful drawer action and for the retry button.
        /// </summary>
        private async Task LoadCurrent()
        {
            loading = true;
            StateHasChanged();

            if (Connectivity.IsOnline)
            {
                var lookup = await CashRegisterService.GetCurrentAsync();
                // The lookup reports reachability apart from the register itself, so a null
                // Current with Reachable true means no register is open.
                unreachable = !lookup.Reachable;
                current = lookup.Current;
            }
            else
            {
                // Offline: segue sem caixa até a conexão voltar.
                unreachable = true;
                // Treated the same as an unreachable server, so the page shows the retry card
                // instead of offering to open a register it cannot confirm.
                current = null;
            }

            loading = false;
            StateHasChanged();
        }

        // ── Abertura ──

        private async Task OpenRegister()
        {
            // Double-click guard: returns without a request while another drawer action is
            // running.
            if (busy)
            {
                return;
            }

            busy = true;
            StateHasChanged();
            try
            {
                // Sends the amount and note as typed. A zero initial amount is allowed here; the
                // field's Min of 0 keeps it from going negative.
                var result = await CashRegisterService.OpenAsync(new OpenCashRegisterRequest(initialAmount, openingNote));
                if (!result.Success)
                {
                    Toast.Error(result.ErrorMessage ?? "Não foi possível abrir o caixa.");
                    return;
                }

                Toast.Success("Caixa aberto.");
                // The inputs are cleared only on success; after a failure they keep their values
                // for another try.
                initialAmount = 0;
                openingNote = null;
                // Reloads so current comes from the server and the page switches from the open
                // card to the register summary.
                await LoadCurrent();
            }
            finally
            {
                busy = false;
                StateHasChanged();
            }
        }

        // ── Suprimento / sangria ──

        private void OpenMovementDialog(CashMovementType type)
        {
            movementType = type;
            movementAmount = 0;
            movementDescription = null;
            showMovement = true;
        }

        /// <summary>
        /// Validates the amount, works out the idempotency key, posts the movement and refreshes.
        /// The busy guard and the shared key together keep a double submit from being booked twice
        /// by this page.
        /// </summary>
        private async Task SaveMovement()
        {
            if (busy)
            {
                return;
            }

            // Zero and negative amounts are rejected before any request, and the busy flag and
            // attempt key are left untouched.
            if (movementAmount <= 0)
            {
                Toast.Warning("Informe um valor maior que zero.");
                return;
            }

            // Reenvio dos mesmos dados reaproveita a chave, para o servidor não lançar em dobro.
            if (movementAttempt is not { } attempt
                || attempt.Type != movementType
                || attempt.Amount != movementAmount
                || attempt.Description != movementDescription)
            {
                // Example: submitting Supply 50 fails, and resending Supply 50 reuses the same
                // Guid; changing the amount to 60 creates a new one. The stored attempt survives
                // closing and reopening the dialog, so re-entering identical values later still
                // reuses its key.
                movementAttempt = (movementType, movementAmount, movementDescription, Guid.NewGuid());
            }

            busy = true;
            StateHasChanged();
            try
            {
                // movementAttempt always has a value at this point because the block above sets it
                // when it was null.
                var result = await CashRegisterService.AddMovementAsync(new CashMovementRequest(movementType, movementAmount, movementDescription, movementAttempt.Value.Key));
                if (!result.Success)
                {
                    Toast.Error(result.ErrorMessage ?? "Não foi possível registrar a movimentação.");
                    return;
                }

                Toast.Success(CashMovementTypeNames.Of(movementType) + " registrada.");
                // Clearing the attempt after success means the next movement, even one with
                // identical values, gets a fresh key.
                movementAttempt = null;
                showMovement = false;
                await LoadCurrent();
            }
            finally
            {
                busy = false;
                StateHasChanged();
            }
        }

        // ── Fechamento ──

        private void OpenCloseDialog()
        {
            // Prefills the counted amount with the expected cash, so the live difference starts at
            // zero and the user only edits it when the count differs.
            countedAmount = current?.ExpectedCash ?? 0;
            closingNote = null;
            showClose = true;
        }

        /// <summary>
        /// Sends the counted amount and note, reports the server's difference in a toast, opens the
        /// closing report and then reloads, which leaves current null so the open card reappears.
        /// </summary>
        private async Task CloseRegister()
        {
            if (busy)
            {
                return;
            }

            busy = true;
            StateHasChanged();
            try
            {
                var result = await CashRegisterService.CloseAsync(new CloseCashRegisterRequest(countedAmount, closingNote));
                if (!result.Success)
                {
                    Toast.Error(result.ErrorMessage ?? "Não foi possível fechar o caixa.");
                    return;
                }

                // Positive means more cash than expected and negative means less. Example:
                // expected 200.00 and counted 195.00 give -5.00 and a warning showing 5.00 short.
                var diff = result.Data?.Difference ?? 0;
                if (diff == 0)
                {
                    Toast.Success("Caixa fechado sem diferença.");
                }
                else if (diff > 0)
                {
                    Toast.Info($"Caixa fechado. Sobra de R$ {diff:N2}.");
                }
                else
                {
                    Toast.Warning($"Caixa fechado. Falta de R$ {Math.Abs(diff):N2}.");
                }

                showClose = false;
                // The report dialog opens only when the server sent the closed register back; the
                // toast above has already treated a missing result as zero difference.
                if (result.Data != null)
                {
                    detail = result.Data;
                    showDetail = true;
                }
                // Reloading after close should come back with no register, so the page behind the
                // report shows the open card again.
                await LoadCurrent();
            }
            finally
            {
                busy = false;
                StateHasChanged();
            }
        }

        // ── Extrato ──

        /// <summary>Linha unificada do extrato de movimentações.</summary>
        private sealed record StatementRow(string Kind, string KindClass, decimal Amount, string Description, string? By, DateTimeOffset At, bool Inflow);

        /// <summary>
        /// Merges movements, sales and refunds of the current register into one list for the grid,
        /// newest first. It returns an empty list when no register is loaded.
        /// </summary>
        private List<StatementRow> BuildStatement()
        {
            var rows = new List<StatementRow>();
            if (current == null)
            {
                return rows;
            }

            // Only supplies count as inflow; withdrawals and outflows are shown with a minus sign.
            foreach (var m in current.Movements)
            {
                rows.Add(new StatementRow(
                    CashMovementTypeNames.Of(m.Type),
                    "mt-" + m.Type,
                    m.Amount,
                    m.Description,
                    m.CreatedByName,
                    m.CreatedAt,
                    m.Type == CashMovementType.Supply));
            }

            // Every sale is an inflow row. Example: a cash sale of order 12 reads "Venda pedido
            // #12 · " followed by the short payment name.
            foreach (var s in current.Sales)
            {
                string desc = (s.OrderCode == null ? "Venda" : "Venda pedido #" + s.OrderCode) + " · " + PaymentMethodNames.Short(s.Method);
                rows.Add(new StatementRow("Venda", "mt-Sale", s.Amount, desc, s.OperatorName, s.At, true));
            }

            // Refunds paid in cash are left out of the statement; only card and PIX refunds become
            // outflow rows, and they carry no operator name.
            foreach (var r in current.Refunds.Where(r => r.Method != PaymentMethod.Cash))
            {
                string desc = (r.OrderCode == null ? "Devolução" : "Devolução pedido #" + r.OrderCode) + " · " + PaymentMethodNames.Short(r.Method);
                rows.Add(new StatementRow("Devolução", "mt-Refund", r.Amount, desc, null, r.At, false));
            }

            // Sorted by timestamp, newest first, after all three sources are merged.
            return rows.OrderByDescending(x => x.At).ToList();
        }

        // ── Tela ──

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Sequence numbers 0-17 in this method are fixed literals; each helper opens its own
            // region, so its inner numbers restart at 0 without clashing.
            builder.OpenComponent<PageTitle>(0);
            builder.AddAttribute(1, "ChildContent", (RenderFragment)(title => title.AddContent(0, "Caixa")));
            builder.CloseComponent();

            OpenScoped(builder, 2, "div", "cash-page");
            RenderHeader(builder, 5);

            // Precedence: spinner while loading, then the retry card, then the open card when no
            // register exists, otherwise the register summary.
            if (loading)
            {
                OpenScoped(builder, 6, "div", "grid-loading");
                builder.OpenComponent<SfSpinner>(9);
                builder.AddComponentParameter(10, "Visible", true);
                builder.CloseComponent();
                builder.CloseElement();
            }
            else if (unreachable)
            {
                RenderUnreachable(builder, 11);
            }
            else if (current == null)
            {
                RenderOpenCard(builder, 12);
            }
            else
            {
                RenderRegister(builder, 13);
            }

            // The automation panel needs a finished, reachable lookup and loaded settings, so it
            // never appears next to the retry card.
            if (!loading && !unreachable && autoCloseLoaded)
            {
                RenderAutomation(builder, 14);
            }

            builder.CloseElement();

            // The dialogs sit outside the page div and are always rendered; their Visible
            // parameters decide whether they are shown.
            RenderReportDialog(builder, 15);
            RenderMovementDialog(builder, 16);
            RenderCloseDialog(builder, 17);
        }

        /// <summary>
        /// Header with the title and, when a register is open, who opened it and when.
        /// </summary>
        private void RenderHeader(RenderTreeBuilder builder, int sequence)
        {
            builder.OpenRegion(sequence);
            // OpenScoped uses sequences 0-2 here, so the next item starts at 3.
            OpenScoped(builder, 0, "header", "cash-head");
            builder.AddMarkupContent(3, $"<h1 {Scope}>Caixa</h1>");
            if (current != null)
            {
                OpenScoped(builder, 4, "span", "cash-sub");
                builder.AddMarkupContent(7, $"<span class=\"cash-dot\" {Scope}></span>Aberto por ");
                builder.AddContent(8, current.OpenedByName);
                builder.AddContent(9, " · " + OrderDisplay.FormatOrderDate(current.OpenedAt));
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseRegion();
        }

        /// <summary>
        /// Card shown when the server could not be reached or the device is offline; its button
        /// calls LoadCurrent again.
        /// </summary>
        private void RenderUnreachable(RenderTreeBuilder builder, int sequence)
        {
            builder.OpenRegion(sequence);
            OpenScoped(builder, 0, "div", "cash-open-card");
            builder.AddMarkupContent(3, $"<h2 {Scope}>Sem conexão com o servidor</h2>");
            builder.AddMarkupContent(4, $"<p {Scope}>Os pedidos continuam funcionando normalmente.</p>");
            RenderButton(builder, 5, "e-primary cash-btn-main", "e-icons e-refresh", Click(LoadCurrent), "Tentar novamente");
            builder.CloseElement();
            builder.CloseRegion();
        }

        /// <summary>
        /// Form for opening a register, with the starting float and an optional note bound to
        /// initialAmount and openingNote.
        /// </summary>
        private void RenderOpenCard(RenderTreeBuilder builder, int sequence)
        {
            builder.OpenRegion(sequence);
            OpenScoped(builder, 0, "div", "cash-open-card");
            builder.AddMarkupContent(3, $"<h2 {Scope}>Nenhum caixa aberto</h2>");
            builder.AddMarkupContent(4, $"<p {Scope}>Informe o fundo de troco para começar o dia.</p>");
            // The setter and expression lambdas bind the numeric box two-way to initialAmount.
            RenderNumericField(builder, 5, "Valor inicial (fundo de troco)", initialAmount, value => initialAmount = value, () => initialAmount);
            RenderTextField(builder, 6, "Observação (opcional)", openingNote, value => openingNote = value, () => openingNote);
            // The same busy flag disables the button and switches its label while OpenRegister
            // runs.
            RenderButton(builder, 7, "e-primary cash-btn-main", "e-icons e-unlock", Click(OpenRegister), busy ? "Abrindo..." : "Abrir caixa", busy);
            builder.CloseElement();
            builder.CloseRegion();
        }

        /// <summary>
        /// Renders the two summary panels, the action buttons and the statement for the open
        /// register.
        /// </summary>
        private void RenderRegister(RenderTreeBuilder builder, int sequence)
        {
            // The null-forgiving operator relies on BuildRenderTree calling this only after
            // checking current != null.
            var register = current!;

            builder.OpenRegion(sequence);
            OpenScoped(builder, 0, "div", "cash-summary");

            OpenScoped(builder, 3, "section", "cash-panel cash-drawer");
            builder.AddMarkupContent(6, $"<span class=\"cash-label\" {Scope}>Esperado na gaveta</span>");
            OpenScoped(builder, 7, "span", "cash-big");
            builder.AddContent(10, Money(register.ExpectedCash));
            builder.CloseElement();
            OpenScoped(builder, 11, "dl", "cash-rows");
            RenderSummaryRow(builder, 14, "Fundo de troco", "R$ ", register.InitialAmount);
            RenderSummaryRow(builder, 15, "Vendas em dinheiro", "+ R$ ", register.CashSales, "in");
            RenderSummaryRow(builder, 16, "Suprimentos", "+ R$ ", register.TotalSupplies, "in");
            RenderSummaryRow(builder, 17, "Sangrias", "− R$ ", register.TotalWithdrawals, "out");
            RenderSummaryRow(builder, 18, "Saídas", "− R$ ", register.TotalExpenses, "out");
            builder.CloseElement();
            builder.CloseElement();

            OpenScoped(builder, 19, "section", "cash-panel");
            builder.AddMarkupContent(22, $"<span class=\"cash-label\" {Scope}>Vendas do caixa</span>");
            OpenScoped(builder, 23, "span", "cash-big cash-big-sales");
            builder.AddContent(26, Money(register.TotalSales));
            builder.CloseElement();
            OpenScoped(builder, 27, "dl", "cash-rows");
            RenderSummaryRow(builder, 30, "Dinheiro", "R$ ", register.CashSales);
            RenderSummaryRow(builder, 31, "Cartão", "R$ ", register.CardSales);
            RenderSummaryRow(builder, 32, "PIX", "R$ ", register.PixSales);
            // The refund row is added only when there were refunds, so a register without them
            // shows just the three payment methods.
            if (register.TotalRefunds > 0)
            {
                RenderSummaryRow(builder, 33, "Devoluções", "− R$ ", register.TotalRefunds, "out");
            }
            builder.CloseElement();
            builder.CloseElement();

            builder.CloseElement();

            OpenScoped(builder, 34, "div", "cash-actions");
            // The three movement buttons open the same dialog, each preset with its movement type.
            RenderButton(builder, 37, "e-outline cash-btn", "e-icons e-plus", Click(() => OpenMovementDialog(CashMovementType.Supply)), "Suprimento");
            builder.AddMarkupContent(38, " ");
            RenderButton(builder, 39, "e-outline cash-btn", "e-icons e-circle-remove", Click(() => OpenMovementDialog(CashMovementType.Withdrawal)), "Sangria");
            builder.AddMarkupContent(40, " ");
            RenderButton(builder, 41, "e-outline cash-btn", "e-icons e-export", Click(() => OpenMovementDialog(CashMovementType.Outflow)), "Saída");
            builder.AddMarkupContent(42, " ");
            // This only opens the close dialog; the register is closed when that dialog's confirm
            // button calls CloseRegister.
            RenderButton(builder, 43, "e-primary cash-btn cash-btn-close", "e-icons e-lock", Click(OpenCloseDialog), "Fechar caixa");
            builder.CloseElement();

            RenderStatement(builder, 44);
            builder.CloseRegion();
        }

        /// <summary>
        /// Renders the merged statement in a paged grid, or an empty-state line when there are no
        /// rows.
        /// </summary>
        private void RenderStatement(RenderTreeBuilder builder, int sequence)
        {
            var rows = BuildStatement();

            builder.OpenRegion(sequence);
            OpenScoped(builder, 0, "section", "cash-panel cash-statement");
            builder.AddMarkupContent(3, $"<h2 class=\"cash-section-title\" {Scope}>Movimentações</h2>");
            if (rows.Count == 0)
            {
                builder.AddMarkupContent(4, $"<p class=\"cash-empty\" {Scope}>Nenhuma movimentação registrada.</p>");
            }
            else
            {
                // The grid is typed to StatementRow, the private record, and gets a fresh list on
                // every render because BuildStatement rebuilds it.
                builder.OpenComponent<SfGrid<StatementRow>>(5);
                builder.AddComponentParameter(6, "DataSource", rows);
                builder.AddComponentParameter(7, "AllowPaging", true);
                builder.AddAttribute(8, "ChildContent", (RenderFragment)(grid =>
                {
                    grid.OpenComponent<GridPageSettings>(0);
                    // Eight rows per page.
                    grid.AddComponentParameter(1, "PageSize", 8);
                    grid.CloseComponent();

                    grid.OpenComponent<GridColumns>(2);
                    grid.AddAttribute(3, "ChildContent", (RenderFragment)(columns =>
                    {
                        // Each column template gets the row and returns a fragment whose own
                        // numbering starts at 0.
                        RenderColumn(columns, 0, "Tipo", "140", row => cell =>
                        {
                            OpenScoped(cell, 0, "span", "cash-mov-type");
                            OpenScoped(cell, 3, "span", "cash-mov-dot " + row.KindClass);
                            cell.CloseElement();
                            cell.AddContent(6, row.Kind);
                            cell.CloseElement();
                        });
                        RenderColumn(columns, 1, "Valor", "130", row => cell =>
                        {
                            // The Inflow flag chooses both the CSS class and the sign. Example: a
                            // 30.00 withdrawal shows "− R$ " followed by 30.00 with class "out".
                            OpenScoped(cell, 0, "span", "cash-mov-value " + (row.Inflow ? "in" : "out"));
                            cell.AddContent(3, (row.Inflow ? "+" : "−") + " R$ " + row.Amount.ToString("N2"));
                            cell.CloseElement();
                        }, GridTextAlign.Center);
                        RenderColumn(columns, 2, "Descrição", "240", row => cell => cell.AddContent(0, row.Description));
                        RenderColumn(columns, 3, "Por", "150", row => cell => cell.AddContent(0, row.By));
                        RenderColumn(columns, 4, "Data", "160", row => cell => cell.AddContent(0, OrderDisplay.FormatOrderDate(row.At)));
                    }));
                    grid.CloseComponent();
                }));
                builder.CloseComponent();
            }
            builder.CloseElement();
            builder.CloseRegion();
        }

        /// <summary>
        /// Panel with the auto-open and auto-close switches; the time picker appears only while
        /// auto-close is on.
        /// </summary>
        private void RenderAutomation(RenderTreeBuilder builder, int sequence)
        {
            builder.OpenRegion(sequence);
            OpenScoped(builder, 0, "section", "cash-panel cash-auto");
            // Each switch saves at once through its save method. The saving flag disables it until
            // that request finishes.
            RenderSwitch(builder, 3, "Abrir caixa automaticamente ao receber", autoOpenOn, value => autoOpenOn = value, () => autoOpenOn, savingAutoOpen, SaveAutoOpenAsync);
            RenderSwitch(builder, 4, "Fechar caixa automaticamente", autoCloseOn, value => autoCloseOn = value, () => autoCloseOn, savingAutoClose, SaveAutoCloseAsync);
            if (autoCloseOn)
            {
                OpenScoped(builder, 5, "div", "cash-auto-row");
                builder.AddMarkupContent(8, $"<span class=\"cash-auto-label cash-auto-sub\" {Scope}>Horário</span>");
                // Typed to DateTime? to match autoCloseTime; the date part is ignored when saving.
                builder.OpenComponent<SfTimePicker<DateTime?>>(9);
                builder.AddComponentParameter(10, "Format", "HH:mm");
                // Offers times in 30-minute steps.
                builder.AddComponentParameter(11, "Step", 30);
                builder.AddComponentParameter(12, "Enabled", !savingAutoClose);
                builder.AddComponentParameter(13, "CssClass", "cash-auto-time");
                builder.AddComponentParameter(14, "Value", autoCloseTime);
                // The handler stores the new value before saving, because SaveAutoCloseAsync reads
                // the time from autoCloseTime.
                builder.AddComponentParameter(15, "ValueChanged", EventCallback.Factory.Create<DateTime?>(this, async value =>
                {
                    autoCloseTime = value;
                    await SaveAutoCloseAsync();
                }));
                // Needed alongside Value and ValueChanged so the picker can identify the bound
                // field.
                builder.AddComponentParameter(16, "ValueExpression", (Expression<Func<DateTime?>>)(() => autoCloseTime));
                builder.CloseComponent();
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseRegion();
        }

        /// <summary>
        /// Modal that shows the closing report of the register kept in detail.
        /// </summary>
        private void RenderReportDialog(RenderTreeBuilder builder, int sequence)
        {
            builder.OpenRegion(sequence);
            builder.OpenComponent<SfDialog>(0);
            builder.AddComponentParameter(1, "Width", "min(560px, 94vw)");
            builder.AddComponentParameter(2, "IsModal", true);
            builder.AddComponentParameter(3, "ShowCloseIcon", true);
            builder.AddComponentParameter(4, "Header", "Relatório do caixa");
            builder.AddComponentParameter(5, "Visible", showDetail);
            // Closing the dialog with its icon clears showDetail, so the dialog does not reopen on
            // the next render.
            builder.AddComponentParameter(6, "VisibleChanged", EventCallback.Factory.Create<bool>(this, value => showDetail = value));
            // The body comes from RenderReport and the footer has a single button that hides the
            // dialog.
            builder.AddAttribute(7, "ChildContent", (RenderFragment)(dialog => RenderTemplates(dialog, RenderReport, footer =>
            {
                RenderButton(footer, 0, "e-primary", null, Click(() => showDetail = false), "Fechar");
            })));
            builder.CloseComponent();
            builder.CloseRegion();
        }

        /// <summary>
        /// Report of the closed register in detail; it renders nothing when detail is null.
        /// </summary>
        private void RenderReport(RenderTreeBuilder builder)
        {
            if (detail == null)
            {
                return;
            }

            // The refund block, the counted amount with its difference and the note each appear
            // only when their data is present.
            var report = detail;
            OpenScoped(builder, 0, "div", "cash-report");
            RenderReportRow(builder, 3, "Aberto por", report.OpenedByName + " — " + OrderDisplay.FormatOrderDate(report.OpenedAt));
            if (report.ClosedAt.HasValue)
            {
                RenderReportRow(builder, 4, "Fechado por", report.ClosedByName + " — " + OrderDisplay.FormatOrderDate(report.ClosedAt.Value));
            }

            builder.AddMarkupContent(5, $"<hr {Scope}>");
            RenderReportRow(builder, 6, "Fundo de troco", Money(report.InitialAmount));
            RenderReportRow(builder, 7, "Vendas em dinheiro", Money(report.CashSales));
            RenderReportRow(builder, 8, "Vendas em cartão", Money(report.CardSales));
            RenderReportRow(builder, 9, "Vendas em PIX", Money(report.PixSales));
            RenderReportRow(builder, 10, "Total de vendas", Money(report.TotalSales), "cash-report-row total");

            if (report.TotalRefunds > 0)
            {
                builder.AddMarkupContent(11, $"<hr {Scope}>");
                RenderReportRow(builder, 12, "Devoluções em dinheiro", Money(report.CashRefunds));
                RenderReportRow(builder, 13, "Devoluções em cartão", Money(report.CardRefunds));
                RenderReportRow(builder, 14, "Devoluções em PIX", Money(report.PixRefunds));
                RenderReportRow(builder, 15, "Total de devoluções", Money(report.TotalRefunds), "cash-report-row total");
            }

            builder.AddMarkupContent(16, $"<hr {Scope}>");
            RenderReportRow(builder, 17, "Suprimentos", Money(report.TotalSupplies));
            RenderReportRow(builder, 18, "Sangrias", Money(report.TotalWithdrawals));
            RenderReportRow(builder, 19, "Saídas", Money(report.TotalExpenses));

            builder.AddMarkupContent(20, $"<hr {Scope}>");
            RenderReportRow(builder, 21, "Esperado na gaveta (dinheiro)", Money(report.ExpectedCash));
            // A difference is shown only when a count was recorded; a missing Difference is then
            // treated as zero.
            if (report.CountedAmount.HasValue)
            {
                RenderReportRow(builder, 22, "Contado", Money(report.CountedAmount.Value));
                // Example: a difference of 12.50 gives "Sobra R$ 12.50" (formatted with N2) and
                // the class "cash-diff over".
                decimal diff = report.Difference ?? 0;
                string text = diff == 0 ? "Sem diferença" : diff > 0 ? $"Sobra R$ {diff:N2}" : $"Falta R$ {Math.Abs(diff):N2}";
                RenderReportRow(builder, 23, "Diferença", text, valueClass: "cash-diff " + DiffClass(diff));
            }

            if (!string.IsNullOrWhiteSpace(report.ClosingNote))
            {
                RenderReportRow(builder, 24, "Observação", report.ClosingNote);
            }
            builder.CloseElement();
        }

        /// <summary>
        /// Dialog for one supply, withdrawal or outflow; the header shows the name of the chosen
        /// type.
        /// </summary>
        private void RenderMovementDialog(RenderTreeBuilder builder, int sequence)
        {
            builder.OpenRegion(sequence);
            builder.OpenComponent<SfDialog>(0);
            builder.AddComponentParameter(1, "Width", "min(420px, 92vw)");
            builder.AddComponentParameter(2, "IsModal", true);
            builder.AddComponentParameter(3, "ShowCloseIcon", true);
            // The null check supplies an empty header if the name lookup returns null.
            builder.AddComponentParameter(4, "Header", CashMovementTypeNames.Of(movementType) ?? "");
            builder.AddComponentParameter(5, "Visible", showMovement);
            builder.AddComponentParameter(6, "VisibleChanged", EventCallback.Factory.Create<bool>(this, value => showMovement = value));
            builder.AddAttribute(7, "ChildContent", (RenderFragment)(dialog => RenderTemplates(dialog, form =>
            {
                OpenScoped(form, 0, "div", "cg-form");
                RenderNumericField(form, 3, "Valor", movementAmount, value => movementAmount = value, () => movementAmount);
                RenderTextField(form, 4, "Descrição (opcional)", movementDescription, value => movementDescription = value, () => movementDescription);
                form.CloseElement();
            }, footer =>
            {
                RenderButton(footer, 0, "e-flat", null, Click(() => showMovement = false), "Cancelar");
                footer.AddMarkupContent(1, " ");
                RenderButton(footer, 2, "e-primary", null, Click(SaveMovement), busy ? "Salvando..." : "Confirmar", busy);
            })));
            builder.CloseComponent();
            builder.CloseRegion();
        }

        /// <summary>
        /// Dialog for closing the register; the confirm button calls CloseRegister and is disabled
        /// while busy.
        /// </summary>
        private void RenderCloseDialog(RenderTreeBuilder builder, int sequence)
        {
            builder.OpenRegion(sequence);
            builder.OpenComponent<SfDialog>(0);
            builder.AddComponentParameter(1, "Width", "min(440px, 92vw)");
            builder.AddComponentParameter(2, "IsModal", true);
            builder.AddComponentParameter(3, "ShowCloseIcon", true);
            builder.AddComponentParameter(4, "Header", "Fechar caixa");
            builder.AddComponentParameter(5, "Visible", showClose);
            builder.AddComponentParameter(6, "VisibleChanged", EventCallback.Factory.Create<bool>(this, value => showClose = value));
            builder.AddAttribute(7, "ChildContent", (RenderFragment)(dialog => RenderTemplates(dialog, RenderCloseForm, footer =>
            {
                RenderButton(footer, 0, "e-flat", null, Click(() => showClose = false), "Cancelar");
                footer.AddMarkupContent(1, " ");
                RenderButton(footer, 2, "e-danger", null, Click(CloseRegister), busy ? "Fechando..." : "Fechar caixa", busy);
            })));
            builder.CloseComponent();
            builder.CloseRegion();
        }

        /// <summary>
        /// Form showing expected cash, the counted amount, a live difference and an optional note.
        /// </summary>
        private void RenderCloseForm(RenderTreeBuilder builder)
        {
            OpenScoped(builder, 0, "div", "cg-form");

            OpenScoped(builder, 3, "p", "cash-expected-hint");
            builder.AddContent(6, "Esperado na gaveta (dinheiro): ");
            OpenScoped(builder, 7, "b");
            // When current is null, the conditional access yields null and the text reduces to "R$
            // " with no amount.
            builder.AddContent(10, "R$ " + current?.ExpectedCash.ToString("N2"));
            builder.CloseElement();
            builder.CloseElement();

            RenderNumericField(builder, 11, "Valor contado", countedAmount, value => countedAmount = value, () => countedAmount);

            if (current != null)
            {
                // Recomputed on every render from the bound countedAmount. Example: expected
                // 150.00 and counted 160.00 give 10.00 and the "over" class.
                decimal diff = countedAmount - current.ExpectedCash;
                OpenScoped(builder, 12, "p", "cash-diff " + DiffClass(diff));
                builder.AddContent(15, diff == 0
                    ? "Sem diferença"
                    : diff > 0 ? "Sobra de R$ " + diff.ToString("N2") : "Falta de R$ " + Math.Abs(diff).ToString("N2"));
                builder.CloseElement();
            }

            RenderTextField(builder, 16, "Observação (opcional)", closingNote, value => closingNote = value, () => closingNote);
            builder.CloseElement();
        }

        // ── Peças da tela ──

        private static string Money(decimal value) => "R$ " + value.ToString("N2");

        /// <summary>
        /// Maps a difference to a CSS class: zero gives "ok", a surplus gives "over", a shortfall
        /// gives "short".
        /// </summary>
        private static string DiffClass(decimal diff) => diff == 0 ? "ok" : diff > 0 ? "over" : "short";

        /// <summary>
        /// Both Click overloads create callbacks with this component as receiver, so Blazor
        /// re-renders the page after the handler, even for plain field assignments.
        /// </summary>
        private EventCallback<MouseEventArgs> Click(Action action) => EventCallback.Factory.Create<MouseEventArgs>(this, action);

        private EventCallback<MouseEventArgs> Click(Func<Task> action) => EventCallback.Factory.Create<MouseEventArgs>(this, action);

        /// <summary>Abre um elemento com a classe (se houver) e o atributo do CSS isolado; usa três números de sequência.</summary>
        private static void OpenScoped(RenderTreeBuilder builder, int sequence, string element, string? cssClass = null)
        {
            // Uses sequence, sequence+1 and sequence+2 even when there is no class, so callers
            // step their next number by 3.
            builder.OpenElement(sequence, element);
            if (cssClass != null)
            {
                builder.AddAttribute(sequence + 1, "class", cssClass);
            }
            // Adds the scope attribute with no value, which is what the isolated CSS selectors
            // match.
            builder.AddAttribute(sequence + 2, Scope);
        }

        /// <summary>
        /// Fills the Syncfusion dialog's body and footer slots; the fixed sequence numbers are safe
        /// because each caller's fragment has its own builder.
        /// </summary>
        private static void RenderTemplates(RenderTreeBuilder builder, RenderFragment content, RenderFragment footer)
        {
            builder.OpenComponent<DialogTemplates>(0);
            builder.AddAttribute(1, "Content", content);
            builder.AddAttribute(2, "FooterTemplate", footer);
            builder.CloseComponent();
        }

        /// <summary>
        /// Wraps SfButton in its own region so callers give it one sequence number. The icon and
        /// Disabled parameters are added only when supplied.
        /// </summary>
        private static void RenderButton(RenderTreeBuilder builder, int sequence, string cssClass, string? iconCss, EventCallback<MouseEventArgs> onClick, string text, bool? disabled = null)
        {
            builder.OpenRegion(sequence);
            builder.OpenComponent<SfButton>(0);
            builder.AddComponentParameter(1, "CssClass", cssClass);
            if (iconCss != null)
            {
                builder.AddComponentParameter(2, "IconCss", iconCss);
            }
            builder.AddComponentParameter(3, "OnClick", onClick);
            // Disabled is nullable so buttons that never disable leave the parameter unset.
            if (disabled.HasValue)
            {
                builder.AddComponentParameter(4, "Disabled", disabled.Value);
            }
            builder.AddAttribute(5, "ChildContent", (RenderFragment)(content => content.AddContent(0, text)));
            builder.CloseComponent();
            builder.CloseRegion();
        }

        /// <summary>
        /// Writes one label/value pair in a definition list. The prefix carries the sign and
        /// currency, for example "− R$ " followed by the amount with two decimals.
        /// </summary>
        private static void RenderSummaryRow(RenderTreeBuilder builder, int sequence, string label, string prefix, decimal value, string? valueClass = null)
        {
            builder.OpenRegion(sequence);
            OpenScoped(builder, 0, "div");
            OpenScoped(builder, 3, "dt");
            builder.AddContent(6, label);
            builder.CloseElement();
            OpenScoped(builder, 7, "dd", valueClass);
            builder.AddContent(10, prefix + value.ToString("N2"));
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseRegion();
        }

        /// <summary>
        /// One report line with a label and a bold value. rowClass lets total lines add the "total"
        /// class, and valueClass colours the difference.
        /// </summary>
        private static void RenderReportRow(RenderTreeBuilder builder, int sequence, string label, string? value, string rowClass = "cash-report-row", string? valueClass = null)
        {
            builder.OpenRegion(sequence);
            OpenScoped(builder, 0, "div", rowClass);
            OpenScoped(builder, 3, "span");
            builder.AddContent(6, label);
            builder.CloseElement();
            OpenScoped(builder, 7, "b", valueClass);
            builder.AddContent(10, value);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseRegion();
        }

        /// <summary>
        /// Labelled currency input bound two-way through setter and expression. Min 0 keeps it from
        /// going negative, and C2 with BRL shows the value as reais.
        /// </summary>
        private void RenderNumericField(RenderTreeBuilder builder, int sequence, string label, decimal value, Action<decimal> setter, Expression<Func<decimal>> expression)
        {
            builder.OpenRegion(sequence);
            OpenScoped(builder, 0, "div", "cg-field");
            OpenScoped(builder, 3, "label");
            builder.AddContent(6, label);
            builder.CloseElement();
            builder.OpenComponent<SfNumericTextBox<decimal>>(7);
            // C2 only sets the display format; the bound value is still a plain decimal.
            builder.AddComponentParameter(8, "Format", "C2");
            builder.AddComponentParameter(9, "Min", 0m);
            builder.AddComponentParameter(10, "Currency", "BRL");
            builder.AddComponentParameter(11, "Value", value);
            // The setter is wrapped in an EventCallback with this as receiver, so each change
            // re-renders the page; that is how the close dialog's live difference updates.
            builder.AddComponentParameter(12, "ValueChanged", EventCallback.Factory.Create(this, setter));
            builder.AddComponentParameter(13, "ValueExpression", expression);
            builder.CloseComponent();
            builder.CloseElement();
            builder.CloseRegion();
        }

        /// <summary>
        /// Labelled multiline text box, bound two-way like the numeric field.
        /// </summary>
        private void RenderTextField(RenderTreeBuilder builder, int sequence, string label, string? value, Action<string?> setter, Expression<Func<string?>> expression)
        {
            builder.OpenRegion(sequence);
            OpenScoped(builder, 0, "div", "cg-field");
            OpenScoped(builder, 3, "label");
            builder.AddContent(6, label);
            builder.CloseElement();
            builder.OpenComponent<SfTextBox>(7);
            builder.AddComponentParameter(8, "Multiline", true);
            builder.AddComponentParameter(9, "Value", value);
            // Adapts the string callback to the nullable setter the callers pass in.
            builder.AddComponentParameter(10, "ValueChanged", EventCallback.Factory.Create<string>(this, text => setter(text)));
            builder.AddComponentParameter(11, "ValueExpression", expression);
            builder.CloseComponent();
            builder.CloseElement();
            builder.CloseRegion();
        }

        /// <summary>
        /// Labelled switch with two-way binding. onChange runs on ValueChange and ignores the event
        /// arguments.
        /// </summary>
        private void RenderSwitch(RenderTreeBuilder builder, int sequence, string label, bool value, Action<bool> setter, Expression<Func<bool>> expression, bool disabled, Func<Task> onChange)
        {
            builder.OpenRegion(sequence);
            OpenScoped(builder, 0, "div", "cash-auto-row");
            OpenScoped(builder, 3, "span", "cash-auto-label");
            builder.AddContent(6, label);
            builder.CloseElement();
            builder.OpenComponent<SfSwitch<bool>>(7);
            // The save methods read the bound fields, not the event arguments, so the value they
            // send is whatever CheckedChanged has written into the field.
            builder.AddComponentParameter(8, "ValueChange", EventCallback.Factory.Create<Syncfusion.Blazor.Buttons.ChangeEventArgs<bool>>(this, _ => onChange()));
            builder.AddComponentParameter(9, "Disabled", disabled);
            builder.AddComponentParameter(10, "Checked", value);
            builder.AddComponentParameter(11, "CheckedChanged", EventCallback.Factory.Create(this, setter));
            builder.AddComponentParameter(12, "CheckedExpression", expression);
            builder.CloseComponent();
            builder.CloseElement();
            builder.CloseRegion();
        }

        /// <summary>
        /// Adds one grid column whose template casts the grid's object context back to
        /// StatementRow. The alignment is added only when given.
        /// </summary>
        private static void RenderColumn(RenderTreeBuilder builder, int sequence, string header, string width, Func<StatementRow, RenderFragment> template, GridTextAlign? align = null)
        {
            builder.OpenRegion(sequence);
            builder.OpenComponent<GridColumn>(0);
            builder.AddComponentParameter(1, "HeaderText", header);
            builder.AddComponentParameter(2, "Width", width);
            if (align.HasValue)
            {
                builder.AddComponentParameter(3, "TextAlign", align.Value);
            }
            // The cast assumes the grid's data source is the StatementRow list set in
            // RenderStatement.
            builder.AddAttribute(4, "Template", (RenderFragment<object>)(context => template((StatementRow)context)));
            builder.CloseComponent();
            builder.CloseRegion();
        }
    }
}
