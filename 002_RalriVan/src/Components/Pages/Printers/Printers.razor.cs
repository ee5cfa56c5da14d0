/*
 * Serves the /printers route and shows the PrinterSettings component only after
 * RoleAccess.EnsureAsync, given the auth service, the navigation manager and the roles "Waiter"
 * and "Chef", returns true; otherwise only the empty page wrapper is rendered.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using RalriVan.Components.Shared;
using RalriVan.Services.Auth.Interfaces;
using RalriVan.Utilities;

namespace RalriVan.Components.Pages.Printers;

[Route("/printers")]
public class Printers : ComponentBase
{
    private const string CssScope = "b-qd5zn2dr5r";

    /// <summary>
    /// Starts false, so any render that happens before the async check completes shows the wrapper
    /// without the settings.
    /// </summary>
    private bool allowed;
    [Inject] NavigationManager Navigation { get; set; } = null!;
    [Inject] IAuthService AuthService { get; set; } = null!;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "printers-page");
        builder.AddAttribute(2, CssScope);
        if (allowed)
        {
            builder.OpenComponent<PrinterSettings>(3);
            builder.CloseComponent();
        }
        builder.CloseElement();
    }

    protected override async Task OnInitializedAsync()
    {
        allowed = await RoleAccess.EnsureAsync(AuthService, Navigation, "Waiter", "Chef");
    }
}
