/*
 * Shows the open iFood disputes returned by the API service as a banner and lets the user answer
 * each one by accepting, rejecting or sending a counterproposal (refund, benefit credit or extra
 * time). ReloadAsync fetches the list, drops cached evidence for disputes that are gone, renders,
 * and then starts a background sweep that downloads each dispute's evidence files one at a time
 * into a cache keyed by dispute and evidence id. Accept and reject ask for a reason or a
 * confirmation first, while the counterproposal is built in its own dialog, and all three end in
 * RunAsync, which holds the shared busy flag, reports the result by toast and reloads. Two modal
 * dialogs are always rendered: one shows an opened evidence file and one holds the counterproposal
 * form.
 */
using RalriVan.Models;
using RalriVan.Services.IFood.Interfaces;
using RalriVan.Services.Notification.Interfaces;
using RalriVan.Services.Offline;
using RalriVan.Shared.Enums;
using RalriVan.Shared.Models.IFood;
using RalriVan.Shared.Rules;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Syncfusion.Blazor.Buttons;
using Syncfusion.Blazor.Inputs;
using Syncfusion.Blazor.Popups;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;

namespace RalriVan.Components.Shared;

// Disputas iFood em aberto, com as ações de contestação:
// aceitar, recusar e contraproposta.
public class IFoodDisputesPanel : ComponentBase, IDisposable
{
    /// <summary>
    /// Valueless attribute put on every plain element this component emits so its scoped styles
    /// match them; Syncfusion child components don't get it.
    /// </summary>
    const string Scope = "b-vassg0ogn1";

    [Inject] IConnectivityService Connectivity { get; set; } = null!;
    [Inject] IToastService Toast { get; set; } = null!;
    [Inject] IIFoodApiService IFoodService { get; set; } = null!;

    /// <summary>
    /// Replaced as a whole on each successful reload; an offline reload leaves the previous list in
    /// place.
    /// </summary>
    List<IFoodDisputeResponse> disputes = [];
    /// <summary>
    /// Shared by every action: while true, all Aceitar, Recusar, Contraproposta and Enviar buttons
    /// render disabled, and the action methods return at once.
    /// </summary>
    bool busy;
    /// <summary>
    /// Set only by Dispose; the evidence sweep stops before its next fetch and LoadEvidenceAsync
    /// skips re-rendering once it is true.
    /// </summary>
    bool disposed;
    /// <summary>
    /// Guards LoadMissingEvidencesAsync so only one sweep runs; a sweep asked for while one runs is
    /// skipped.
    /// </summary>
    bool loadingEvidences;
    /// <summary>
    /// Downloaded evidence per EvidenceKey; an entry here makes RenderEvidence show a clickable
    /// thumbnail instead of the placeholder.
    /// </summary>
    readonly Dictionary<string, DisputeEvidenceFile> evidenceFiles = [];
    /// <summary>
    /// Keys whose last download failed or was tried offline; they show a retry button and the sweep
    /// skips them.
    /// </summary>
    readonly HashSet<string> evidenceErrors = [];
    /// <summary>
    /// Keys with a download in flight, so a retry click and the sweep never fetch the same evidence
    /// twice at once.
    /// </summary>
    readonly HashSet<string> evidenceLoading = [];
    /// <summary>
    /// Filled by the reference capture after the first render; the accept and reject handlers
    /// dereference it, which is fine because their buttons only exist after a render.
    /// </summary>
    ReasonDialog? reasonDialog;
    /// <summary>
    /// Two-way bound to the counterproposal dialog's visibility; the fields below hold its form and
    /// are reset by OpenAlternative.
    /// </summary>
    bool showAlternative;
    IFoodDisputeResponse? alternativeFor;
    IFoodDisputeAlternativeType? alternativeType;
    decimal? alternativeAmount;
    int? alternativeMinutes;
    string? alternativeReason;
    /// <summary>
    /// Non-null while the evidence viewer is open; the viewer's visibility is derived from it.
    /// </summary>
    DisputeEvidenceFile? openedEvidence;

