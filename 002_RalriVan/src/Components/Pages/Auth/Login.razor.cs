/*
 * Decides where a user goes on app start and handles the sign-in form. OnInitializedAsync runs its
 * checks in order. With no server configured it sends the user to /setup. An already authenticated
 * user goes to the landing route for their roles. If the server does not answer the reachability
 * probe, the form is shown only when an offline credential is stored, and otherwise the user is
 * sent back to /setup. When the server answers, the store name and logo are loaded before the form
 * appears. HandleLogin sends the credentials through IAuthService, and the isLoading and
 * isSubmitting flags decide what BuildRenderTree draws.
 */
using System.Linq.Expressions;
using System.Net.Http;
using System.Net.Http.Json;
using System.Net.NetworkInformation;
using RalriVan.Models;
using RalriVan.Services.Auth.Interfaces;
using RalriVan.Services.Connection;
using RalriVan.Services.Config.Interfaces;
using RalriVan.Services.Notification.Interfaces;
using RalriVan.Services.Offline;
using RalriVan.Shared.Models.Auth;
using RalriVan.Shared.Rules;
using RalriVan.Utilities;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Networking;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Syncfusion.Blazor.Buttons;
using Syncfusion.Blazor.Inputs;
using Syncfusion.Blazor.Spinner;

namespace RalriVan.Components.Pages.Auth;

/// <summary>
/// Both the app root and /login open this page, so every launch passes through the routing checks
/// in OnInitializedAsync.
/// </summary>
[Route("/")]
[Route("/login")]
public class Login : ComponentBase
{
    #region Inject
    [Inject] 
    private IOfflineCredentialStore OfflineCreds { get; set; } = default!;
    [Inject]  
    private IHttpClientFactory HttpFactory { get; set; } = default!;
    [Inject] 
    private ICompanyService CompanyService { get; set; } = default!;
    [Inject] 
    private IServerEndpoint Endpoint { get; set; } = default!;
    [Inject] 
    private IToastService Toast { get; set; } = default!;
    [Inject] 
    private NavigationManager Navigation { get; set; } = default!;
    [Inject] 
    private IAuthService AuthService { get; set; } = default!;
    #endregion
    
    #region Properties
    /// <summary>
    /// Bound two-way to the user name text box through the ValueChanged and ValueExpression pair in
    /// BuildRenderTree.
    /// </summary>
    private string username = string.Empty;
    private string password = string.Empty;
    /// <summary>
    /// While true, both text boxes are disabled, the submit button is disabled and its label reads
    /// "Entrando...". The finally block in HandleLogin resets it.
    /// </summary>
    private bool isSubmitting = false;
    /// <summary>
    /// Starts true so only the spinner renders until OnInitializedAsync reaches one of its
    /// isLoading = false lines. On the paths that navigate away it is never cleared.
    /// </summary>
    private bool isLoading = true;
    /// <summary>
    /// Filled by LoadCompanyAsync. It stays null when the server is unreachable or the store lookup
    /// throws, and the title then falls back to "Entrar".
    /// </summary>
    private string? companyName;
    private string? logoUrl;
    /// <summary>
    /// Kept in step with showPassword by TogglePassword and passed as the Type of the password box.
    /// </summary>
    private InputType passwordType = InputType.Password;
    private bool showPassword = false;
    
    /// <summary>Logo absoluta (URL do servidor) ou null se não houver/for inválida.</summary>
    private string? LogoSrc
    {
        get
        {
            if (string.IsNullOrWhiteSpace(logoUrl)) return null;
            if (UrlRules.IsAbsoluteHttp(logoUrl)) return logoUrl;
            // caminho relativo no servidor → prefixa a base do endpoint
            return Endpoint.BaseUrl?.TrimEnd('/') + (logoUrl.StartsWith('/') ? "" : "/") + logoUrl;
        }
    }
    #endregion

    #region Render

