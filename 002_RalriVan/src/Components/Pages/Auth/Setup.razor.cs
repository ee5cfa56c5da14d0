/*
 * Lets the operator enter the store code. While typing, the page previews the address that
 * IServerEndpoint.Normalize derives from it. Save rejects blank input, hands the text to
 * Endpoint.Save and goes to /login, which checks the configuration again on load. When an endpoint
 * is already stored, the saved base URL is prefilled and a link to clear it is offered. A separate
 * button opens a WhatsApp chat with a prefilled signup message, and falls back to the system
 * browser when the link cannot be launched.
 */
using System.Linq.Expressions;
using System.Net.Http;
using System.Net.Http.Json;
using RalriVan.Services.Connection;
using RalriVan.Services.Notification.Interfaces;
using RalriVan.Utilities;
using Microsoft.Maui.ApplicationModel;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Syncfusion.Blazor.Buttons;
using Syncfusion.Blazor.Inputs;

namespace RalriVan.Components.Pages.Auth;

/// <summary>
/// Primeiro uso: o operador informa o código da loja; o endereço do servidor fica armazenado
/// localmente para as próximas requisições.
/// </summary>
[Route("/setup")]
public class Setup : ComponentBase
{
    #region Inject

    [Inject]
    private NavigationManager Navigation { get; set; } = default!;

    [Inject]
    private IToastService Toast { get; set; } = default!;

    [Inject]
    private IServerEndpoint Endpoint { get; set; } = default!;

    #endregion

    #region Properties

    /// <summary>
    /// Both constants are used only by OpenSignupWhatsApp to build the wa.me link.
    /// </summary>
    private const string SignupWhatsAppNumber = "5500000000000";
    private const string SignupMessage = "Olá! Baixei o RalriVan e quero usar no meu restaurante.";

    /// <summary>
    /// Holds the text exactly as typed; only the preview passes it through Normalize.
    /// </summary>
    private string address = string.Empty;

    #endregion

    #region Render

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "login-wrap");
        builder.AddMarkupContent(2, "<aside class=\"login-brand\"><span class=\"login-wordmark\">degust<span>Aqui</span></span>\n        <span class=\"login-tagline\">Ponto de venda</span></aside>\n    ");

        builder.OpenElement(3, "main");
        builder.AddAttribute(4, "class", "login-main");
        builder.OpenElement(5, "div");
        builder.AddAttribute(6, "class", "login-card");
        builder.AddMarkupContent(7, "<div class=\"login-head\"><h1 class=\"login-title\">Primeiro acesso</h1></div>\n\n            ");

        // Código da loja
        builder.OpenElement(8, "div");
        builder.AddAttribute(9, "class", "login-field");
        builder.AddMarkupContent(10, "<label for=\"address\">Código da loja</label>\n                ");
        builder.OpenComponent<SfTextBox>(11);
        builder.AddComponentParameter(12, "ID", "address");
        builder.AddComponentParameter(13, "Value", address);
        builder.AddComponentParameter(14, "ValueChanged", EventCallback.Factory.Create<string>(this, value => { address = value; }));
        builder.AddComponentParameter(15, "ValueExpression", (Expression<Func<string>>)(() => address));
        builder.CloseComponent();
        // The preview is recomputed on every render and hidden while the box is blank.
        if (!string.IsNullOrWhiteSpace(address))
        {
            builder.OpenElement(16, "small");
            builder.AddContent(17, "Vai conectar em: ");
            builder.OpenElement(18, "strong");
            builder.AddContent(19, Endpoint.Normalize(address));
            builder.CloseElement();
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.AddMarkupContent(20, "\n\n            ");

        // Conectar
        builder.OpenComponent<SfButton>(21);
        builder.AddComponentParameter(22, "CssClass", "e-primary login-submit");
        builder.AddComponentParameter(23, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Save));
        builder.AddComponentParameter(24, "ChildContent", (RenderFragment)(content => content.AddContent(25, "Conectar")));
        builder.CloseComponent();
        builder.AddMarkupContent(26, "\n\n            ");

        // Cadastro pelo WhatsApp
        builder.OpenElement(27, "button");
        builder.AddAttribute(28, "type", "button");
        builder.AddAttribute(29, "class", "login-secondary");
        builder.AddAttribute(30, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OpenSignupWhatsApp));
        builder.AddMarkupContent(31, "Não tenho cadastro");
        builder.CloseElement();

        // The clear link is shown only when an endpoint is already stored.
        if (Endpoint.IsConfigured)
        {
            builder.OpenElement(32, "a");
            builder.AddAttribute(33, "class", "login-link");
            builder.AddAttribute(34, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ClearServer));
            builder.AddContent(35, "Limpar e trocar de loja");
            builder.CloseElement();
        }

        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
    }

    #endregion

    #region Methods

    protected override void OnInitialized()
    {
        // Reabrindo a tela com servidor já configurado (ex: reconfigurar), mostra o que está salvo.
        if (Endpoint.IsConfigured)
        {
            // When the page is reopened to reconfigure, the stored base URL is placed in the box,
            // so it both previews and can be saved again as is.
            address = Endpoint.BaseUrl ?? string.Empty;
        }
    }

    private void Save()
    {
        // Blank or whitespace-only input is refused before anything is stored or any navigation
        // happens.
        if (string.IsNullOrWhiteSpace(address))
        {
            Toast.Warning("Informe o endereço do servidor.");
            return;
        }

        // The raw typed text is passed here. The page then navigates to /login, whose
        // OnInitializedAsync sends the user back to /setup if the endpoint is still not
        // configured.
        Endpoint.Save(address);
        Toast.Success("Servidor configurado.");
        Navigation.NavigateTo("/login");
    }

    /// <summary>Limpa o servidor gravado e volta ao estado de "Primeiro acesso" (trocar de loja).</summary>
    private void ClearServer()
    {
        Endpoint.Clear();
        // Emptying the box also hides the preview line on the next render.
        address = string.Empty;
        Toast.Info("Servidor removido. Informe o código da nova loja.");
    }

    private async Task OpenSignupWhatsApp()
    {
        // EscapeDataString percent-encodes the message so its spaces and accented letters are
        // valid in the text query parameter.
        var uri = new Uri($"https://wa.me/{SignupWhatsAppNumber}?text={Uri.EscapeDataString(SignupMessage)}");

        try
        {
            // The launcher call runs on the main thread. When TryOpenAsync reports that no app
            // opened the link, the same URI is opened in the system browser.
            var opened = await MainThread.InvokeOnMainThreadAsync(
                () => Launcher.Default.TryOpenAsync(uri));

            if (!opened)
                await MainThread.InvokeOnMainThreadAsync(
                    () => Browser.Default.OpenAsync(uri, BrowserLaunchMode.SystemPreferred));
        }
        catch (Exception ex)
        {
            // Any failure from either launch attempt becomes an error toast instead of escaping
            // the click handler.
            Toast.Error($"Não foi possível abrir o WhatsApp. {ErrorText.Of(ex)}");
        }
    }

    #endregion
}
