/*
 * Renders a store page with a review score summary, a paged list of reviews filtered by period,
 * and a modal dialog where one review is inspected and answered. The whole tree is built by hand
 * in BuildRenderTree and its Render helpers, from fields that the async handlers change. LoadAsync
 * fills reviewPage or loadError, OpenAsync and FindAsync set selected and answer and raise
 * detailVisible, and AnswerAsync posts the answer and then reloads the current page. LoadAsync,
 * FindAsync and AnswerAsync set the shared isBusy flag while they wait, which disables the inputs
 * and buttons on the next render.
 */
using RalriVan.Models;
using RalriVan.Components.Shared;
using RalriVan.Services.IFood.Interfaces;
using RalriVan.Services.Offline;
using RalriVan.Services.Notification.Interfaces;
using RalriVan.Shared.Models.IFood;
using RalriVan.Shared.Rules;
using RalriVan.Utilities;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Syncfusion.Blazor.Buttons;
using Syncfusion.Blazor.DropDowns;
using Syncfusion.Blazor.Inputs;
using Syncfusion.Blazor.Popups;
using Syncfusion.Blazor.Spinner;

namespace RalriVan.Components.Pages.IFood;

public class IFoodReviews : ComponentBase
{
    /// <summary>
    /// One entry of the period dropdown: Days is the bound value and Text is the label. The field
    /// settings refer to both names as strings, so renaming either property means changing those
    /// strings too.
    /// </summary>
    private sealed record PeriodOption(int Days, string Text);

    /// <summary>
    /// Added with no value to every rendered element so the component's isolated styles match it;
    /// an element rendered without it loses those styles.
    /// </summary>
    private const string CssScope = "b-u3qjko5chx";
    /// <summary>
    /// Target of both policy links, each opened in a new tab.
    /// </summary>
    private const string PolicyUrl = "https://portal.ifood.com.br/evaluation-policies";

    /// <summary>
    /// Fixed choices for the period dropdown; the days field starts at 7, the value of the first
    /// entry.
    /// </summary>
    private static readonly List<PeriodOption> periods = new()
    {
        new PeriodOption(7, "Últimos 7 dias"),
        new PeriodOption(30, "Últimos 30 dias"),
        new PeriodOption(90, "Últimos 90 dias")
    };

    /// <summary>
    /// Review id typed in the search box; FindAsync trims it before the lookup, and blank text
    /// disables the search button.
    /// </summary>
    private string searchId = string.Empty;
    /// <summary>
    /// Page size sent with every list request; the numeric box keeps it at 1 or more.
    /// </summary>
    private int pageSize = 20;
    /// <summary>
    /// Period length in days, bound to the dropdown; LoadAsync turns it into the Since bound of the
    /// filter.
    /// </summary>
    private int days = 7;
    /// <summary>
    /// Filled once in OnInitializedAsync; it stays null when offline or when that call fails, and
    /// then the stats show dashes.
    /// </summary>
    private IFoodReviewSummaryResponse? summary;
    /// <summary>
    /// Current page of reviews; while it is null and there is no error, RenderList shows a spinner.
    /// </summary>
    private IFoodReviewPageResponse? reviewPage;
    /// <summary>
    /// Review shown in the dialog; OpenAsync replaces it with a freshly fetched copy, and
    /// AnswerAsync replaces it with the server's result.
    /// </summary>
    private IFoodReviewResponse? selected;
    /// <summary>
    /// Draft answer, updated on each keystroke and prefilled with the store's latest reply when a
    /// review opens; its trimmed length drives the counter and the send button.
    /// </summary>
    private string? answer;
    /// <summary>
    /// Error text for the list area; when set, it is shown in place of the list even if an older
    /// reviewPage is still held.
    /// </summary>
    private string? loadError;
    /// <summary>
    /// True while LoadAsync, FindAsync or AnswerAsync waits on the service; it disables the
    /// controls, and FindAsync and AnswerAsync return early while it is set.
    /// </summary>
    private bool isBusy;
    /// <summary>
    /// Dialog visibility, bound both ways through VisibleChanged, so closing with the icon also
    /// clears it.
    /// </summary>
    private bool detailVisible;

    [Inject] private IToastService Toast { get; set; } = null!;
    [Inject] private IConnectivityService Connectivity { get; set; } = null!;
    [Inject] private IIFoodApiService IFoodService { get; set; } = null!;

