/*
 * Creates the monthly-fee Pix charge and shows its QR image, amount and copy button. It then polls
 * the billing status until the charge on screen is no longer the server's current invoice.
 * GenerateAsync runs on init and on retry, and when it succeeds it starts WatchAsync without
 * awaiting it. Both the watcher and GenerateAsync's already-paid path end in MarkPaidAsync, where
 * the paid flag limits OnPaid to one call. Dispose cancels the shared stop token, which ends the
 * watcher's timer wait.
 */
using RalriVan.Services.Config.Interfaces;
using RalriVan.Shared.Models.Billing;
using RalriVan.Utilities;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using Syncfusion.Blazor.Buttons;

namespace RalriVan.Components.Shared;

/// <summary>
/// Pix da mensalidade: gera a cobrança, exibe o QR Code gerado no app mais o
/// copia-e-cola, e acompanha o status a cada <see cref="Interval"/>. Quando o
/// servidor confirma que a cobrança mostrada foi paga, dispara <see cref="OnPaid"/>.
/// </summary>
public class BillingPixPanel : ComponentBase, IDisposable
{
    [Inject] private ICompanyService CompanyService { get; set; } = null!;
    [Inject] private IJSRuntime JS { get; set; } = null!;

    /// <summary>Disparado uma vez quando o pagamento é confirmado. O pai pode aproveitar
    /// para atualizar o próprio estado (p. ex. esconder o aviso).</summary>
    [Parameter] public EventCallback OnPaid { get; set; }

    /// <summary>
    /// Set only after a charge is created and is not already paid; a non-null value selects the QR
    /// branch of the render.
    /// </summary>
    private BillingPixResponse? pix;
    private string? qrImage; // data URI do QR gerado no app
    /// <summary>
    /// Non-empty text selects the retry branch; GenerateAsync clears it before each attempt.
    /// </summary>
    private string? error;
    /// <summary>
    /// CopyAsync switches it to success or manual-copy wording, and nothing in the shown code sets
    /// it back.
    /// </summary>
    private string copyLabel = "Copiar código";
    /// <summary>
    /// Checked first in the render, so the spinner hides every other state while a charge is being
    /// created.
    /// </summary>
    private bool loading;
    /// <summary>
    /// Once true, MarkPaidAsync returns early and the render shows the confirmation instead of the
    /// QR.
    /// </summary>
    private bool paid;

    /// <summary>
    /// Its token is what the watcher's timer wait observes, so cancelling it in Dispose ends the
    /// polling loop.
    /// </summary>
    private readonly CancellationTokenSource stop = new();

