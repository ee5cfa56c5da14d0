/*
 * Dead-end page for a signed-in user who has no access role. Its only action logs the user out and
 * returns to /login.
 */
using RalriVan.Components.Layout;
using RalriVan.Services.Auth.Interfaces;
using RalriVan.Services.Notification.Interfaces;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Syncfusion.Blazor.Buttons;
using Syncfusion.Blazor.Popups;

namespace RalriVan.Components.Pages.Auth;

/// <summary>
/// The route is spelled as it stands; links to this page must use "/unathorized".
/// </summary>
[Route("/unathorized")]
public class Unathorized : ComponentBase
{
    [Inject] 
    private NavigationManager Navigation { get; set; } = default!;
    [Inject] 
    private IAuthService AuthService { get; set; } = default!;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "login-wrap");
        builder.AddMarkupContent(2, "<aside class=\"login-brand\"><span class=\"login-wordmark\">degust<span>Aqui</span></span>\r\n        <span class=\"login-tagline\">Ponto de venda</span></aside>\r\n    ");

        builder.OpenElement(3, "main");
        builder.AddAttribute(4, "class", "login-main");
        builder.OpenElement(5, "div");
        builder.AddAttribute(6, "class", "login-card");
        builder.AddMarkupContent(7, "<div class=\"login-head\"><h1 class=\"login-title\">Acesso não liberado</h1>\r\n                <p class=\"login-sub\">Seu usuário não tem um perfil de acesso definido. Fale com o administrador para liberar seu acesso.</p></div>\r\n            ");

        builder.OpenComponent<SfButton>(8);
        builder.AddComponentParameter(9, "CssClass", "e-primary login-submit");
        builder.AddComponentParameter(10, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Logout));
        builder.AddComponentParameter(11, "ChildContent", (RenderFragment)(content => content.AddContent(12, "Sair")));
        builder.CloseComponent();

        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// The logout has to finish before navigating. Otherwise the login page's IsAuthenticatedAsync
    /// check would redirect the user straight back through the role-based landing route.
    /// </summary>
    private async Task Logout()
    {
        await AuthService.LogoutAsync();
        Navigation.NavigateTo("/login", forceLoad: false);
    }
}
