/*
 * Builds a settings page by hand with a RenderTreeBuilder, where users manage payment gateways,
 * the ordered gateway links for each payment method, and the Mercado Pago account connection.
 * After a role check, LoadAllAsync fills the fields that the render methods read: the available
 * gateway descriptors, up to 100 gateways, up to 100 method links and the connection status. Each
 * successful toggle, delete or modal save calls LoadAllAsync again, so the page is redrawn from
 * server state. The two modals are captured by reference during rendering and opened from button
 * callbacks. Connecting opens the system browser and starts a background poll that reloads the
 * page once the account reports connected; Dispose cancels that poll.
 */
namespace RalriVan.Components.Pages.Gateway;

using RalriVan.Components.Shared;
using RalriVan.Models;
using RalriVan.Services.Auth.Interfaces;
using RalriVan.Services.Gateway.Interfaces;
using RalriVan.Services.MethodGateway.Interfaces;
using RalriVan.Services.Notification.Interfaces;
using RalriVan.Shared.Enums;
using RalriVan.Shared.Models.Gateway;
using RalriVan.Shared.Models.MethodGateway;
using RalriVan.Utilities;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Maui.ApplicationModel;
using Syncfusion.Blazor.Buttons;
using Syncfusion.Blazor.Spinner;
using System.Linq;

[Route("/integrations/payments")]
public class Gateways : ComponentBase, IDisposable
{
    [Inject] IToastService Toast { get; set; } = null!;
    [Inject] NavigationManager Navigation { get; set; } = null!;
    [Inject] IAuthService AuthService { get; set; } = null!;
    [Inject] IMethodGatewayService MethodGatewayService { get; set; } = null!;
    [Inject] IGatewayService GatewayService { get; set; } = null!;

    /// <summary>
    /// Starts true so the first render shows the spinner instead of empty panels while
    /// OnInitializedAsync is still loading.
    /// </summary>
    bool isLoading = true;
    /// <summary>
    /// Descriptors are passed to GatewayModal and used by GetGatewayTypeLabel to turn a GatewayType
    /// into a display name. The list is empty when loading fails.
    /// </summary>
    List<GatewayDescriptorResponse> available = [];
    List<GatewayResponse> gateways = [];
    List<MethodGatewayResponse> links = [];
    /// <summary>
    /// Stays null until loaded, or when the service returns nothing. In either case the connect
    /// banner is not rendered.
    /// </summary>
    MercadoPagoConnectionResponse? mpConnection;
    /// <summary>
    /// Set only when GetAvailableAsync returned null. This separates a failed load, which shows the
    /// retry alert, from a list that is simply empty.
    /// </summary>
    bool availableLoadFailed;

    /// <summary>
    /// Assigned by AddComponentReferenceCapture in BuildRenderTree. The handlers that call these
    /// modals come from buttons that exist only after that render has run.
    /// </summary>
    GatewayModal gatewayModal = null!;
    LinkMethodModal linkModal = null!;

    /// <summary>
    /// Each call site has a fixed literal sequence number, which Blazor's diffing relies on. The
    /// modals sit outside PageShell, so they are rendered even while the spinner is showing.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageTitle>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(title => title.AddContent(0, "Pagamentos")));
        builder.CloseComponent();

        builder.OpenComponent<PageShell>(2);
        builder.AddComponentParameter(3, "Title", "Pagamentos");
        builder.AddComponentParameter(4, "Brand", "payments");
        builder.AddComponentParameter(5, "BrandText", "R$");
        builder.AddAttribute(6, "ChildContent", (RenderFragment)RenderShellContent);
        builder.CloseComponent();

        builder.OpenComponent<GatewayModal>(7);
        // Passes the current list instance. LoadAllAsync replaces the field with a new list, and
        // the next render hands that new reference to the modal.
        builder.AddComponentParameter(8, "Available", available);
        builder.AddComponentParameter(9, "OnSaved", EventCallback.Factory.Create<string>(this, OnSavedAsync));
        builder.AddComponentReferenceCapture(10, value => gatewayModal = (GatewayModal)value);
        builder.CloseComponent();