    /// <summary>Intervalo da consulta do status da cobrança.</summary>
    private static readonly TimeSpan Interval = TimeSpan.FromSeconds(5);

    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        __builder.OpenElement(0, "div");
        __builder.AddAttribute(1, "class", "bill-pix");
        // The branches are checked in the order loading, paid, error, charge; with none set, the
        // wrapper div renders empty.
        if (loading)
        {
            __builder.AddMarkupContent(3, "<div class=\"bill-spinner\"></div>");
            __builder.AddMarkupContent(4, "<p class=\"bill-muted\">Gerando Pix...</p>");
        }
        else if (paid)
        {
            __builder.AddMarkupContent(5, "<span class=\"bill-ok\">✓</span>");
            __builder.AddMarkupContent(6, "<h3>Mensalidade paga</h3>");
            __builder.AddMarkupContent(7, "<p class=\"bill-muted\">Obrigado! O pagamento foi confirmado.</p>");
        }
        else if (!string.IsNullOrEmpty(error))
        {
            __builder.OpenElement(8, "p");
            __builder.AddAttribute(9, "class", "bill-error");
            __builder.AddContent(11, error);
            __builder.CloseElement();
            __builder.OpenComponent<SfButton>(13);
            __builder.AddComponentParameter(14, nameof(SfButton.CssClass), "e-outline");
            __builder.AddComponentParameter(15, nameof(SfButton.OnClick), EventCallback.Factory.Create<MouseEventArgs>(this, GenerateAsync));
            __builder.AddComponentParameter(16, nameof(SfButton.ChildContent), (RenderFragment)((__builder2) => {
                __builder2.AddContent(17, "Tentar de novo");
            }));
            __builder.CloseComponent();
        }
        else if (pix is not null)
        {
            __builder.OpenElement(18, "img");
            __builder.AddAttribute(19, "src", qrImage);
            __builder.AddAttribute(20, "alt", "QR Code Pix");
            __builder.AddAttribute(21, "class", "bill-qr");
            __builder.CloseElement();
            __builder.OpenElement(24, "strong");
            __builder.AddAttribute(25, "class", "bill-amount");
            __builder.AddContent(27, "R$ ");
            // N2 gives two decimals in the current culture, so 89.9 renders as 89.90 or 89,90.
            __builder.AddContent(28, pix.Amount.ToString("N2"));
            __builder.CloseElement();
            __builder.OpenComponent<SfButton>(30);
            __builder.AddComponentParameter(31, nameof(SfButton.CssClass), "e-outline");
            __builder.AddComponentParameter(32, nameof(SfButton.OnClick), EventCallback.Factory.Create<MouseEventArgs>(this, CopyAsync));
            __builder.AddComponentParameter(33, nameof(SfButton.ChildContent), (RenderFragment)((__builder2) => {
                __builder2.AddContent(34, copyLabel);
            }));
            __builder.CloseComponent();
            __builder.AddMarkupContent(36, "<div class=\"bill-waiting\"><div class=\"bill-spinner small\"></div>\n            <span>Aguardando confirmação do pagamento…</span></div>");
        }
        __builder.CloseElement();
    }

    protected override Task OnInitializedAsync() => GenerateAsync();

    private async Task GenerateAsync()
    {
        loading = true;
        error = null;
        // Renders the spinner before the service call is awaited; without it, the previous error
        // or QR would stay visible during the request.
        StateHasChanged();

        var result = await CompanyService.CreateBillingPixAsync();
        loading = false;
        if (!result.Success || result.Data is null)
        {
            // Uses a fixed message when the service returns none; the render after this handler
            // finishes shows it with the retry button.
            error = result.ErrorMessage ?? "Não foi possível gerar o Pix.";
            return;
        }
        // A charge that is already settled skips the QR and goes straight to the confirmation.
        if (result.Data.Paid)
        {
            await MarkPaidAsync();
            return;
        }

        pix = result.Data;

        qrImage = QrCodeHelper.ToPngDataUri(pix.QrCodeText ?? string.Empty, 10);

        // Acompanha o pagamento consultando o status periodicamente.
        _ = WatchAsync(pix.InvoiceId);
    }

    private async Task WatchAsync(Guid invoiceId)
    {
        using var timer = new PeriodicTimer(Interval);
        var token = stop.Token;

        try
        {
            // Each tick waits Interval (5 s) and throws OperationCanceledException once stop is
            // cancelled. The using disposes the timer when the loop exits.
            while (await timer.WaitForNextTickAsync(token))
            {
                var result = await CompanyService.GetBillingAsync();
                // A successful reply whose current invoice is missing or has a different id counts
                // as payment of invoiceId. Failed replies just wait for the next tick.
                if (result.Success && result.Data is { } data
                    && (data.Invoice?.Id != invoiceId || data.Invoice is null))
                {
                    // Runs MarkPaidAsync through the component's dispatcher, where StateHasChanged
                    // and the parent callback belong.
                    await InvokeAsync(MarkPaidAsync);
                    break;
                }
            }
        }
        catch (OperationCanceledException) { /* dispensado */ }
    }

    private async Task MarkPaidAsync()
    {
        if (paid) return; // avisa só uma vez
        paid = true;
        // Renders the confirmation before awaiting the parent, so the panel updates even while the
        // parent's handler runs.
        StateHasChanged();
        await OnPaid.InvokeAsync();
    }

    private async Task CopyAsync()
    {
        // Without charge text there is nothing to copy, and this guard lets the call below read
        // pix without another null check.
        if (string.IsNullOrEmpty(pix?.QrCodeText)) return;
        try
        {
            // Any failure of the browser clipboard call goes to the catch, which changes the label
            // instead of raising an error.
            await JS.InvokeVoidAsync("navigator.clipboard.writeText", pix.QrCodeText);
            copyLabel = "Copiado!";
        }
        catch
        {
            // Ambiente sem API do clipboard: o lojista copia o código manualmente.
            copyLabel = "Copie manualmente";
        }
    }

    public void Dispose()
    {
        // Cancelling before disposing makes the watcher's pending wait finish with cancellation.
        stop.Cancel();
        stop.Dispose();
    }
}
