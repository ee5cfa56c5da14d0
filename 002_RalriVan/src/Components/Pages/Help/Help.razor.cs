/*
 * Renders the help page at /ajuda, listing HelpCatalog topics as PanelBlocks, each with a video
 * button, a button that navigates to the topic's screen, and its steps. Every input event updates
 * _search, which filters VisibleTopics by topic title and step title or text and shows every
 * listed panel open. With no search, only panels whose Id is in _expanded are open. A change in
 * the topico query value resets _expanded to that one topic, and the user's toggles then add or
 * remove ids. RoleAccess is awaited during initialization.
 */
using RalriVan.Components.Shared;
using RalriVan.Services.Auth.Interfaces;
using RalriVan.Utilities;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Syncfusion.Blazor.Buttons;

namespace RalriVan.Components.Pages.Help;

/// <summary>Central de ajuda pesquisavel por topicos.</summary>
[Route("/ajuda")]
public class Help : ComponentBase
{
    private const string CssScope = "b-7ua80bmf0v";

    /// <summary>
    /// Ids of the panels the user has opened. They are only consulted while no search is active,
    /// but toggles made during a search still change this set.
    /// </summary>
    private readonly HashSet<string> _expanded = [];

    private string _search;
    /// <summary>
    /// The last Topico value acted on, so that OnParametersSet resets expansion only when the query
    /// value changes and not on every parameter pass.
    /// </summary>
    private string _appliedTopic;

    [Inject] private NavigationManager Navigation { get; set; }
    [Inject] private IAuthService AuthService { get; set; }

    /// <summary>Topico aberto por link (/ajuda?topico=id).</summary>
    [SupplyParameterFromQuery(Name = "topico")]
    public string Topico { get; set; }

    /// <summary>
    /// A search of only whitespace counts as no search, so all topics show in their stored
    /// collapsed state.
    /// </summary>
    private bool Searching => !string.IsNullOrWhiteSpace(_search);

    /// <summary>
    /// A new list is built on every access; BuildRenderTree reads it once into a local.
    /// </summary>
    private List<HelpTopic> VisibleTopics => Searching
        ? [.. HelpCatalog.Topics.Where(Matches)]
        : [.. HelpCatalog.Topics];

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageTitle>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(title => title.AddContent(2, "Central de ajuda")));
        builder.CloseComponent();
        builder.AddMarkupContent(3, "\n\n");

        builder.OpenElement(4, "div");
        builder.AddAttribute(5, "class", "pn-page");
        builder.AddAttribute(6, CssScope);
        builder.AddMarkupContent(7, "<header class=\"pn-head\" b-7ua80bmf0v><h1 b-7ua80bmf0v>Central de ajuda</h1></header>\n\n    ");

        builder.OpenElement(8, "div");
        builder.AddAttribute(9, "class", "pn-toolbar");
        builder.AddAttribute(10, CssScope);
        builder.OpenElement(11, "div");
        builder.AddAttribute(12, "class", "pn-toolbar-row");
        builder.AddAttribute(13, CssScope);
        builder.OpenElement(14, "label");
        builder.AddAttribute(15, "class", "pn-search");
        builder.AddAttribute(16, CssScope);
        builder.AddMarkupContent(17, "<span class=\"e-icons e-search\" b-7ua80bmf0v></span>\n                ");
        builder.OpenElement(18, "input");
        builder.AddAttribute(19, "type", "search");
        builder.AddAttribute(20, "placeholder", "Buscar na ajuda");
        builder.AddAttribute(21, "value", _search);
        builder.AddAttribute(22, "oninput",
            EventCallback.Factory.Create<ChangeEventArgs>(this, e => _search = e.Value?.ToString()));
        builder.AddAttribute(23, CssScope);
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();

        var topics = VisibleTopics;
        // Shown when the search matches no topic, and also when the catalog itself has no topics.
        if (topics.Count == 0)
        {
            builder.AddMarkupContent(24, "<div class=\"pn-empty\" b-7ua80bmf0v><p b-7ua80bmf0v>Nada encontrado.</p></div>");
        }

        foreach (var topic in topics)
        {
            builder.OpenComponent<PanelBlock>(25);
            builder.AddComponentParameter(26, "Title", topic.Title);
            builder.AddComponentParameter(27, "Count", topic.Steps.Count);
            builder.AddComponentParameter(28, "Collapsed", IsCollapsed(topic));
            builder.AddComponentParameter(29, "CollapsedChanged",
                EventCallback.Factory.Create<bool>(this, collapsed => SetCollapsed(topic, collapsed)));
            builder.AddAttribute(30, "Actions", (RenderFragment)(actions =>
            {
                actions.OpenComponent<HelpVideoButton>(31);
                actions.AddComponentParameter(32, "Url", topic.VideoUrl);
                actions.CloseComponent();
                actions.AddMarkupContent(33, "\n                ");
                actions.OpenComponent<SfButton>(34);
                actions.AddComponentParameter(35, "CssClass", "e-outline pn-action");
                actions.AddComponentParameter(36, "OnClick",
                    EventCallback.Factory.Create<MouseEventArgs>(this, () => Navigation.NavigateTo(topic.Route)));
                actions.AddAttribute(37, "ChildContent", (RenderFragment)(label => label.AddContent(38, "Abrir tela")));
                actions.CloseComponent();
            }));
            builder.AddAttribute(39, "ChildContent", (RenderFragment)(body =>
            {
                body.OpenElement(40, "div");
                body.AddAttribute(41, "class", "hl-body");
                body.AddAttribute(42, CssScope);
                body.OpenComponent<HelpSteps>(43);
                body.AddComponentParameter(44, "Topic", topic);
                body.CloseComponent();
                body.CloseElement();
            }));
            builder.CloseComponent();
        }

        builder.CloseElement();
    }

    protected override async Task OnInitializedAsync()
    {
        await RoleAccess.EnsureAsync(AuthService, Navigation);
    }

    protected override void OnParametersSet()
    {
        // With no query value on the first pass, both are null and nothing happens. Going from
        // ?topico=a to ?topico=b clears all expansions and opens only b, and removing the query
        // closes every panel.
        if (Topico == _appliedTopic) return;

        _appliedTopic = Topico;
        _expanded.Clear();

        var topic = HelpCatalog.Find(Topico);
        // When Find returns null, no panel is expanded.
        if (topic is not null) _expanded.Add(topic.Id);
    }

    private bool Matches(HelpTopic topic)
    {
        // Only called while Searching, so _search is not null here. Trimming makes "  pix " search
        // for "pix"; case handling is left to TextSearch.
        var term = _search.Trim();
        return TextSearch.Contains(topic.Title, term)
               || topic.Steps.Any(s => TextSearch.Contains(s.Title, term)
                                       || TextSearch.Contains(s.Text, term));
    }

    /// <summary>
    /// For example, while "x" is searched every listed panel is open; with an empty search and
    /// _expanded holding "a", only topic a is open.
    /// </summary>
    private bool IsCollapsed(HelpTopic topic) => !Searching && !_expanded.Contains(topic.Id);

    private void SetCollapsed(HelpTopic topic, bool collapsed)
    {
        // The HashSet ignores duplicate adds and removes of absent ids, so repeated toggle events
        // leave the set consistent.
        if (collapsed) _expanded.Remove(topic.Id);
        else _expanded.Add(topic.Id);
    }
}
