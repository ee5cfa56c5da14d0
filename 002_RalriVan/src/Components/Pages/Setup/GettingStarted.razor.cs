/*
 * Renders the store's getting-started checklist at /primeiros-passos, after a role check in
 * OnInitializedAsync, by loading the step list from the setup guide service. BuildRenderTree draws
 * a progress bar and count, then one row per step with a button whose label and action depend on
 * the step's kind and Done flag. The share step is handled in place: it shares the menu link,
 * records the share and reloads the steps so the row re-renders. Every other step navigates to its
 * settings route, and the footer link dismisses the guide and sends the user to the landing route
 * for their roles.
 */
using RalriVan.Components.Shared;
using RalriVan.Services.Auth.Interfaces;
using RalriVan.Services.Menu;
using RalriVan.Services.Setup.Interfaces;
using RalriVan.Utilities;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Syncfusion.Blazor.Buttons;

namespace RalriVan.Components.Pages.Setup;

/// <summary>Checklist de primeiros passos da loja.</summary>
[Route("/primeiros-passos")]
public class GettingStarted : ComponentBase
{
    /// <summary>
    /// Added as a valueless attribute on each built element; the same attribute name is also
    /// written literally inside the raw markup strings, so a change here must be repeated there.
    /// </summary>
    private const string Scope = "b-z85h6cwr8s";

    [Inject] private IMenuLinkService MenuLink { get; set; } = null!;
    [Inject] private NavigationManager Navigation { get; set; } = null!;
    [Inject] private IAuthService AuthService { get; set; } = null!;
    [Inject] private ISetupGuideService SetupGuide { get; set; } = null!;

    /// <summary>
    /// Starts true so the first render, which happens before the async load finishes, shows the
    /// skeleton instead of an empty list.
    /// </summary>
    private bool isLoading = true;
    /// <summary>
    /// An empty array rather than null lets rendering and DoneCount run before the steps arrive.
    /// </summary>
    private IReadOnlyList<SetupStep> steps = Array.Empty<SetupStep>();

    /// <summary>
    /// Recounted on every access, so one render walks the list several times.
    /// </summary>
    private int DoneCount => steps.Count(s => s.Done);

    protected override async Task OnInitializedAsync()
    {
        // When the access check returns false, nothing is loaded and isLoading stays true, so only
        // the skeleton is ever rendered.
        if (!await RoleAccess.EnsureAsync(AuthService, Navigation))
            return;

        steps = await SetupGuide.GetStepsAsync();
        // Cleared only after the steps are assigned, so the list never renders half-loaded.
        isLoading = false;
    }