    /// <summary>
    /// Sequence numbers are fixed literals per source position so Blazor's diff pairs the same
    /// nodes across renders, including those emitted inside the dispute loop.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // The banner appears only when there is at least one open dispute, e.g. three disputes
        // give the title count "(3)".
        if (disputes.Count > 0)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "dispute-banner");
            builder.AddAttribute(2, Scope);
            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", "dispute-banner-title");
            builder.AddAttribute(5, Scope);
            builder.AddContent(6, "Disputas iFood aguardando resposta (");
            builder.AddContent(7, disputes.Count);
            builder.AddContent(8, ")");
            builder.CloseElement();
            foreach (var d in disputes)
            {
                RenderDispute(builder, d);
            }

            builder.CloseElement();
        }

        // Rendered even with no disputes so the captured reasonDialog reference always exists.
        builder.OpenComponent<ReasonDialog>(93);
        builder.AddComponentReferenceCapture(94, value => reasonDialog = (ReasonDialog)value);
        builder.CloseComponent();

        builder.OpenComponent<SfDialog>(96);
        // Closing with the close icon reports false, which clears openedEvidence so the next
        // render keeps the dialog hidden.
        builder.AddComponentParameter(97, "Visible", openedEvidence != null);
        builder.AddComponentParameter(98, "VisibleChanged", EventCallback.Factory.Create<bool>(this, (bool visible) =>
        {
            if (!visible)
            {
                openedEvidence = null;
            }
        }));
        builder.AddComponentParameter(99, "IsModal", true);
        builder.AddComponentParameter(100, "ShowCloseIcon", true);
        builder.AddComponentParameter(101, "Width", "720px");
        builder.AddComponentParameter(102, "Header", "Evidência do cliente");
        builder.AddAttribute(103, "ChildContent", (RenderFragment)(dialog =>
        {
            dialog.OpenComponent<DialogAnimationSettings>(104);
            dialog.AddComponentParameter(105, "Effect", DialogEffect.None);
            dialog.CloseComponent();
            dialog.OpenComponent<DialogTemplates>(107);
            dialog.AddAttribute(108, "Content", (RenderFragment)RenderOpenedEvidence);
            dialog.CloseComponent();
        }));
        builder.CloseComponent();

        // Counterproposal dialog; its body and footer read the alternative fields on each render,
        // so selections update it immediately.
        builder.OpenComponent<SfDialog>(121);
        builder.AddComponentParameter(122, "IsModal", true);
        builder.AddComponentParameter(123, "ShowCloseIcon", true);
        builder.AddComponentParameter(124, "Width", "380px");
        builder.AddComponentParameter(125, "Header", "Contraproposta");
        builder.AddComponentParameter(126, "Visible", showAlternative);
        builder.AddComponentParameter(127, "VisibleChanged",
            EventCallback.Factory.Create<bool>(this, (bool visible) => showAlternative = visible));
        builder.AddAttribute(128, "ChildContent", (RenderFragment)(dialog =>
        {
            dialog.OpenComponent<DialogAnimationSettings>(129);
            dialog.AddComponentParameter(130, "Effect", DialogEffect.None);
            dialog.CloseComponent();
            dialog.OpenComponent<DialogTemplates>(132);
            dialog.AddAttribute(133, "Content", (RenderFragment)RenderAlternativeContent);
            dialog.AddAttribute(174, "FooterTemplate", (RenderFragment)RenderAlternativeFooter);
            dialog.CloseComponent();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Emits one dispute as an info block (type, action, order, message, items, deadline, evidence)
    /// followed by its action buttons, all closed inside one dispute-item element.
    /// </summary>
    void RenderDispute(RenderTreeBuilder builder, IFoodDisputeResponse d)
    {
        builder.OpenElement(9, "div");
        builder.AddAttribute(10, "class", "dispute-item");
        builder.AddAttribute(11, Scope);

        builder.OpenElement(12, "div");
        builder.AddAttribute(13, "class", "dispute-info");
        builder.AddAttribute(14, Scope);
        builder.OpenElement(15, "strong");
        builder.AddAttribute(16, Scope);
        builder.AddContent(17, IFoodDisputeDisplay.TypeText(d.HandshakeType));
        builder.CloseElement();
        builder.AddMarkupContent(18, " ");
        builder.OpenElement(19, "span");
        builder.AddAttribute(20, Scope);
        builder.AddMarkupContent(21, " · ");
        builder.AddContent(22, IFoodDisputeDisplay.ActionText(d.Action));
        builder.CloseElement();

        if (d.OrderNumber is { } orderNumber)
        {
            builder.OpenElement(23, "span");
            builder.AddAttribute(24, Scope);
            builder.AddMarkupContent(25, " · pedido #");
            builder.AddContent(26, orderNumber);
            builder.CloseElement();
        }

        if (!string.IsNullOrWhiteSpace(d.Message))
        {
            builder.OpenElement(27, "span");
            builder.AddAttribute(28, Scope);
            builder.AddMarkupContent(29, " — \"");
            builder.AddContent(30, d.Message);
            builder.AddContent(31, "\"");
            builder.CloseElement();
        }

        // Items list and total; e.g. amounts 10.50 and 4.25 give a total of 14.75 formatted with
        // two decimals in the current culture.
        if (d.Items.Count > 0)
        {
            builder.OpenElement(32, "div");
            builder.AddAttribute(33, Scope);
            builder.AddContent(34, "Itens: ");
            builder.AddContent(35, string.Join(", ", d.Items.Select(ItemText)));
            builder.AddMarkupContent(36, " · total R$ ");
            builder.AddContent(37, d.Items.Sum(i => i.Amount).ToString("N2"));
            builder.CloseElement();
        }

        builder.OpenElement(38, "div");
        builder.AddAttribute(39, Scope);
        if (d.ExpiresAt.HasValue)
        {
            builder.OpenElement(40, "span");
            builder.AddAttribute(41, "class", "dispute-deadline");
            builder.AddAttribute(42, Scope);
            builder.AddMarkupContent(43, "Responder até ");
            // Converted to local time before formatting as day/month hour:minute.
            builder.AddContent(44, d.ExpiresAt.Value.ToLocalTime().ToString("dd/MM HH:mm"));
            builder.CloseElement();
        }

        if (!string.IsNullOrWhiteSpace(d.TimeoutAction))
        {
            builder.OpenElement(45, "span");
            builder.AddAttribute(46, "class", "dispute-deadline");
            builder.AddAttribute(47, Scope);
            builder.AddMarkupContent(48, " · ");
            builder.AddContent(49, IFoodDisputeDisplay.TimeoutText(d.TimeoutAction));
            builder.CloseElement();
        }

        builder.CloseElement();

        // Evidences may be null, unlike Items, so it is checked before counting.
        var evidences = d.Evidences;
        if (evidences != null && evidences.Count > 0)
        {
            builder.OpenElement(50, "div");
            builder.AddAttribute(51, "class", "dispute-evidences");
            builder.AddAttribute(52, Scope);
            foreach (var evidence in evidences)
            {
                RenderEvidence(builder, d, evidence);
            }

            builder.CloseElement();
        }

        builder.CloseElement();

        builder.OpenElement(71, "div");
        builder.AddAttribute(72, "class", "dispute-actions");
        builder.AddAttribute(73, Scope);

        builder.OpenComponent<SfButton>(74);
        builder.AddComponentParameter(75, "CssClass", "e-success e-small");
        // Each lambda captures this dispute, so the handler acts on the row that was clicked.
        builder.AddComponentParameter(76, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => AcceptAsync(d)));
        builder.AddComponentParameter(77, "Disabled", busy);
        builder.AddAttribute(78, "ChildContent", (RenderFragment)(content => content.AddContent(79, "Aceitar")));
        builder.CloseComponent();
        builder.AddMarkupContent(80, " ");
        builder.OpenComponent<SfButton>(81);
        builder.AddComponentParameter(82, "CssClass", "e-danger e-small");
        builder.AddComponentParameter(83, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => RejectAsync(d)));
        builder.AddComponentParameter(84, "Disabled", busy);
        builder.AddAttribute(85, "ChildContent", (RenderFragment)(content => content.AddContent(86, "Recusar")));
        builder.CloseComponent();

        // The counterproposal button appears only when Types finds at least one allowed kind.
        if (HasAlternatives(d))
        {
            builder.OpenComponent<SfButton>(87);
            builder.AddComponentParameter(88, "CssClass", "e-outline e-small");
            builder.AddComponentParameter(89, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { OpenAlternative(d); }));
            builder.AddComponentParameter(90, "Disabled", busy);
            builder.AddAttribute(91, "ChildContent", (RenderFragment)(content => content.AddContent(92, "Contraproposta")));
            builder.CloseComponent();
        }

        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// Chooses one of three states per evidence: downloaded (clickable preview), failed (retry
    /// button that re-runs LoadEvidenceAsync) or neither, which covers both queued and in-flight
    /// downloads and shows an ellipsis.
    /// </summary>
    void RenderEvidence(RenderTreeBuilder builder, IFoodDisputeResponse d, IFoodDisputeEvidenceResponse evidence)
    {
        var key = EvidenceKey(d, evidence);
        if (evidenceFiles.TryGetValue(key, out var evidenceFile))
        {
            builder.OpenElement(53, "button");
            builder.AddAttribute(54, "type", "button");
            builder.AddAttribute(55, "class", "dispute-evidence");
            // Clicking opens the viewer dialog by setting openedEvidence to this cached file.
            builder.AddAttribute(56, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { openedEvidence = evidenceFile; }));
            builder.AddAttribute(57, Scope);
            // Images are previewed inline from their data URL; any other content type gets a
            // generic "Arquivo" label.
            if (IsImage(evidenceFile))
            {
                builder.OpenElement(58, "img");
                builder.AddAttribute(59, "src", evidenceFile.DataUrl);
                builder.AddAttribute(60, "alt", "Evidência");
                builder.AddAttribute(61, Scope);
                builder.CloseElement();
            }
            else
            {
                builder.AddMarkupContent(62, $"<span {Scope}>Arquivo</span>");
            }

            builder.CloseElement();
        }
        else if (evidenceErrors.Contains(key))
        {
            builder.OpenElement(63, "button");
            builder.AddAttribute(64, "type", "button");
            builder.AddAttribute(65, "class", "dispute-evidence");
            builder.AddAttribute(66, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => LoadEvidenceAsync(d, evidence)));
            builder.AddAttribute(67, Scope);
            builder.AddContent(68, "Tentar de novo");
            builder.CloseElement();
        }
        else
        {
            builder.AddMarkupContent(69, $"<span class=\"dispute-evidence\" {Scope}>...</span>");
        }
    }

    /// <summary>
    /// Body of the viewer: images by "image/" prefix, videos by a case-insensitive "video/" prefix
    /// with player controls, anything else as an unsupported message; nothing renders when no file
    /// is open.
    /// </summary>
    void RenderOpenedEvidence(RenderTreeBuilder builder)
    {
        if (openedEvidence is not { } evidenceFile)
        {
            return;
        }

        if (IsImage(evidenceFile))
        {
            builder.OpenElement(109, "img");
            builder.AddAttribute(110, "class", "dispute-evidence-large");
            builder.AddAttribute(111, "src", evidenceFile.DataUrl);
            builder.AddAttribute(112, "alt", "Evidência");
            builder.AddAttribute(113, Scope);
            builder.CloseElement();
        }
        else if (evidenceFile.ContentType.StartsWith("video/", StringComparison.OrdinalIgnoreCase))
        {
            builder.OpenElement(114, "video");
            builder.AddAttribute(115, "class", "dispute-evidence-large");
            builder.AddAttribute(116, "src", evidenceFile.DataUrl);
            builder.AddAttribute(117, "controls");
            builder.AddAttribute(118, Scope);
            builder.CloseElement();
        }
        else
        {
            builder.AddMarkupContent(119, $"<span {Scope}>Formato não suportado.</span>");
        }
    }

    /// <summary>
    /// Form body for alternativeFor: one option button per allowed kind, then the amount box for
    /// refund or benefit, or minute and reason choices for extra time; nothing renders before
    /// OpenAlternative sets a dispute.
    /// </summary>
    void RenderAlternativeContent(RenderTreeBuilder builder)
    {
        if (alternativeFor is not { } d)
        {
            return;
        }

        builder.OpenElement(134, "div");
        builder.AddAttribute(135, "class", "cg-option-list");
        builder.AddAttribute(136, Scope);
        foreach (var type in Types(d))
        {
            builder.OpenElement(137, "button");
            builder.AddAttribute(138, "type", "button");
            builder.AddAttribute(139, "class", "cg-option " + (alternativeType == type ? "selected" : ""));
            builder.AddAttribute(140, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { alternativeType = type; }));
            builder.AddAttribute(141, Scope);
            builder.AddContent(142, TypeText(type, d));
            builder.CloseElement();
        }

        // The amount is kept when switching between refund and benefit, so CanSendAlternative
        // rechecks it against the new limit: with refund max 30 and benefit max 10, an amount of
        // 20 entered as refund disables Enviar after switching to benefit.
        if (alternativeType is IFoodDisputeAlternativeType.Refund or IFoodDisputeAlternativeType.Benefit)
        {
            builder.AddMarkupContent(143, $"<label class=\"dispute-label\" {Scope}>Valor (R$)</label>\n");
            builder.OpenComponent<SfNumericTextBox<decimal?>>(144);
            builder.AddComponentParameter(145, "Min", (decimal?)0.01m);
            // The limit follows the selected kind through MaxAmount, with 0.01 as the lowest value
            // accepted by the box.
            builder.AddComponentParameter(146, "Max", (decimal?)MaxAmount(d));
            builder.AddComponentParameter(147, "Format", "N2");
            builder.AddComponentParameter(148, "Decimals", (int?)2);
            builder.AddComponentParameter(149, "Value", alternativeAmount);
            builder.AddComponentParameter(150, "ValueChanged",
                EventCallback.Factory.Create<decimal?>(this, (decimal? value) => alternativeAmount = value));
            // Supplies the bound field expression alongside Value and ValueChanged, as Blazor's
            // two-way binding pattern expects.
            builder.AddComponentParameter(151, "ValueExpression", (Expression<Func<decimal?>>)(() => alternativeAmount));
            builder.CloseComponent();
        }

        if (alternativeType == IFoodDisputeAlternativeType.AdditionalTime)
        {
            builder.AddMarkupContent(152, $"<label class=\"dispute-label\" {Scope}>Minutos</label>\n");
            builder.OpenElement(153, "div");
            builder.AddAttribute(154, "class", "cg-option-list");
            builder.AddAttribute(155, Scope);
            // Minutes and reasons come from the dispute itself; the selected button gets the
            // "selected" class by equality with the stored value.
            foreach (var minutes in d.AdditionalTimeMinutes)
            {
                builder.OpenElement(156, "button");
                builder.AddAttribute(157, "type", "button");
                builder.AddAttribute(158, "class", "cg-option " + (alternativeMinutes == minutes ? "selected" : ""));
                builder.AddAttribute(159, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { alternativeMinutes = minutes; }));
                builder.AddAttribute(160, Scope);
                builder.AddContent(161, minutes);
                builder.AddContent(162, " min");
                builder.CloseElement();
            }

            builder.CloseElement();
            builder.AddMarkupContent(164, $"<label class=\"dispute-label\" {Scope}>Motivo</label>\n");
            builder.OpenElement(165, "div");
            builder.AddAttribute(166, "class", "cg-option-list");
            builder.AddAttribute(167, Scope);
            foreach (var reason in d.AdditionalTimeReasons)
            {
                builder.OpenElement(168, "button");
                builder.AddAttribute(169, "type", "button");
                builder.AddAttribute(170, "class", "cg-option " + (alternativeReason == reason ? "selected" : ""));
                builder.AddAttribute(171, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { alternativeReason = reason; }));
                builder.AddAttribute(172, Scope);
                builder.AddContent(173, IFoodDisputeDisplay.ReasonText(reason));
                builder.CloseElement();
            }

            builder.CloseElement();
        }

        builder.CloseElement();
    }

    /// <summary>
    /// Voltar only hides the dialog and keeps the form state; Enviar is enabled only when nothing
    /// is busy and CanSendAlternative holds.
    /// </summary>
    void RenderAlternativeFooter(RenderTreeBuilder builder)
    {
        builder.OpenComponent<SfButton>(175);
        builder.AddComponentParameter(176, "CssClass", "e-flat");
        builder.AddComponentParameter(177, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { showAlternative = false; }));
        builder.AddAttribute(178, "ChildContent", (RenderFragment)(content => content.AddContent(179, "Voltar")));
        builder.CloseComponent();
        builder.AddMarkupContent(180, " ");
        builder.OpenComponent<SfButton>(181);
        builder.AddComponentParameter(182, "CssClass", "e-primary");
        builder.AddComponentParameter(183, "Disabled", busy || !CanSendAlternative);
        builder.AddComponentParameter(184, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, SendAlternativeAsync));
        builder.AddAttribute(185, "ChildContent", (RenderFragment)(content => content.AddContent(186, "Enviar")));
        builder.CloseComponent();
    }

    /// <summary>
    /// The first load runs at initialization; parents can call ReloadAsync later to refresh.
    /// </summary>
    protected override Task OnInitializedAsync() => ReloadAsync();

    /// <summary>
    /// Order matters: the list is replaced, stale cache is pruned, the list is rendered, and only
    /// then are evidence downloads started.
    /// </summary>
    public async Task ReloadAsync()
    {
        // Offline, nothing is fetched and the current list stays as it is.
        if (!Connectivity.IsOnline)
        {
            return;
        }

        disputes = await IFoodService.GetOpenDisputesAsync();
        PruneEvidences();
        // Goes through InvokeAsync so a call from outside the component's dispatcher still renders
        // safely.
        await InvokeAsync(StateHasChanged);
        // Started without awaiting so the list shows before evidence arrives.
        _ = LoadMissingEvidencesAsync();
    }

    /// <summary>
    /// Keeps the evidence cache and error set limited to evidence of disputes still open, and
    /// closes the viewer if its file was dropped.
    /// </summary>
    void PruneEvidences()
    {
        // Set of "disputeId/evidenceId" keys for every evidence of the current disputes; disputes
        // with null Evidences add none.
        var open = disputes
            .SelectMany(d => (d.Evidences ?? []).Select(e => EvidenceKey(d, e))).ToHashSet();
        foreach (var key in evidenceFiles.Keys.Where(k => !open.Contains(k)).ToList())
        {
            evidenceFiles.Remove(key);
        }

        evidenceErrors.RemoveWhere(k => !open.Contains(k));
        // The viewer is closed when no cached entry still equals the opened file.
        if (openedEvidence != null && !evidenceFiles.ContainsValue(openedEvidence))
        {
            openedEvidence = null;
        }
    }

    /// <summary>
    /// Walks every evidence of every dispute and downloads, one at a time, those neither cached nor
    /// marked failed.
    /// </summary>
    async Task LoadMissingEvidencesAsync()
    {
        if (loadingEvidences)
        {
            return;
        }

        loadingEvidences = true;
        try
        {
            // Iterates a copy taken when the sweep starts, so a reload replacing the list
            // mid-sweep doesn't affect the loop.
            foreach (var dispute in disputes.ToList())
            {
                foreach (var evidence in dispute.Evidences ?? [])
                {
                    // Checked before each download so disposal or losing the connection ends the
                    // sweep early; the finally still clears the guard.
                    if (disposed || !Connectivity.IsOnline)
                    {
                        return;
                    }

                    var key = EvidenceKey(dispute, evidence);
                    if (!evidenceFiles.ContainsKey(key) && !evidenceErrors.Contains(key))
                    {
                        await LoadEvidenceAsync(dispute, evidence);
                    }
                }
            }
        }
        finally
        {
            loadingEvidences = false;
        }
    }

    /// <summary>
    /// Cache key joining both ids with a slash, e.g. dispute D and evidence E give "D/E", so equal
    /// evidence ids under different disputes stay apart.
    /// </summary>
    static string EvidenceKey(IFoodDisputeResponse d, IFoodDisputeEvidenceResponse evidence) =>
        $"{d.DisputeId}/{evidence.Id}";

    static bool IsImage(DisputeEvidenceFile file) =>
        file.ContentType.StartsWith("image/", StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// Downloads one evidence, used by the sweep and by the retry button, and re-renders afterwards
    /// unless disposed.
    /// </summary>
    async Task LoadEvidenceAsync(
        IFoodDisputeResponse d, IFoodDisputeEvidenceResponse evidence)
    {
        var key = EvidenceKey(d, evidence);
        // Offline marks the key as failed so the retry button appears instead of an endless
        // ellipsis.
        if (!Connectivity.IsOnline)
        {
            evidenceErrors.Add(key);
            return;
        }

        // A false Add means a download for this key is already running, so this call does nothing.
        if (!evidenceLoading.Add(key))
        {
            return;
        }

        // Clearing the error first makes a retried item show the ellipsis while it loads.
        evidenceErrors.Remove(key);
        try
        {
            var result = await IFoodService.GetDisputeEvidenceAsync(d.DisputeId, evidence.Id);
            if (!result.Success || result.Data == null)
            {
                evidenceErrors.Add(key);
                return;
            }

            // The dispute may have been resolved and dropped by a reload during the await; its
            // file is then not cached.
            if (disputes.Any(x => x.DisputeId == d.DisputeId))
            {
                evidenceFiles[key] = result.Data;
            }
        }
        finally
        {
            evidenceLoading.Remove(key);
            // The finally runs on every path, including a failed result, so the in-flight mark is
            // always removed and the new state is shown.
            if (!disposed)
            {
                await InvokeAsync(StateHasChanged);
            }
        }
    }

    /// <summary>
    /// Item summary: quantity 2 with reason "R" gives "2x (R)", a blank reason gives "2x".
    /// </summary>
    static string ItemText(IFoodDisputeItemResponse item) =>
        string.IsNullOrWhiteSpace(item.Reason)
            ? $"{item.Quantity}x"
            : $"{item.Quantity}x ({item.Reason})";

    // Ações de contraproposta que a disputa permite.
    static bool HasAlternatives(IFoodDisputeResponse d) => Types(d).Count > 0;

    /// <summary>
    /// Allowed counterproposal kinds in a fixed order: refund and benefit when their limit is above
    /// zero (a null limit excludes them), extra time when any minute option exists.
    /// </summary>
    static List<IFoodDisputeAlternativeType> Types(IFoodDisputeResponse d)
    {
        var types = new List<IFoodDisputeAlternativeType>();
        if (d.RefundMaxAmount > 0)
        {
            types.Add(IFoodDisputeAlternativeType.Refund);
        }

        if (d.BenefitMaxAmount > 0)
        {
            types.Add(IFoodDisputeAlternativeType.Benefit);
        }

        if (d.AdditionalTimeMinutes.Count > 0)
        {
            types.Add(IFoodDisputeAlternativeType.AdditionalTime);
        }

        return types;
    }

    /// <summary>
    /// Option label; the default arm covers extra time.
    /// </summary>
    static string TypeText(IFoodDisputeAlternativeType type, IFoodDisputeResponse d) => type switch
    {
        IFoodDisputeAlternativeType.Refund => $"Reembolso (até R$ {d.RefundMaxAmount:N2})",
        IFoodDisputeAlternativeType.Benefit => $"Crédito iFood (até R$ {d.BenefitMaxAmount:N2})",
        _ => "Mais tempo",
    };

    /// <summary>
    /// Limit for the selected kind: benefit uses its own maximum, any other selection, including
    /// none, uses the refund maximum, and a null maximum gives 0.
    /// </summary>
    decimal MaxAmount(IFoodDisputeResponse d) => alternativeType == IFoodDisputeAlternativeType.Benefit
        ? d.BenefitMaxAmount ?? 0
        : d.RefundMaxAmount ?? 0;

    /// <summary>
    /// Sending needs a dispute and a complete form: with a limit of 25.00, an amount of 25.00
    /// passes while 25.01, 0 or none fail; extra time needs both minutes and a reason.
    /// </summary>
    bool CanSendAlternative => alternativeFor is { } d && alternativeType switch
    {
        IFoodDisputeAlternativeType.Refund or IFoodDisputeAlternativeType.Benefit =>
            alternativeAmount is > 0 and { } v && v <= MaxAmount(d),
        IFoodDisputeAlternativeType.AdditionalTime =>
            alternativeMinutes.HasValue && alternativeReason != null,
        _ => false,
    };

    /// <summary>
    /// Turns reason codes into dialog options paired with their display text.
    /// </summary>
    static List<ReasonOption> Options(IEnumerable<string> reasons) =>
        reasons.Select(r => new ReasonOption(r, IFoodDisputeDisplay.ReasonText(r))).ToList();

    /// <summary>
    /// Shows an error toast when offline, so each caller can simply return on false.
    /// </summary>
    bool EnsureOnline()
    {
        if (Connectivity.IsOnline)
        {
            return true;
        }

        Toast.Error("Sem conexão com o servidor.");
        return false;
    }

    /// <summary>
    /// Takes busy before asking, which disables the other buttons while the dialog is open; the
    /// finally releases it on cancel and after RunAsync.
    /// </summary>
    async Task AcceptAsync(IFoodDisputeResponse d)
    {
        if (busy || !EnsureOnline())
        {
            return;
        }

        busy = true;
        try
        {
            string? reason = null;
            // With accept reasons the user must pick one and its code is sent; with none a plain
            // confirmation is asked and a null reason is sent; a null choice or a declined
            // confirmation ends the action without calling the service.
            if (d.AcceptReasons.Count > 0)
            {
                var chosen = await reasonDialog!.ChooseAsync(
                    Options(d.AcceptReasons), "Aceitar disputa", "Aceitar");
                if (chosen == null)
                {
                    return;
                }

                reason = chosen.Code;
            }
            else if (!await Toast.ConfirmAsync("Aceitar esta disputa?", "Disputa iFood", "Aceitar", "Voltar"))
            {
                return;
            }

            await RunAsync(() => IFoodService.AcceptDisputeAsync(d.DisputeId, reason), "Disputa aceita.");
        }
        finally
        {
            busy = false;
        }
    }

    /// <summary>
    /// Rejecting always asks for a reason from the list allowed for the dispute's handshake type,
    /// and a null choice ends without a call.
    /// </summary>
    async Task RejectAsync(IFoodDisputeResponse d)
    {
        if (busy || !EnsureOnline())
        {
            return;
        }

        busy = true;
        try
        {
            var chosen = await reasonDialog!.ChooseAsync(
                Options(IFoodDisputeReasons.RejectFor(d.HandshakeType)), "Recusar disputa", "Recusar");
            if (chosen == null)
            {
                return;
            }

            await RunAsync(() => IFoodService.RejectDisputeAsync(d.DisputeId, chosen.Code), "Disputa recusada.");
        }
        finally
        {
            busy = false;
        }
    }

    /// <summary>
    /// Prepares the counterproposal form for one dispute and shows it; unlike accept and reject it
    /// doesn't take busy, since nothing is sent yet.
    /// </summary>
    void OpenAlternative(IFoodDisputeResponse d)
    {
        if (!EnsureOnline())
        {
            return;
        }

        alternativeFor = d;
        alternativeType = Types(d).Count == 1 ? Types(d)[0] : null; // uma só: já pré-seleciona
        alternativeAmount = null;
        alternativeMinutes = null;
        // A single reason option is preselected the same way, so extra time then needs only a
        // minute choice.
        alternativeReason = d.AdditionalTimeReasons.Count == 1 ? d.AdditionalTimeReasons[0] : null;
        showAlternative = true;
    }

    /// <summary>
    /// Relies on Enviar being enabled only when CanSendAlternative holds; here it only requires a
    /// dispute and a selected kind.
    /// </summary>
    async Task SendAlternativeAsync()
    {
        if (busy || alternativeFor is not { } d || alternativeType is not { } type)
        {
            return;
        }

        // Fields not used by the chosen kind are sent as null: amount only for refund or benefit,
        // minutes and reason only for extra time.
        var request = new IFoodDisputeAlternativeRequest(
            type,
            type == IFoodDisputeAlternativeType.AdditionalTime ? null : alternativeAmount,
            type == IFoodDisputeAlternativeType.AdditionalTime ? alternativeMinutes : null,
            type == IFoodDisputeAlternativeType.AdditionalTime ? alternativeReason : null);

        // The dialog closes before the request so the result is shown by toast on the panel.
        showAlternative = false;

        await RunAsync(
            () => IFoodService.ProposeDisputeAlternativeAsync(d.DisputeId, request),
            "Contraproposta enviada.");
    }

    /// <summary>
    /// Runs one answer call: checks the connection again, since it can drop while a dialog waited,
    /// disables the buttons, reports success or the error text and reloads the list.
    /// </summary>
    async Task RunAsync(Func<Task<ApiResult<bool>>> action, string success)
    {
        if (!EnsureOnline())
        {
            return;
        }

        // Rendered right away so the buttons are disabled during the request.
        busy = true;
        StateHasChanged();
        try
        {
            var result = await action();
            if (result.Success)
            {
                Toast.Success(success);
            }
            else
            {
                Toast.Error(result.ErrorMessage ?? "Não foi possível responder a disputa.");
            }

            // Reloads after success and failure alike so the list matches the server's state
            // either way.
            await ReloadAsync();
        }
        finally
        {
            // Cleared and rendered in the finally so the buttons come back even if the call
            // throws.
            busy = false;
            StateHasChanged();
        }
    }

    /// <summary>
    /// Only raises the flag; downloads already running finish but skip their re-render.
    /// </summary>
    public void Dispose() => disposed = true;
}