    /// <summary>
    /// Measured after trimming, so a draft of only spaces counts as 0 and keeps the send button
    /// disabled; a null draft also gives 0.
    /// </summary>
    private int AnswerLength => answer?.Trim().Length ?? 0;
    /// <summary>
    /// Counts only the reviews on the loaded page that can still be answered at this moment, not
    /// the whole period; gives 0 before a page has loaded.
    /// </summary>
    private int PendingCount => reviewPage?.Reviews.Count(r => IFoodReviewRules.CanAnswer(r, DateTimeOffset.UtcNow)) ?? 0;

    /// <summary>
    /// Builds two section panels and the detail dialog. The sequence numbers are fixed literals
    /// that Blazor uses to match frames between renders, so each source position must keep its own
    /// number. The numbering runs as one sequence across this method and the Render helpers.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<SectionPanel>(0);
        builder.AddComponentParameter(1, "Title", "Nota da loja");
        builder.AddAttribute(2, "Actions", (RenderFragment)(actions =>
        {
            actions.OpenElement(3, "a");
            actions.AddAttribute(4, "class", "ifr-link");
            actions.AddAttribute(5, "href", PolicyUrl);
            actions.AddAttribute(6, "target", "_blank");
            // noopener and noreferrer stop the new tab from reaching back to this window through
            // window.opener.
            actions.AddAttribute(7, "rel", "noopener noreferrer");
            actions.AddAttribute(8, CssScope);
            actions.AddMarkupContent(9, "Política de Avaliações do iFood");
            actions.CloseElement();
            actions.OpenComponent<IFoodReviewPolicy>(11);
            actions.CloseComponent();
        }));
        // Passed as a method group, so it runs on every render of the panel and reads the current
        // summary and page.
        builder.AddAttribute(12, "ChildContent", (RenderFragment)RenderStats);
        builder.CloseComponent();

        builder.OpenComponent<SectionPanel>(54);
        builder.AddComponentParameter(55, "Title", "Avaliações");
        builder.AddAttribute(56, "Actions", (RenderFragment)RenderListActions);
        builder.AddAttribute(79, "ChildContent", (RenderFragment)RenderList);
        builder.CloseComponent();