    /// <summary>
    /// The sequence numbers are fixed per source position and are not reused across the two
    /// branches, so Blazor's diff can tell the spinner and the card apart.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "login-wrap");
        builder.AddMarkupContent(2, "<aside class=\"login-brand\"><span class=\"login-wordmark\">degust<span>Aqui</span></span>\n        <span class=\"login-tagline\">Ponto de venda</span></aside>\n    ");

        builder.OpenElement(3, "main");
        builder.AddAttribute(4, "class", "login-main");

        if (isLoading)
        {
            builder.OpenComponent<SfSpinner>(5);
            builder.AddComponentParameter(6, "Visible", true);
            builder.AddComponentParameter(7, "Size", "48");
            builder.CloseComponent();
        }
        else
        {
            builder.OpenElement(8, "div");
            builder.AddAttribute(9, "class", "login-card");
            // The key handler sits on the whole card, so pressing Enter in either field submits
            // through OnKeyUp.
            builder.AddAttribute(10, "onkeyup", EventCallback.Factory.Create<KeyboardEventArgs>(this, OnKeyUp));

            // Cabeçalho: logo (se houver) e nome da empresa
            builder.OpenElement(11, "div");
            builder.AddAttribute(12, "class", "login-head");
            // LogoSrc is recomputed on every read. The img element is omitted when there is no
            // logo URL.
            if (!string.IsNullOrWhiteSpace(LogoSrc))
            {
                builder.OpenElement(13, "img");
                builder.AddAttribute(14, "class", "login-logo");
                builder.AddAttribute(15, "src", LogoSrc);
                builder.AddAttribute(16, "alt", "Logo");
                builder.CloseElement();
            }
            builder.OpenElement(17, "h1");
            builder.AddAttribute(18, "class", "login-title");
            builder.AddContent(19, string.IsNullOrWhiteSpace(companyName) ? "Entrar" : companyName);
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(20, "\n\n            ");

            // Usuário
            builder.OpenElement(21, "div");
            builder.AddAttribute(22, "class", "login-field");
            builder.AddMarkupContent(23, "<label>Usuário</label>\n                ");
            builder.OpenComponent<SfTextBox>(24);
            builder.AddComponentParameter(25, "Enabled", !isSubmitting);
            builder.AddComponentParameter(26, "Value", username);
            // These two parameters together reproduce @bind-Value: ValueChanged writes typed text
            // back into the field, and ValueExpression identifies the bound member.
            builder.AddComponentParameter(27, "ValueChanged", EventCallback.Factory.Create<string>(this, value => { username = value; }));
            builder.AddComponentParameter(28, "ValueExpression", (Expression<Func<string>>)(() => username));
            builder.CloseComponent();
            builder.CloseElement();
            builder.AddMarkupContent(29, "\n\n            ");

            // Senha
            builder.OpenElement(30, "div");
            builder.AddAttribute(31, "class", "login-field");
            builder.AddMarkupContent(32, "<label>Senha</label>\n                ");
            builder.OpenElement(33, "div");
            builder.AddAttribute(34, "class", "login-pass");
            builder.OpenComponent<SfTextBox>(35);
            builder.AddComponentParameter(36, "Type", passwordType);
            builder.AddComponentParameter(37, "Enabled", !isSubmitting);
            builder.AddComponentParameter(38, "Value", password);
            builder.AddComponentParameter(39, "ValueChanged", EventCallback.Factory.Create<string>(this, value => { password = value; }));
            builder.AddComponentParameter(40, "ValueExpression", (Expression<Func<string>>)(() => password));
            builder.CloseComponent();
            builder.AddMarkupContent(41, "\n                    ");
            builder.OpenElement(42, "button");
            builder.AddAttribute(43, "type", "button");
            builder.AddAttribute(44, "class", "login-pass-eye");
            builder.AddAttribute(45, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, TogglePassword));
            // A tabindex of -1 keeps the eye button out of the tab order, so Tab moves from the
            // password box toward the submit button.
            builder.AddAttribute(46, "tabindex", "-1");
            builder.AddAttribute(47, "aria-label", "Mostrar ou ocultar senha");
            // The icon shown depends on showPassword; the button only toggles that flag and the
            // input type.
            if (showPassword)
            {
                builder.AddMarkupContent(48, "<svg width=\"20\" height=\"20\" viewBox=\"0 0 24 24\" fill=\"currentColor\"><path d=\"M12 7a5 5 0 015 5c0 .65-.13 1.26-.36 1.83l2.92 2.92A11.8 11.8 0 0023 12c-1.7-4.39-6-7.5-11-7.5-1.4 0-2.73.25-3.98.7l2.16 2.16C10.74 7.13 11.35 7 12 7zM2 4.27l2.28 2.28.46.46A11.8 11.8 0 001 12c1.73 4.39 6 7.5 11 7.5 1.55 0 3.03-.3 4.38-.84l.42.42L19.730 22 21 20.73 3.27 3 2 4.27zM7.53 9.8l1.55 1.55c-.05.21-.08.43-.08.65a3 3 0 003 3c.22 0 .44-.03.65-.08l1.55 1.55c-.67.33-1.41.53-2.2.53a5 5 0 01-5-5c0-.79.2-1.53.53-2.2z\"></path></svg>");
            }
            else
            {
                builder.AddMarkupContent(49, "<svg width=\"20\" height=\"20\" viewBox=\"0 0 24 24\" fill=\"currentColor\"><path d=\"M12 4.5C7 4.5 2.7 7.6 1 12c1.7 4.4 6 7.5 11 7.5s9.3-3.1 11-7.5C21.3 7.6 17 4.5 12 4.5zm0 12.5a5 5 0 110-10 5 5 0 010 10zm0-8a3 3 0 100 6 3 3 0 000-6z\"></path></svg>");
            }
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(50, "\n\n            ");