    // ╔══════════════════╗
    // ║      Layout      ║
    // ╚══════════════════╝

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Sequence numbers are fixed literals tied to their source position; Blazor diffs by them,
        // so they must not be computed or reordered.
        builder.OpenComponent<PageTitle>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(title => title.AddContent(2, "Primeiros passos")));
        builder.CloseComponent();
        builder.AddMarkupContent(3, "\n\n");

        builder.OpenElement(4, "div");
        builder.AddAttribute(5, "class", "pn-page");
        builder.AddAttribute(6, Scope);

        builder.OpenElement(7, "header");
        builder.AddAttribute(8, "class", "pn-head gs-head");
        builder.AddAttribute(9, Scope);
        builder.AddMarkupContent(10, "<h1 b-z85h6cwr8s>Primeiros passos</h1>");
        // The progress block is skipped for an empty list, which also keeps the percentage below
        // from dividing by zero.
        if (steps.Count > 0)
        {
            builder.OpenElement(11, "div");
            builder.AddAttribute(12, "class", "gs-progress");
            builder.AddAttribute(13, "role", "progressbar");
            builder.AddAttribute(14, "aria-valuemin", "0");
            builder.AddAttribute(15, "aria-valuemax", steps.Count);
            builder.AddAttribute(16, "aria-valuenow", DoneCount);
            builder.AddAttribute(17, Scope);

            builder.OpenElement(18, "div");
            builder.AddAttribute(19, "class", "gs-bar");
            builder.AddAttribute(20, Scope);
            builder.OpenElement(21, "span");
            // Integer division truncates: 2 done of 6 gives 200 / 6 = 33%.
            builder.AddAttribute(22, "style", $"width:{DoneCount * 100 / steps.Count}%");
            builder.AddAttribute(23, Scope);
            builder.CloseElement();
            builder.CloseElement();

            builder.AddMarkupContent(24, "\n                ");
            builder.OpenElement(25, "span");
            builder.AddAttribute(26, "class", "gs-count");
            builder.AddAttribute(27, Scope);
            builder.AddContent(28, DoneCount);
            builder.AddContent(29, " de ");
            builder.AddContent(30, steps.Count);
            builder.CloseElement();

            builder.CloseElement();
        }
        builder.CloseElement();

        if (isLoading)
        {
            builder.OpenComponent<PanelSkeleton>(31);
            builder.CloseComponent();
        }
        else
        {
            // An empty step list also shows the completion banner, since 0 done equals 0 steps.
            if (DoneCount == steps.Count)
            {
                builder.AddMarkupContent(32, "<div class=\"gs-done\" b-z85h6cwr8s><span class=\"e-icons e-check\" b-z85h6cwr8s></span>\n                <strong b-z85h6cwr8s>Tudo pronto!</strong></div>");
            }

            builder.OpenElement(33, "section");
            builder.AddAttribute(34, "class", "pn-card");
            builder.AddAttribute(35, Scope);
            builder.OpenElement(36, "div");
            builder.AddAttribute(37, "class", "pn-list");
            builder.AddAttribute(38, Scope);
            // Every iteration reuses the same sequence numbers; the key set below is what tells
            // the rows apart.
            foreach (var step in steps)
            {
                builder.OpenElement(39, "div");
                // A step that is not done yields the class "pn-item gs-item " with a trailing
                // space.
                builder.AddAttribute(40, "class", "pn-item gs-item " + (step.Done ? "done" : null));
                builder.AddAttribute(41, Scope);
                // Rows are keyed by Kind, so each kind should appear at most once; Blazor rejects
                // duplicate keys among siblings.
                builder.SetKey(step.Kind);

                builder.OpenElement(42, "span");
                builder.AddAttribute(43, "class", "gs-check");
                builder.AddAttribute(44, Scope);
                if (step.Done)
                {
                    builder.AddMarkupContent(45, "<span class=\"e-icons e-check\" b-z85h6cwr8s></span>");
                }
                builder.CloseElement();

                builder.AddMarkupContent(46, "\n                        ");
                builder.OpenElement(47, "div");
                builder.AddAttribute(48, "class", "pn-main");
                builder.AddAttribute(49, Scope);
                builder.OpenElement(50, "div");
                builder.AddAttribute(51, "class", "pn-name");
                builder.AddAttribute(52, Scope);
                builder.OpenElement(53, "span");
                builder.AddAttribute(54, Scope);
                builder.AddContent(55, Title(step.Kind));
                builder.CloseElement();
                if (step.Done)
                {
                    builder.AddMarkupContent(56, "<span class=\"pn-tag pn-tag-ok\" b-z85h6cwr8s>Feito</span>");
                }
                builder.CloseElement();
                builder.CloseElement();

                builder.AddMarkupContent(57, "\n                        ");
                builder.OpenElement(58, "div");
                builder.AddAttribute(59, "class", "pn-end");
                builder.AddAttribute(60, Scope);
                builder.OpenComponent<SfButton>(61);
                builder.AddComponentParameter(62, "CssClass", step.Done ? "e-outline e-small" : "e-primary e-small");
                // The foreach variable is fresh per iteration, so each button's lambda opens its
                // own step's kind.
                builder.AddComponentParameter(63, "OnClick",
                    EventCallback.Factory.Create<MouseEventArgs>(this, () => OpenAsync(step.Kind)));
                builder.AddAttribute(64, "ChildContent", (RenderFragment)(label => label.AddContent(65, ActionText(step))));
                builder.CloseComponent();
                builder.CloseElement();

                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(66, "div");
            builder.AddAttribute(67, "class", "gs-foot");
            builder.AddAttribute(68, Scope);
            builder.OpenElement(69, "button");
            builder.AddAttribute(70, "type", "button");
            builder.AddAttribute(71, "class", "pn-link");
            builder.AddAttribute(72, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Dismiss));
            builder.AddAttribute(73, Scope);
            builder.AddContent(74, "Ocultar primeiros passos");
            builder.CloseElement();
            builder.CloseElement();
        }

        builder.CloseElement();
    }

    // ╔══════════════════╗
    // ║    Interações    ║
    // ╚══════════════════╝

    private static string Title(SetupStepKind kind) => kind switch
    {
        SetupStepKind.StoreData    => "Dados da loja",
        SetupStepKind.OpeningHours => "Horário de funcionamento",
        SetupStepKind.Menu         => "Produtos no cardápio",
        SetupStepKind.Delivery     => "Entregas",
        SetupStepKind.Branding     => "Logo da loja",
        _                          => "Compartilhar o cardápio",
    };

    /// <summary>
    /// The share step always reads "Compartilhar", even when done; others read "Ver" when done and
    /// "Configurar" otherwise.
    /// </summary>
    private static string ActionText(SetupStep step)
        => step.Kind == SetupStepKind.ShareMenu ? "Compartilhar" : step.Done ? "Ver" : "Configurar";

    /// <summary>
    /// The default arm covers StoreData, ShareMenu and any other kind, all going to "/setting"; the
    /// Branding tab name is percent-encoded because it has non-ASCII letters.
    /// </summary>
    private static string RouteOf(SetupStepKind kind) => kind switch
    {
        SetupStepKind.OpeningHours => "/setting?aba=Funcionamento",
        SetupStepKind.Menu         => "/cardapio",
        SetupStepKind.Delivery     => "/setting?aba=Entregas",
        SetupStepKind.Branding     => $"/cardapio?aba={Uri.EscapeDataString("Aparência")}",
        _                          => "/setting",
    };

    /// <summary>
    /// Because the callback is created against this component, it re-renders once the task
    /// completes, showing the reloaded steps on the share path.
    /// </summary>
    private async Task OpenAsync(SetupStepKind kind)
    {
        if (kind == SetupStepKind.ShareMenu)
        {
            // Compartilhar é a própria ação: compartilha o link e registra o gesto.
            await MenuLink.ShareAsync();
            // Runs only after ShareAsync completes; if sharing throws, the step is not marked.
            SetupGuide.MarkShared();
            // Reloaded from the service instead of patched locally, so Done reflects whatever
            // MarkShared recorded.
            steps = await SetupGuide.GetStepsAsync();
            return;
        }

        // Every kind other than ShareMenu leaves the page.
        Navigation.NavigateTo(RouteOf(kind));
    }

    private async Task Dismiss()
    {
        // Dismissed before navigating, so the choice is recorded even though the page is left
        // right after.
        SetupGuide.Dismiss();
        // The destination depends on the current user's roles, fetched at click time.
        Navigation.NavigateTo(RoleAccess.LandingRoute(await AuthService.GetRolesAsync()));
    }

}