        // Both the dialog body and the footer read selected and answer; the body stays empty until
        // OpenAsync or FindAsync sets a review.
        builder.OpenComponent<SfDialog>(196);
        builder.AddComponentParameter(197, "Header", "Avaliação do iFood");
        builder.AddComponentParameter(198, "IsModal", true);
        builder.AddComponentParameter(199, "ShowCloseIcon", true);
        builder.AddComponentParameter(200, "Width", "min(440px, 94vw)");
        builder.AddComponentParameter(201, "Visible", detailVisible);
        builder.AddComponentParameter(202, "VisibleChanged",
            EventCallback.Factory.Create<bool>(this, (bool value) => { detailVisible = value; }));
        builder.AddAttribute(203, "ChildContent", (RenderFragment)(dialog =>
        {
            dialog.OpenComponent<DialogAnimationSettings>(204);
            dialog.AddComponentParameter(205, "Effect", DialogEffect.None);
            dialog.CloseComponent();
            dialog.OpenComponent<DialogTemplates>(207);
            dialog.AddAttribute(208, "Content", (RenderFragment)RenderDetail);
            dialog.AddAttribute(291, "FooterTemplate", (RenderFragment)RenderDetailFooter);
            dialog.CloseComponent();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Four stat boxes: score, valid reviews, total reviews, and reviews still awaiting an answer.
    /// The first three come from summary and the last from the loaded page.
    /// </summary>
    private void RenderStats(RenderTreeBuilder builder)
    {
        builder.OpenElement(13, "div");
        builder.AddAttribute(14, "class", "ifr-stats");
        builder.AddAttribute(15, CssScope);

        builder.OpenElement(16, "div");
        builder.AddAttribute(17, "class", "ifr-stat");
        builder.AddAttribute(18, CssScope);
        builder.OpenElement(19, "strong");
        builder.AddAttribute(20, "class", "ifr-score");
        builder.AddAttribute(21, CssScope);
        builder.AddMarkupContent(22, "★ ");
        // The score is formatted to one decimal, so 4.56 shows as 4.6; a missing summary or a null
        // Score shows a dash.
        builder.AddContent(23, summary?.Score?.ToString("0.0") ?? "-");
        builder.CloseElement();
        builder.AddMarkupContent(25, $"<span {CssScope}>nota</span>");
        builder.CloseElement();

        builder.OpenElement(27, "div");
        builder.AddAttribute(28, "class", "ifr-stat");
        builder.AddAttribute(29, CssScope);
        builder.OpenElement(30, "strong");
        builder.AddAttribute(31, CssScope);
        // The null-conditional covers the whole chain, so a missing summary yields null and the
        // dash.
        builder.AddContent(32, summary?.ValidReviewsCount.ToString() ?? "-");
        builder.CloseElement();
        builder.AddMarkupContent(34, $"<span {CssScope}>avaliações em 3 meses</span>");
        builder.CloseElement();

        builder.OpenElement(36, "div");
        builder.AddAttribute(37, "class", "ifr-stat");
        builder.AddAttribute(38, CssScope);
        builder.OpenElement(39, "strong");
        builder.AddAttribute(40, CssScope);
        builder.AddContent(41, summary?.TotalReviewsCount.ToString() ?? "-");
        builder.CloseElement();
        builder.AddMarkupContent(43, $"<span {CssScope}>avaliações no total</span>");
        builder.CloseElement();

        builder.OpenElement(45, "div");
        // Adds the warn class only when some review on this page can still be answered.
        builder.AddAttribute(46, "class", "ifr-stat " + (PendingCount > 0 ? "warn" : ""));
        builder.AddAttribute(47, CssScope);
        builder.OpenElement(48, "strong");
        builder.AddAttribute(49, CssScope);
        builder.AddContent(50, PendingCount);
        builder.CloseElement();
        builder.AddMarkupContent(52, $"<span {CssScope}>sem resposta nesta página</span>");
        builder.CloseElement();

        builder.CloseElement();
    }

    /// <summary>
    /// Header controls of the list panel: the period picker and the refresh button.
    /// </summary>
    private void RenderListActions(RenderTreeBuilder builder)
    {
        // Period picker bound to days; values come from PeriodOption.Days and labels from Text,
        // both named as strings below.
        builder.OpenComponent<SfDropDownList<int, PeriodOption>>(57);
        builder.AddComponentParameter(58, "DataSource", (IEnumerable<PeriodOption>)periods);
        builder.AddComponentParameter(59, "Width", "170px");
        builder.AddComponentParameter(60, "Enabled", !isBusy);
        builder.AddComponentParameter(61, "Value", days);
        builder.AddComponentParameter(62, "ValueChanged",
            EventCallback.Factory.Create<int>(this, (int value) => { days = value; }));
        builder.AddComponentParameter(63, "ValueExpression", (System.Linq.Expressions.Expression<Func<int>>)(() => days));
        builder.AddAttribute(64, "ChildContent", (RenderFragment)(content =>
        {
            content.OpenComponent<DropDownListFieldSettings>(65);
            content.AddComponentParameter(66, "Text", "Text");
            content.AddComponentParameter(67, "Value", "Days");
            content.CloseComponent();
            content.OpenComponent<DropDownListEvents<int, PeriodOption>>(69);
            // A new period reloads from page 1, because the old page number may not exist in the
            // new results. LoadAsync reads the days field, so this relies on ValueChanged having
            // stored the new value.
            content.AddComponentParameter(70, "ValueChange",
                EventCallback.Factory.Create<Syncfusion.Blazor.DropDowns.ChangeEventArgs<int, PeriodOption>>(this, () => LoadAsync(1)));
            content.CloseComponent();
        }));
        builder.CloseComponent();

        builder.OpenComponent<SfButton>(72);
        builder.AddComponentParameter(73, "CssClass", "e-flat");
        builder.AddComponentParameter(74, "IconCss", "e-icons e-refresh");
        // Refresh keeps the current page, and falls back to page 1 before any page has loaded.
        builder.AddComponentParameter(75, "OnClick",
            EventCallback.Factory.Create<MouseEventArgs>(this, () => LoadAsync(reviewPage?.Page ?? 1)));
        builder.AddComponentParameter(76, "Disabled", isBusy);
        builder.AddAttribute(77, "ChildContent", (RenderFragment)(content => content.AddContent(78, "Atualizar")));
        builder.CloseComponent();
    }

    /// <summary>
    /// Toolbar with page size and id search, then one of: an error, a spinner, an empty message, or
    /// the review cards followed by paging info.
    /// </summary>
    private void RenderList(RenderTreeBuilder builder)
    {
        builder.OpenElement(80, "div");
        builder.AddAttribute(81, "class", "ifr-tools");
        builder.AddAttribute(82, CssScope);

        builder.OpenElement(83, "div");
        builder.AddAttribute(84, "class", "ifr-size");
        builder.AddAttribute(85, CssScope);
        // Page-size box that takes whole numbers only, with a minimum of 1.
        builder.OpenComponent<SfNumericTextBox<int>>(86);
        builder.AddComponentParameter(87, "Min", 1);
        builder.AddComponentParameter(88, "Format", "n0");
        builder.AddComponentParameter(89, "Decimals", (int?)0);
        builder.AddComponentParameter(90, "ShowSpinButton", false);
        builder.AddComponentParameter(91, "Placeholder", "Por página");
        builder.AddComponentParameter(92, "FloatLabelType", Syncfusion.Blazor.Inputs.FloatLabelType.Always);
        builder.AddComponentParameter(93, "Enabled", !isBusy);
        builder.AddComponentParameter(94, "Value", pageSize);
        builder.AddComponentParameter(95, "ValueChanged",
            EventCallback.Factory.Create<int>(this, (int value) => { pageSize = value; }));
        builder.AddComponentParameter(96, "ValueExpression", (System.Linq.Expressions.Expression<Func<int>>)(() => pageSize));
        builder.AddAttribute(97, "ChildContent", (RenderFragment)(content =>
        {
            content.OpenComponent<NumericTextBoxEvents<int>>(98);
            // A new page size reloads from page 1, since page boundaries shift with the size.
            content.AddComponentParameter(99, "ValueChange",
                EventCallback.Factory.Create<Syncfusion.Blazor.Inputs.ChangeEventArgs<int>>(this, () => LoadAsync(1)));
            content.CloseComponent();
        }));
        builder.CloseComponent();
        builder.CloseElement();

        builder.OpenElement(101, "div");
        builder.AddAttribute(102, "class", "ifr-find");
        // Key-up events from the text box bubble to this div, so pressing Enter in the box runs
        // the same lookup as the button.
        builder.AddAttribute(103, "onkeyup", EventCallback.Factory.Create<KeyboardEventArgs>(this, OnFindKey));
        builder.AddAttribute(104, CssScope);
        builder.OpenComponent<SfTextBox>(105);
        builder.AddComponentParameter(106, "Placeholder", "ID da avaliação");
        builder.AddComponentParameter(107, "FloatLabelType", Syncfusion.Blazor.Inputs.FloatLabelType.Always);
        builder.AddComponentParameter(108, "Enabled", !isBusy);
        builder.AddComponentParameter(109, "Value", searchId);
        builder.AddComponentParameter(110, "ValueChanged",
            EventCallback.Factory.Create<string>(this, (string value) => { searchId = value; }));
        builder.AddComponentParameter(111, "ValueExpression", (System.Linq.Expressions.Expression<Func<string>>)(() => searchId));
        builder.CloseComponent();
        builder.OpenComponent<SfButton>(113);
        builder.AddComponentParameter(114, "CssClass", "e-outline");
        builder.AddComponentParameter(115, "IconCss", "e-icons e-search");
        builder.AddComponentParameter(116, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, FindAsync));
        // Disabled while busy or while the id is blank, matching the early return in FindAsync.
        builder.AddComponentParameter(117, "Disabled", isBusy || string.IsNullOrWhiteSpace(searchId));
        builder.AddAttribute(118, "ChildContent", (RenderFragment)(content => content.AddContent(119, "Buscar")));
        builder.CloseComponent();
        builder.CloseElement();

        builder.CloseElement();

        // The order of checks matters: an error wins over any page still held, a missing page
        // shows the spinner, and an empty page shows a message.
        if (loadError is not null)
        {
            builder.OpenElement(120, "p");
            builder.AddAttribute(121, "class", "ifr-muted");
            builder.AddAttribute(122, CssScope);
            builder.AddContent(123, loadError);
            builder.CloseElement();
        }
        else if (reviewPage is null)
        {
            builder.OpenComponent<SfSpinner>(124);
            builder.AddComponentParameter(125, "Visible", true);
            builder.AddComponentParameter(126, "Size", "24");
            builder.CloseComponent();
        }
        else if (reviewPage.Reviews.Count == 0)
        {
            builder.AddMarkupContent(127, $"<p class=\"ifr-muted\" {CssScope}>Nenhuma avaliação no período.</p>");
        }
        else
        {
            foreach (var review in reviewPage.Reviews)
            {
                builder.OpenElement(128, "button");
                builder.AddAttribute(129, "type", "button");
                builder.AddAttribute(130, "class", "ifr-card");
                // Each card opens its own review; the foreach variable is a new binding on each
                // pass, so every lambda keeps its own review.
                builder.AddAttribute(131, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OpenAsync(review)));
                builder.AddAttribute(132, CssScope);

                builder.OpenElement(133, "span");
                builder.AddAttribute(134, "class", "ifr-row");
                builder.AddAttribute(135, CssScope);
                builder.OpenElement(136, "span");
                builder.AddAttribute(137, "class", "ifr-stars");
                builder.AddAttribute(138, CssScope);
                builder.AddContent(139, IntegrationDisplay.ReviewStars(review.Score));
                builder.CloseElement();
                builder.OpenElement(141, "span");
                builder.AddAttribute(142, "class", "ifr-badges");
                builder.AddAttribute(143, CssScope);
                builder.OpenElement(144, "span");
                builder.AddAttribute(145, "class", "da-status neutral");
                builder.AddAttribute(146, CssScope);
                builder.AddContent(147, IFoodReviewRules.VisibilityName(review.Visibility));
                builder.CloseElement();
                builder.OpenElement(149, "span");
                builder.AddAttribute(150, "class", "da-status " + IntegrationDisplay.ReviewStatusCss(review));
                builder.AddAttribute(151, CssScope);
                builder.AddContent(152, IFoodReviewRules.StatusName(review.Status));
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();

                builder.OpenElement(154, "span");
                builder.AddAttribute(155, "class", "ifr-muted ifr-id");
                builder.AddAttribute(156, CssScope);
                builder.AddContent(157, "ID ");
                builder.AddContent(158, review.Id);
                // The version follows a separator only when present, giving "ID <id> · <version>",
                // or just "ID <id>" without one.
                builder.AddContent(159, string.IsNullOrWhiteSpace(review.Version) ? "" : " · " + review.Version);
                builder.CloseElement();

                if (!string.IsNullOrWhiteSpace(review.Comment))
                {
                    builder.OpenElement(160, "span");
                    builder.AddAttribute(161, "class", "ifr-comment");
                    builder.AddAttribute(162, CssScope);
                    builder.AddContent(163, review.Comment);
                    builder.CloseElement();
                }

                builder.OpenElement(164, "span");
                builder.AddAttribute(165, "class", "ifr-muted");
                builder.AddAttribute(166, CssScope);
                // Converted with ToLocalTime, which uses the local zone of the process running the
                // component, and shown as day/month hour:minute.
                builder.AddContent(167, review.CreatedAt.ToLocalTime().ToString("dd/MM HH:mm"));
                builder.AddContent(168, IntegrationDisplay.ReviewOrder(review));
                // The deadline is shown only while the review can still be answered: public,
                // valid, at most three days after creation, and with no store reply yet.
                if (IFoodReviewRules.CanAnswer(review, DateTimeOffset.UtcNow))
                {
                    builder.OpenElement(169, "span");
                    builder.AddAttribute(170, "class", "ifr-deadline");
                    builder.AddAttribute(171, CssScope);
                    builder.AddMarkupContent(172, " · responda até ");
                    builder.AddContent(173, IFoodReviewRules.AnswerDeadline(review).ToLocalTime().ToString("dd/MM HH:mm"));
                    builder.CloseElement();
                }
                builder.CloseElement();

                builder.CloseElement();
            }

            builder.OpenElement(174, "div");
            builder.AddAttribute(175, "class", "ifr-pages");
            builder.AddAttribute(176, CssScope);
            // The pager appears only when there is more than one page; its OnPageChange passes the
            // chosen page number to LoadAsync.
            if (reviewPage.PageCount > 1)
            {
                builder.OpenComponent<Pager>(177);
                builder.AddComponentParameter(178, "PageIndex", reviewPage.Page);
                builder.AddComponentParameter(179, "TotalPages", reviewPage.PageCount);
                builder.AddComponentParameter(180, "ShowNumbers", false);
                builder.AddComponentParameter(181, "Disabled", isBusy);
                builder.AddComponentParameter(182, "OnPageChange", EventCallback.Factory.Create<int>(this, LoadAsync));
                builder.CloseComponent();
            }
            builder.OpenElement(183, "span");
            builder.AddAttribute(184, "class", "ifr-muted");
            builder.AddAttribute(185, CssScope);
            builder.AddMarkupContent(186, "Página ");
            builder.AddContent(187, reviewPage.Page);
            builder.AddContent(188, " de ");
            // Math.Max keeps the text at "de 1" when the service reports PageCount 0.
            builder.AddContent(189, Math.Max(1, reviewPage.PageCount));
            builder.AddMarkupContent(190, " · ");
            builder.AddContent(191, reviewPage.Total);
            builder.AddMarkupContent(192, " avaliações · ");
            builder.AddContent(193, reviewPage.PageSize);
            builder.AddMarkupContent(194, " por página");
            builder.CloseElement();
            builder.CloseElement();
        }
    }

    /// <summary>
    /// Dialog body for the selected review: badges, customer and date, comment, answered questions,
    /// the reply thread, the answer box with its counter, and the policy link.
    /// </summary>
    private void RenderDetail(RenderTreeBuilder builder)
    {
        // Renders nothing while no review is selected.
        if (selected is null)
        {
            return;
        }

        builder.OpenElement(209, "div");
        builder.AddAttribute(210, "class", "ifr-detail");
        builder.AddAttribute(211, CssScope);

        builder.OpenElement(212, "span");
        builder.AddAttribute(213, "class", "ifr-row");
        builder.AddAttribute(214, CssScope);
        builder.OpenElement(215, "span");
        builder.AddAttribute(216, "class", "ifr-stars");
        builder.AddAttribute(217, CssScope);
        builder.AddContent(218, IntegrationDisplay.ReviewStars(selected.Score));
        builder.CloseElement();
        builder.OpenElement(220, "span");
        builder.AddAttribute(221, "class", "ifr-badges");
        builder.AddAttribute(222, CssScope);
        builder.OpenElement(223, "span");
        builder.AddAttribute(224, "class", "da-status neutral");
        builder.AddAttribute(225, CssScope);
        builder.AddContent(226, IFoodReviewRules.VisibilityName(selected.Visibility));
        builder.CloseElement();
        builder.OpenElement(228, "span");
        builder.AddAttribute(229, "class", "da-status " + IntegrationDisplay.ReviewStatusCss(selected));
        builder.AddAttribute(230, CssScope);
        builder.AddContent(231, IFoodReviewRules.StatusName(selected.Status));
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(233, "span");
        builder.AddAttribute(234, "class", "ifr-muted ifr-id");
        builder.AddAttribute(235, CssScope);
        builder.AddContent(236, "ID ");
        builder.AddContent(237, selected.Id);
        builder.AddContent(238, string.IsNullOrWhiteSpace(selected.Version) ? "" : " · " + selected.Version);
        builder.CloseElement();

        builder.OpenElement(240, "span");
        builder.AddAttribute(241, "class", "ifr-muted");
        builder.AddAttribute(242, CssScope);
        builder.AddContent(243, selected.CustomerName ?? "Cliente");
        builder.AddMarkupContent(244, " · ");
        builder.AddContent(245, selected.CreatedAt.ToLocalTime().ToString("dd/MM/yyyy HH:mm"));
        builder.AddContent(246, IntegrationDisplay.ReviewOrder(selected));
        builder.CloseElement();

        if (!string.IsNullOrWhiteSpace(selected.Comment))
        {
            builder.OpenElement(247, "p");
            builder.AddAttribute(248, "class", "ifr-comment");
            builder.AddAttribute(249, CssScope);
            builder.AddContent(250, selected.Comment);
            builder.CloseElement();
        }

        // Only questions with at least one answer are listed; the answers are joined with commas,
        // so answers A and B follow the title as "A, B".
        foreach (var question in selected.Questions.Where(q => q.Answers.Count > 0))
        {
            builder.OpenElement(251, "span");
            builder.AddAttribute(252, "class", "ifr-question");
            builder.AddAttribute(253, CssScope);
            builder.OpenElement(254, "strong");
            builder.AddAttribute(255, CssScope);
            builder.AddContent(256, question.Title);
            builder.CloseElement();
            builder.AddContent(257, " ");
            builder.AddContent(258, string.Join(", ", question.Answers));
            builder.CloseElement();
        }

        foreach (var reply in selected.Replies)
        {
            builder.OpenElement(259, "div");
            builder.AddAttribute(260, "class", "ifr-reply");
            builder.AddAttribute(261, CssScope);
            builder.OpenElement(262, "span");
            builder.AddAttribute(263, "class", "ifr-muted");
            builder.AddAttribute(264, CssScope);
            // A reply whose From is MERCHANT, in any case, is labelled as the store; every other
            // sender, including a null one, is labelled as the customer.
            builder.AddContent(265, string.Equals(reply.From, "MERCHANT", StringComparison.OrdinalIgnoreCase) ? "Loja" : "Cliente");
            // A reply time is appended only when the reply carries one.
            builder.AddContent(266, reply.CreatedAt is { } repliedAt ? $" · {repliedAt.ToLocalTime():dd/MM HH:mm}" : "");
            builder.CloseElement();
            builder.OpenElement(268, "span");
            builder.AddAttribute(269, CssScope);
            builder.AddContent(270, reply.Text);
            builder.CloseElement();
            builder.CloseElement();
        }

        builder.OpenComponent<SfTextBox>(271);
        builder.AddComponentParameter(272, "Multiline", true);
        builder.AddComponentParameter(273, "Value", answer);
        // Input fires on every keystroke, so answer, the counter and the send button update while
        // the user types.
        builder.AddComponentParameter(274, "Input",
            EventCallback.Factory.Create<InputEventArgs>(this, (InputEventArgs e) => { answer = e.Value; }));
        builder.AddComponentParameter(275, "Placeholder", "Resposta para o cliente");
        builder.AddComponentParameter(276, "Enabled", !isBusy);
        builder.CloseComponent();

        var length = AnswerLength;
        // Flags trimmed lengths from 1 to 9 and those above 300; an empty draft is not flagged. A
        // 5-character draft marks the counter bad, a 150-character one does not.
        var outOfRange = length is > 0 and < IFoodReviewRules.AnswerMinLength or > IFoodReviewRules.AnswerMaxLength;
        builder.OpenElement(278, "span");
        builder.AddAttribute(279, "class", "ifr-muted " + (outOfRange ? "ifr-bad" : ""));
        builder.AddAttribute(280, CssScope);
        builder.AddContent(281, AnswerLength);
        builder.AddContent(282, "/" + IFoodReviewRules.AnswerMaxLength);
        builder.CloseElement();

        builder.OpenElement(284, "a");
        builder.AddAttribute(285, "class", "ifr-link");
        builder.AddAttribute(286, "href", PolicyUrl);
        builder.AddAttribute(287, "target", "_blank");
        builder.AddAttribute(288, "rel", "noopener noreferrer");
        builder.AddAttribute(289, CssScope);
        builder.AddMarkupContent(290, "Política de Avaliações do iFood");
        builder.CloseElement();

        builder.CloseElement();
    }

    /// <summary>
    /// Footer buttons; the answer button appears only when a review is selected.
    /// </summary>
    private void RenderDetailFooter(RenderTreeBuilder builder)
    {
        builder.OpenComponent<SfButton>(292);
        builder.AddComponentParameter(293, "CssClass", "e-flat");
        builder.AddComponentParameter(294, "OnClick",
            EventCallback.Factory.Create<MouseEventArgs>(this, () => { detailVisible = false; }));
        builder.AddComponentParameter(295, "Disabled", isBusy);
        builder.AddAttribute(296, "ChildContent", (RenderFragment)(content => content.AddContent(297, "Fechar")));
        builder.CloseComponent();

        if (selected is not null)
        {
            // The label reads Salvar resposta while a store reply exists and the deadline has not
            // passed, and Responder otherwise; both run the same AnswerAsync.
            var label = IFoodReviewRules.CanEdit(selected, DateTimeOffset.UtcNow) ? "Salvar resposta" : "Responder";
            builder.OpenComponent<SfButton>(298);
            builder.AddComponentParameter(299, "CssClass", "e-primary");
            builder.AddComponentParameter(300, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, AnswerAsync));
            // Enabled for any non-blank draft; the length range only changes the counter's
            // styling.
            builder.AddComponentParameter(301, "Disabled", isBusy || AnswerLength == 0);
            builder.AddAttribute(302, "ChildContent", (RenderFragment)(content => content.AddContent(303, label)));
            builder.CloseComponent();
        }
    }

