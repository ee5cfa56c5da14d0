using RalriVan.Models;
using RalriVan.Services.Config.Interfaces;
using RalriVan.Shared.Models.Billing;
using RalriVan.Utilities;
using Microsoft.AspNetCore.Components;
using Syncfusion.Blazor.Buttons;
using Syncfusion.Blazor.Popups;

namespace RalriVan.Components.Shared;

/// <summary>
/// Lembrete da mensalidade para o lojista, no banner do topo da janela. Mostra o aviso
/// calculado no servidor; quando o Pix está habilitado e o pagamento pode ser feito no app
/// (<see cref="BillingDisplay.PaysInApp"/>), oferece o modal de pagamento com Pix.
/// </summary>
public class BillingNotice : ComponentBase
{
    [Inject] private ICompanyService CompanyService { get; set; } = null!;

    /// <summary>Status da cobrança vindo do servidor. <c>null</c> enquanto carrega
    /// ou quando a consulta falha.</summary>
    private BillingStatusResponse? status;

    /// <summary>Fechado nesta sessão (memória) — volta a aparecer no próximo acesso.</summary>
    private bool dismissed;

    /// <summary>Modal de pagamento aberto.</summary>
    private bool paying;

    protected override async Task OnInitializedAsync()
    {
        var result = await CompanyService.GetBillingAsync();
        // Any failure leaves status null, which simply hides the banner instead of showing an
        // error.
        status = result.Success ? result.Data : null;
    }

    /// <summary>
    /// Clearing status hides the banner at once; nothing is refetched, so the server view returns
    /// only on the next load.
    /// </summary>
    private async Task OnPaidAsync()
    {
        status = null; // some imediatamente; a próxima abertura confirma que nada está pendente
        await Task.CompletedTask;
    }

    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
    {
        // The banner needs a notice flag, an invoice and no dismissal in this session; dismissed
        // lives only in memory.
        if (status is { Notice: true } notice && notice.Invoice is { } inv && !dismissed)
        {
            __builder.OpenElement(0, "div");
            // A negative DaysToDue means overdue, e.g. -3 gives the class "bill-bar late";
            // otherwise a trailing space with no extra class.
            __builder.AddAttribute(1, "class", "bill-bar " + (inv.DaysToDue < 0 ? "late" : null));
            __builder.OpenElement(3, "span");
            __builder.AddContent(5, BillingDisplay.Notice(inv, notice.PendingCount));
            __builder.CloseElement();
            // The Pix button needs both the server flag and the app-side PaysInApp switch.
            if (notice.PixEnabled && BillingDisplay.PaysInApp)
            {
                __builder.OpenComponent<SfButton>(6);
                __builder.AddComponentParameter(7, nameof(SfButton.CssClass), "e-small e-primary");
                __builder.AddComponentParameter(8, nameof(SfButton.OnClick), Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, () => { paying = true; }));
                __builder.AddComponentParameter(9, nameof(SfButton.ChildContent), (Microsoft.AspNetCore.Components.RenderFragment)((__builder2) => {
                    __builder2.AddContent(10, "Pagar com Pix");
                }));
                __builder.CloseComponent();
            }

            // Lembrete desta janela; volta a aparecer no próximo acesso.
            __builder.OpenElement(11, "button");
            __builder.AddAttribute(12, "type", "button");
            __builder.AddAttribute(13, "class", "bill-close");
            __builder.AddAttribute(14, "title", "Fechar");
            // Dismissal is per component instance; reopening the window brings the reminder back.
            __builder.AddAttribute(15, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, () => { dismissed = true; }));
            __builder.AddMarkupContent(17, "<span class=\"e-icons e-close\" aria-hidden=\"true\"></span>");
            __builder.CloseElement();
            __builder.CloseElement();
        }

        // Modal do Pix, fora do banner para sobrepor a tela inteira.
        __builder.OpenComponent<SfDialog>(18);
        __builder.AddComponentParameter(19, nameof(SfDialog.Width), "min(380px, 94vw)");
        __builder.AddComponentParameter(20, nameof(SfDialog.IsModal), true);
        __builder.AddComponentParameter(21, nameof(SfDialog.ShowCloseIcon), true);
        __builder.AddComponentParameter(22, nameof(SfDialog.Header), "Mensalidade");
        __builder.AddComponentParameter(23, nameof(SfDialog.Visible), paying);
        __builder.AddComponentParameter(24, nameof(SfDialog.VisibleChanged), Microsoft.AspNetCore.Components.EventCallback.Factory.Create<bool>(this, Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredEventCallback(this, __value => paying = __value, paying)));
        __builder.AddComponentParameter(25, nameof(SfDialog.ChildContent), (Microsoft.AspNetCore.Components.RenderFragment)((__builder2) => {
            __builder2.OpenComponent<DialogTemplates>(26);
            __builder2.AddComponentParameter(27, nameof(DialogTemplates.Content), (Microsoft.AspNetCore.Components.RenderFragment)((__builder3) => {
                // The panel exists only while paying, so each opening creates a new charge and
                // closing disposes it, stopping the polling.
                if (paying)
                {
                    __builder3.OpenComponent<BillingPixPanel>(28);
                    __builder3.AddComponentParameter(29, nameof(BillingPixPanel.OnPaid), Microsoft.AspNetCore.Components.EventCallback.Factory.Create(this, OnPaidAsync));
                    __builder3.CloseComponent();
                }
            }));
            __builder2.CloseComponent();
        }));
        __builder.CloseComponent();
    }
}
