using RalriVan.Services.Notification.Interfaces;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Maui.ApplicationModel;

namespace RalriVan.Components.Shared;

/// <summary>
/// Botão "Assistir vídeo", junto do título do cadastro de cada tema. Abre o vídeo
/// no navegador do sistema; sem <see cref="Url" /> o botão não aparece.
/// </summary>
public class HelpVideoButton : ComponentBase
{
    [Parameter]
    public string? Url { get; set; }

    [Inject]
    private IToastService Toast { get; set; } = null!;

    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
    {
        // An empty string still renders the button. Only null hides it.
        if (Url is not null)
        {
            __builder.OpenComponent<Syncfusion.Blazor.Buttons.SfButton>(0);
            __builder.AddComponentParameter(1, "CssClass", "e-outline pn-action");
            __builder.AddComponentParameter(2, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OpenAsync));
            __builder.AddComponentParameter(3, "ChildContent", (RenderFragment)(content => content.AddContent(4, "Assistir vídeo")));
            __builder.CloseComponent();
        }
    }

    private async Task OpenAsync()
    {
        // Opening failures (no browser, invalid URL) become a toast instead of bubbling up the
        // click handler.
        try
        {
            // O app é nativo: um <a href> nele tentaria navegar a WebView do próprio app.
            await Browser.Default.OpenAsync(Url!, BrowserLaunchMode.SystemPreferred);
        }
        catch
        {
            Toast.Error("Não foi possível abrir o vídeo.");
        }
    }
}