        builder.OpenComponent<LinkMethodModal>(11);
        builder.AddComponentParameter(12, "Gateways", gateways);
        builder.AddComponentParameter(13, "OnSaved", EventCallback.Factory.Create<string>(this, OnSavedAsync));
        builder.AddComponentReferenceCapture(14, value => linkModal = (LinkMethodModal)value);
        builder.CloseComponent();
    }

    /// <summary>
    /// Each helper is wrapped in OpenRegion/CloseRegion, which gives it its own sequence-number
    /// space. That lets every helper start its numbering at 0 without clashing with this method's
    /// numbers.
    /// </summary>
    void RenderShellContent(RenderTreeBuilder builder)
    {
        // This check comes before the loading return, so the retry alert stays visible while a
        // reload runs. LoadAllAsync recomputes the flag on every attempt.
        if (availableLoadFailed)
        {
            builder.OpenRegion(0);
            RenderAvailableAlert(builder);
            builder.CloseRegion();
        }

        if (isLoading)
        {
            builder.OpenElement(1, "div");
            builder.AddAttribute(2, "class", "grid-loading");
            builder.OpenComponent<SfSpinner>(3);
            builder.AddComponentParameter(4, "Visible", true);
            builder.CloseComponent();
            builder.CloseElement();
            // Returning here skips the banner and both panels until loading finishes.
            return;
        }

        // The banner is rendered only when a ConnectUrl exists. Without one, the Conectar button
        // would have nowhere to send the user.
        if (mpConnection?.ConnectUrl != null)
        {
            builder.OpenRegion(5);
            RenderConnectBanner(builder, mpConnection);
            builder.CloseRegion();
        }

        builder.OpenRegion(6);
        RenderGatewayPanel(builder);
        builder.CloseRegion();

        builder.OpenRegion(7);
        RenderLinkPanel(builder);
        builder.CloseRegion();

        builder.OpenComponent<PixKeyPanel>(8);
        builder.CloseComponent();
    }

    void RenderAvailableAlert(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "gw-alert");
        builder.AddMarkupContent(2, "<span>Não foi possível carregar a lista de gateways disponíveis.</span>");
        builder.OpenComponent<SfButton>(3);
        builder.AddComponentParameter(4, "CssClass", "e-small e-outline");
        builder.AddComponentParameter(5, "IconCss", "e-icons e-refresh");
        builder.AddComponentParameter(6, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, LoadAllAsync));
        builder.AddAttribute(7, "ChildContent", (RenderFragment)(text => text.AddContent(0, "Tentar novamente")));
        builder.CloseComponent();
        builder.CloseElement();
    }

    void RenderConnectBanner(RenderTreeBuilder builder, MercadoPagoConnectionResponse connection)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "gw-connect");

        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "gw-connect-text");
        builder.AddMarkupContent(4, "<span class=\"gw-connect-title\">Conta Mercado Pago</span>");
        builder.OpenElement(5, "span");
        builder.AddAttribute(6, "class", "da-status " + (connection.Connected ? "ok" : "warn"));
        builder.AddContent(7, connection.Connected ? "Conectada" : "Não conectada");
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenComponent<SfButton>(8);
        // A connected account gets a low-emphasis "Reconectar" outline button. An unconnected one
        // gets the primary "Conectar" button.
        builder.AddComponentParameter(9, "CssClass", connection.Connected ? "e-outline" : "e-primary");
        builder.AddComponentParameter(10, "IconCss", "e-icons e-link");
        builder.AddComponentParameter(11, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, ConnectMercadoPagoAsync));
        builder.AddAttribute(12, "ChildContent", (RenderFragment)(text => text.AddContent(0, connection.Connected ? "Reconectar" : "Conectar")));
        builder.CloseComponent();

        builder.CloseElement();
    }

    void RenderGatewayPanel(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "section");
        builder.AddAttribute(1, "class", "gw-panel");

        builder.OpenElement(2, "header");
        builder.AddAttribute(3, "class", "gw-panel-head");
        builder.AddMarkupContent(4, "<div><h2>Gateways</h2>\r\n<p>Contas que recebem os pagamentos.</p></div>");
        builder.OpenComponent<SfButton>(5);
        builder.AddComponentParameter(6, "CssClass", "e-primary");
        builder.AddComponentParameter(7, "IconCss", "e-icons e-plus");
        // The lambda defers reading gatewayModal until the click, when the reference capture has
        // already been filled.
        builder.AddComponentParameter(8, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => gatewayModal.OpenCreate()));
        builder.AddAttribute(9, "ChildContent", (RenderFragment)(text => text.AddContent(0, "Adicionar gateway")));
        builder.CloseComponent();
        builder.CloseElement();

        if (gateways.Count == 0)
        {
            builder.AddMarkupContent(10, "<p class=\"gw-empty\">Nenhum gateway configurado.</p>");
        }
        else
        {
            builder.OpenElement(11, "div");
            builder.AddAttribute(12, "class", "gw-list");
            foreach (var gateway in gateways)
            {
                builder.OpenComponent<GatewayCard>(13);
                builder.AddComponentParameter(14, "Gateway", gateway);
                builder.AddComponentParameter(15, "TypeLabel", GetGatewayTypeLabel(gateway.Type));
                builder.AddComponentParameter(16, "OnEdit", EventCallback.Factory.Create<GatewayResponse>(this, OpenEditGateway));
                builder.AddComponentParameter(17, "OnToggleActive", EventCallback.Factory.Create<GatewayResponse>(this, ToggleGatewayAsync));
                builder.AddComponentParameter(18, "OnDelete", EventCallback.Factory.Create<GatewayResponse>(this, DeleteGatewayAsync));
                builder.CloseComponent();
            }
            builder.CloseElement();
        }

        builder.CloseElement();
    }

    void RenderLinkPanel(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "section");
        builder.AddAttribute(1, "class", "gw-panel");

        builder.OpenElement(2, "header");
        builder.AddAttribute(3, "class", "gw-panel-head");
        builder.AddMarkupContent(4, "<div><h2>Ordem por método</h2>\r\n<p>O pedido usa o primeiro gateway ativo da lista de cada método.</p></div>");
        builder.OpenComponent<SfButton>(5);
        builder.AddComponentParameter(6, "CssClass", "e-outline");
        builder.AddComponentParameter(7, "IconCss", "e-icons e-plus");
        builder.AddComponentParameter(8, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OpenLink));
        // The button is disabled with no gateways, because LinkMethodModal receives the gateways
        // list and would have nothing to link a method to.
        builder.AddComponentParameter(9, "Disabled", gateways.Count == 0);
        builder.AddAttribute(10, "ChildContent", (RenderFragment)(text => text.AddContent(0, "Vincular método")));
        builder.CloseComponent();
        builder.CloseElement();

        if (links.Count == 0)
        {
            builder.AddMarkupContent(11, "<p class=\"gw-empty\">Nenhum método vinculado. Sem vínculo, os pagamentos online não têm para onde ir.</p>");
        }
        else
        {
            builder.OpenElement(12, "div");
            builder.AddAttribute(13, "class", "mg-groups");
            // Links are grouped by payment method, and groups are sorted by the enum key. Inside
            // each group, ascending Priority gives the order described in the header. Example: two
            // Pix links with priorities 2 and 1 are listed as the priority-1 link first.
            foreach (var group in links.GroupBy(l => l.Method).OrderBy(g => g.Key))
            {
                builder.OpenElement(14, "div");
                builder.AddAttribute(15, "class", "mg-group");

                builder.OpenElement(16, "div");
                builder.AddAttribute(17, "class", "mg-group-name");
                builder.AddContent(18, PaymentMethodNames.Full(group.Key));
                builder.CloseElement();

                builder.OpenElement(19, "ol");
                builder.AddAttribute(20, "class", "mg-list");
                foreach (var link in group.OrderBy(l => l.Priority))
                {
                    builder.OpenComponent<MethodGatewayCard>(21);
                    builder.AddComponentParameter(22, "Link", link);
                    // A link whose Gateway is null gets an empty type label instead of a lookup.
                    builder.AddComponentParameter(23, "GatewayTypeLabel", link.Gateway == null ? string.Empty : GetGatewayTypeLabel(link.Gateway.Type));
                    builder.AddComponentParameter(24, "OnToggleActive", EventCallback.Factory.Create<MethodGatewayResponse>(this, ToggleLinkAsync));
                    builder.AddComponentParameter(25, "OnDelete", EventCallback.Factory.Create<MethodGatewayResponse>(this, DeleteLinkAsync));
                    builder.CloseComponent();
                }
                builder.CloseElement();

                builder.CloseElement();
            }
            builder.CloseElement();
        }

        builder.CloseElement();
    }

    protected override async Task OnInitializedAsync()
    {
        // When EnsureAsync returns false, nothing is loaded and isLoading stays true.
        if (!await RoleAccess.EnsureAsync(AuthService, Navigation)) return;
        await LoadAllAsync();
    }

    async Task LoadAllAsync()
    {
        // The early StateHasChanged shows the spinner right away. This matters when the method
        // runs again from the retry button or after a save, when the page is already drawn.
        isLoading = true;
        StateHasChanged();

        var availableList = await GatewayService.GetAvailableAsync();
        // A null list marks the failure, and the ?? [] keeps later lookups and the modal working
        // on an empty list.
        availableLoadFailed = availableList == null;
        available = availableList ?? [];

        // Only the first page of 100 is requested, so any gateways or links beyond that are not
        // shown.
        var gatewaysPage = await GatewayService.GetAllAsync(pageIndex: 1, pageSize: 100);
        gateways = gatewaysPage?.Items?.ToList() ?? [];

        var linksPage = await MethodGatewayService.GetAllAsync(pageIndex: 1, pageSize: 100);
        links = linksPage?.Items?.ToList() ?? [];

        mpConnection = await GatewayService.GetMercadoPagoConnectionAsync();

        isLoading = false;
        StateHasChanged();
    }

    /// <summary>
    /// The connection is fetched again first, so the button uses a current ConnectUrl. A null reply
    /// keeps the previous value, and an exception shows an error and stops here.
    /// </summary>
    async Task ConnectMercadoPagoAsync()
    {
        try
        {
            var fresh = await GatewayService.GetMercadoPagoConnectionAsync();
            if (fresh != null) mpConnection = fresh;
        }
        catch (Exception ex)
        {
            Toast.Error(ErrorText.Of(ex));
            return;
        }
        // This checks the refreshed value, or the old one if the refresh returned null.
        if (mpConnection?.ConnectUrl == null)
        {
            Toast.Error("Conexão do Mercado Pago indisponível. Verifique a configuração do sistema.");
            return;
        }
        try
        {
            await Browser.Default.OpenAsync(mpConnection.ConnectUrl, BrowserLaunchMode.SystemPreferred);
            Toast.Success("Conclua a conexão no navegador — o status atualiza sozinho aqui.");
            // The poll is started without awaiting it, so this click handler returns while the
            // poll keeps running in the background.
            _ = PollConnectionAsync();
        }
        catch (Exception ex)
        {
            Toast.Error($"Não foi possível abrir o navegador. {ErrorText.Of(ex)}");
        }
    }

    /// <summary>
    /// Holds the token source of the poll that is currently running. Each new poll replaces it, and
    /// Dispose cancels it.
    /// </summary>
    CancellationTokenSource? _pollCts;

    // Check connection status every 3s while the browser handles the OAuth
    // round-trip; reload everything when the account becomes connected.
    async Task PollConnectionAsync()
    {
        // Cancelling any earlier poll before starting a new one means repeated Conectar clicks
        // leave only one poll running.
        _pollCts?.Cancel();
        _pollCts = new CancellationTokenSource();
        var token = _pollCts.Token;
        try
        {
            // At most 40 checks 3000 ms apart gives about two minutes of polling before it gives
            // up quietly.
            for (var i = 0; i < 40; i++)
            {
                await Task.Delay(3000, token);
                var fresh = await GatewayService.GetMercadoPagoConnectionAsync();
                if (fresh != null) mpConnection = fresh;
                // InvokeAsync runs the re-render on the component's dispatcher, because this loop
                // runs outside a normal event callback.
                await InvokeAsync(StateHasChanged);
                if (mpConnection?.Connected == true)
                {
                    Toast.Success("Mercado Pago conectado.");
                    // Reloading everything replaces the whole page state, including the banner,
                    // once the account is connected.
                    await LoadAllAsync();
                    return;
                }
            }
        }
        catch (OperationCanceledException) { }
    }

    public void Dispose()
    {
        // This cancels the pending delay, so the poll makes no more service calls or renders after
        // the page goes away.
        _pollCts?.Cancel();
    }

    void OpenEditGateway(GatewayResponse gateway) => gatewayModal.OpenEdit(gateway);
    void OpenLink() => linkModal.Open();

    /// <summary>
    /// Both modals share this callback. They pass their own success text, and the page then reloads
    /// to show the saved change.
    /// </summary>
    async Task OnSavedAsync(string message)
    {
        Toast.Success(message);
        await LoadAllAsync();
    }

    async Task ToggleGatewayAsync(GatewayResponse gateway)
    {
        // The new state is the opposite of what is shown on the card. The request sets only
        // Active.
        var activate = !gateway.Active;
        var result = await GatewayService.UpdateAsync(gateway.Id, new UpdateGatewayRequest(Active: activate));
        if (!result.Success)
        {
            Toast.Error(result.ErrorMessage ?? "Não foi possível atualizar o gateway.");
            return;
        }
        Toast.Success(activate ? "Gateway ativado." : "Gateway desativado.");
        await LoadAllAsync();
    }

    async Task DeleteGatewayAsync(GatewayResponse gateway)
    {
        // If the confirmation is declined, nothing is sent to the service.
        if (!await Toast.ConfirmAsync($"Excluir o gateway \"{gateway.Name}\"?"))
        {
            return;
        }

        var result = await GatewayService.DeleteAsync(gateway.Id);
        if (!result.Success)
        {
            Toast.Error(result.ErrorMessage ?? "Não foi possível excluir o gateway.");
            return;
        }
        Toast.Success("Gateway excluído.");
        await LoadAllAsync();
    }

    async Task ToggleLinkAsync(MethodGatewayResponse link)
    {
        var activate = !link.Active;
        // This works the same way as ToggleGatewayAsync, but for a method link. An inactive link
        // is passed over when the first active gateway of a method is chosen.
        var result = await MethodGatewayService.UpdateAsync(link.Id, new UpdateMethodGatewayRequest(Active: activate));
        if (!result.Success)
        {
            Toast.Error(result.ErrorMessage ?? "Não foi possível atualizar o vínculo.");
            return;
        }
        Toast.Success(activate ? "Vínculo ativado." : "Vínculo desativado.");
        await LoadAllAsync();
    }

    async Task DeleteLinkAsync(MethodGatewayResponse link)
    {
        // If the link has no Gateway, the interpolated name is empty, and the prompt still shows
        // the method name.
        if (!await Toast.ConfirmAsync($"Remover o vínculo de {PaymentMethodNames.Full(link.Method)} → {link.Gateway?.Name}?"))
        {
            return;
        }

        var result = await MethodGatewayService.DeleteAsync(link.Id);
        if (!result.Success)
        {
            Toast.Error(result.ErrorMessage ?? "Não foi possível remover o vínculo.");
            return;
        }
        Toast.Success("Vínculo removido.");
        await LoadAllAsync();
    }

    string GetGatewayTypeLabel(GatewayType type)
    {
        // If no descriptor matches, for example after the available list failed to load, the enum
        // member name is used as the label.
        return available.FirstOrDefault(d => d.Type == type)?.Name ?? type.ToString();
    }
}
