/*
 * Button that switches between light and dark themes through a browser-side script and shows an
 * icon for the current theme. Each theme it reads or sets is also passed to `NativeTheme.Set`.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;

namespace RalriVan.Components.Shared;

public class ThemeToggle : ComponentBase
{
    [Inject] private IJSRuntime JS { get; set; } = default!;

    private bool isDark;

    /// <summary>
    /// The theme is read after the first render, when JS interop is available. The button first
    /// renders with isDark false, so StateHasChanged redraws the icon once the stored theme is
    /// known.
    /// </summary>
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (firstRender)
        {
            var theme = await JS.InvokeAsync<string>("degustTheme.get");
            isDark = theme == "dark";
            Utilities.NativeTheme.Set(theme);
            StateHasChanged();
        }
    }

    /// <summary>
    /// No StateHasChanged is needed here, because the click event callback re-renders the component
    /// after this handler completes.
    /// </summary>
    private async Task ToggleAsync()
    {
        var theme = await JS.InvokeAsync<string>("degustTheme.toggle");
        isDark = theme == "dark";
        Utilities.NativeTheme.Set(theme);
    }

    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
    {
        __builder.OpenElement(0, "button");
        __builder.AddAttribute(1, "class", "cg-theme-toggle");
        __builder.AddAttribute(2, "type", "button");
        __builder.AddAttribute(3, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, ToggleAsync));
        __builder.AddAttribute(4, "title", "Alternar tema claro/escuro");
        __builder.OpenElement(5, "span");
        // The dark theme shows the e-brightness icon; any other theme value shows e-contrast.
        __builder.AddAttribute(6, "class", "e-icons " + (isDark ? "e-brightness" : "e-contrast"));
        __builder.AddAttribute(7, "aria-hidden", "true");
        __builder.CloseElement();
        __builder.CloseElement();
    }
}