            // Botão de entrar
            builder.OpenComponent<SfButton>(51);
            builder.AddComponentParameter(52, "CssClass", "e-primary login-submit");
            builder.AddComponentParameter(53, "Disabled", isSubmitting);
            builder.AddComponentParameter(54, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleLogin));
            builder.AddComponentParameter(55, "ChildContent", (RenderFragment)(content =>
                content.AddContent(56, isSubmitting ? "Entrando..." : "Entrar")));
            builder.CloseComponent();
            builder.AddMarkupContent(57, "\n\n            ");

            // Rodapé: servidor atual e atalho para configuração
            builder.OpenElement(58, "div");
            builder.AddAttribute(59, "class", "login-foot");
            builder.OpenElement(60, "span");
            builder.AddContent(61, "Servidor: ");
            // Shows the raw configured base URL, or a placeholder text when none is stored.
            builder.AddContent(62, Endpoint.BaseUrl ?? "não configurado");
            builder.CloseElement();
            builder.AddMarkupContent(63, "\n                ");
            builder.OpenElement(64, "a");
            builder.AddAttribute(65, "class", "login-link");
            builder.AddAttribute(66, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, GoToSetup));
            builder.AddContent(67, "Configurar servidor");
            builder.CloseElement();
            builder.CloseElement();

            builder.CloseElement();
        }

        builder.CloseElement();
        builder.CloseElement();
    }

    #endregion

    #region Methods
    
    protected override async Task OnInitializedAsync()
    {
        // The order matters: without a configured endpoint, neither the auth check nor the health
        // probe has a server to talk to.
        if (!Endpoint.IsConfigured)
        {
            Navigation.NavigateTo("/setup", forceLoad: false);
            return;
        }

        if (await AuthService.IsAuthenticatedAsync())
        {
            var roles = await AuthService.GetRolesAsync();
            // The same role-based landing route is used after a fresh login in HandleLogin.
            Navigation.NavigateTo(RoleAccess.LandingRoute(roles), forceLoad: false);
            return;
        }

        var reachable = await IsServerReachableAsync();
        if (!reachable)
        {
            // Showing the form without a reachable server relies on a stored offline credential.
            // Without one, the user is warned and sent to reconfigure the store code.
            if (await OfflineCreds.HasCredentialAsync())
            {
                isLoading = false;   // mostra o form; login captura pelo fallback offline
                return;
            }
            Toast.Warning("Não foi possível conectar ao servidor. Verifique o código da loja.");
            Navigation.NavigateTo("/setup", forceLoad: false);
            return;
        }

        // The store is only queried after the probe succeeds.
        await LoadCompanyAsync();
        isLoading = false;
    }

    private async Task LoadCompanyAsync()
    {
        try
        {
            var store = await CompanyService.GetStoreAsync();
            // TradeName wins over Name when present, and the result is trimmed. A null store
            // leaves both companyName and logoUrl null.
            companyName = (store?.TradeName ?? store?.Name)?.Trim();
            logoUrl = store?.LogoUrl;
        }
        catch { /* fallback: empresa não exibida */ }
    }

    /// <summary>
    /// Testa se algum endpoint da API responde, e tenta algumas vezes para cobrir o arranque da rede
    /// no Android (emulador QEMU / Wi-Fi ainda conectando). Qualquer resposta HTTP (mesmo 401) conta
    /// como acessível — não é um teste de senha, só de conectividade. Os retries só acontecem ao falhar.
    /// </summary>
    private async Task<bool> IsServerReachableAsync()
    {
        // Removing the trailing slash lets the "/healthz" path join with exactly one slash.
        var baseUrl = Endpoint.BaseUrl?.TrimEnd('/');
        if (string.IsNullOrWhiteSpace(baseUrl)) return false;

        const int attempts = 3;
        // With 3 attempts, a 4 s timeout and a 600 ms pause between failures, the worst case is
        // about 3×4 + 2×0.6 = 13.2 s before giving up.
        for (var i = 1; i <= attempts; i++)
        {
            try
            {
                // A new client is created and disposed on each attempt. The timeout is set before
                // the request is sent.
                using var client = HttpFactory.CreateClient();
                client.Timeout = TimeSpan.FromSeconds(4);
                // The response is disposed at once; only the fact that it arrived matters.
                using var _ = await client.GetAsync($"{baseUrl}/healthz");
                return true; // qualquer resposta HTTP = servidor alcançável
            }
            catch
            {
                // On the last failure the method returns false immediately instead of waiting
                // again.
                if (i == attempts) return false;
                await Task.Delay(600);
            }
        }
        return false;
    }

    private void TogglePassword()
    {
        showPassword = !showPassword;
        passwordType = showPassword ? InputType.Text : InputType.Password;
    }

    private async Task OnKeyUp(KeyboardEventArgs e)
    {
        // Both the main Enter key and the numeric keypad Enter key submit, through the same
        // validation in HandleLogin.
        if (e.Key is "Enter" || e.Key is "NumpadEnter")
            await HandleLogin();
    }

    private void GoToSetup() => Navigation.NavigateTo("/setup", forceLoad: false);

    private async Task HandleLogin()
    {
        // Validation happens before isSubmitting is set, so a blank field never disables the form.
        if (string.IsNullOrWhiteSpace(username) || string.IsNullOrWhiteSpace(password))
        {
            Toast.Warning("Informe usuário e senha.");
            return;
        }

        // Everything after this point is wrapped in try/finally, so every early return and any
        // exception from LoginAsync re-enables the form.
        isSubmitting = true;
        try
        {
            LoginRequest request = new(username, password);
            var result = await AuthService.LoginAsync(request);

            if (!result.Success)
            {
                Toast.Error(result.ErrorMessage ?? "Não foi possível concluir a operação.");
                return;
            }

            // A missing Data payload becomes an empty list and is handled like a user with no
            // roles.
            var roles = result.Data?.Roles ?? [];

            // Papel é obrigatório para o frontend decidir o acesso (ver RoleAccess).
            if (roles.Count == 0)
            {
                // The session just opened is logged out, so a role-less login is not left
                // authenticated. Otherwise the next visit to this page would route it through
                // LandingRoute.
                await AuthService.LogoutAsync();
                Toast.Error("Seu usuário não tem um papel atribuído. Contate o administrador.");
                return;
            }

            Navigation.NavigateTo(RoleAccess.LandingRoute(roles), forceLoad: false);
        }
        finally
        {
            isSubmitting = false;
        }
    }
    #endregion
}