    /// <summary>
    /// The summary request starts before the list load and is awaited after it, so the two calls
    /// overlap. When offline, no summary request is made and the stats keep their dashes.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        var summaryTask = Connectivity.IsOnline ? IFoodService.GetReviewSummaryAsync() : null;
        await LoadAsync(1);
        if (summaryTask is not null)
        {
            var result = await summaryTask;
            // A failed summary leaves null rather than setting an error message.
            summary = result.Success ? result.Data : null;
        }
    }

    private async Task LoadAsync(int pageNumber)
    {
        // When offline, the error is set and the method returns before touching isBusy or
        // reviewPage.
        if (!Connectivity.IsOnline)
        {
            loadError = "Sem conexão com o servidor.";
            return;
        }

        isBusy = true;
        try
        {
            var now = DateTimeOffset.UtcNow;
            // Since is midnight UTC at the start of a window that covers the chosen number of
            // calendar days and ends today. With days = 7 and now at 15:00 UTC on day D, Since is
            // 00:00 UTC on day D-6, and the request spans from there to the current moment.
            var since = new DateTimeOffset(now.UtcDateTime.Date.AddDays(1 - days), TimeSpan.Zero);
            ApiResult<IFoodReviewPageResponse> result = await IFoodService.GetReviewsAsync(
                new IFoodReviewFilterRequest(pageNumber, pageSize, since, now));
            // Success replaces the page and clears the error; failure clears the page and takes
            // the service's message.
            reviewPage = result.Success ? result.Data : null;
            loadError = result.Success ? null : result.ErrorMessage;
        }
        catch (Exception ex)
        {
            // An exception leaves reviewPage as it was, but the error text is rendered in its
            // place.
            loadError = ErrorText.Of(ex);
        }
        finally
        {
            // Cleared on every path, which re-enables the controls on the next render.
            isBusy = false;
        }
    }

    /// <summary>
    /// Shows the list's copy at once, prefilled with the store's latest reply, and then swaps in a
    /// freshly fetched copy.
    /// </summary>
    private async Task OpenAsync(IFoodReviewResponse review)
    {
        selected = review;
        string? shown;
        // shown keeps the prefilled text so the later fetch can tell whether the user has typed in
        // the meantime.
        answer = shown = IFoodReviewRules.StoreReply(review)?.Text;
        detailVisible = true;

        // Open with what the list already carries, then fetch the review itself.
        ApiResult<IFoodReviewResponse?> fresh = await IFoodService.GetReviewAsync(review.Id);
        // The fetched copy is applied only if this review is still selected, so a slow response
        // for an earlier card cannot replace a later selection.
        if (fresh.Success && fresh.Data is not null && selected?.Id == review.Id)
        {
            selected = fresh.Data;
            // The draft is refreshed from the new copy only if it still equals the prefilled text,
            // so anything typed meanwhile is kept.
            if (answer == shown)
            {
                answer = IFoodReviewRules.StoreReply(fresh.Data)?.Text;
            }
        }
    }

    private async Task OnFindKey(KeyboardEventArgs e)
    {
        // Both the main Enter key and the keypad Enter trigger the search.
        if (e.Key is "Enter" or "NumpadEnter")
        {
            await FindAsync();
        }
    }

    private async Task FindAsync()
    {
        // Guarded here as well because the key-up path does not pass through the button's Disabled
        // state.
        if (isBusy || string.IsNullOrWhiteSpace(searchId))
        {
            return;
        }

        if (!Connectivity.IsOnline)
        {
            Toast.Error("Sem conexão com o servidor.");
            return;
        }

        isBusy = true;
        try
        {
            // Trimmed, so spaces around a typed or pasted id do not break the lookup.
            ApiResult<IFoodReviewResponse?> result = await IFoodService.GetReviewAsync(searchId.Trim());
            if (!result.Success || result.Data is null)
            {
                // Uses the service's message when it gives one, otherwise a not-found text; a
                // success with no data is treated as not found.
                Toast.Error(result.ErrorMessage ?? "Avaliação não encontrada no iFood.");
            }
            else
            {
                selected = result.Data;
                // Prefills the draft with the store's latest reply, or null when there is none.
                answer = IFoodReviewRules.StoreReply(result.Data)?.Text;
                detailVisible = true;
            }
        }
        finally
        {
            isBusy = false;
        }
    }

    private async Task AnswerAsync()
    {
        // Returns early with no selection or while another request runs, for example on a double
        // click.
        if (selected is null || isBusy)
        {
            return;
        }

        isBusy = true;
        try
        {
            // From the footer button, answer is not null here because the button stays disabled
            // while the trimmed length is 0; the trimmed text is what gets sent.
            ApiResult<IFoodReviewResponse?> result = await IFoodService.AnswerReviewAsync(selected.Id, answer!.Trim());
            if (!result.Success || result.Data is null)
            {
                Toast.Error(result.ErrorMessage ?? "Não foi possível responder a avaliação.");
            }
            else
            {
                // The server's returned review replaces the selection, so the dialog shows the new
                // reply and the button label switches to editing.
                selected = result.Data;
                Toast.Success("Resposta enviada.");
                // Reloads the current page so the statuses and the pending count reflect the
                // answer. LoadAsync clears isBusy in its own finally, before this method's finally
                // runs.
                await LoadAsync(reviewPage?.Page ?? 1);
            }
        }
        finally
        {
            isBusy = false;
        }
    }
}
