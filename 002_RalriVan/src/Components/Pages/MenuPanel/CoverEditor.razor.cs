/*
 * Renders a cover-image editor. With an image URL it shows a preview frame the user drags to
 * reposition, a zoom slider and a phone/desktop preview switch; without one it shows an empty
 * frame that opens a file picker. Focus and zoom are kept in local fields seeded from the
 * parameters. Each committed change, either a drag reported from JavaScript through MovedAsync or
 * a released slider, goes to the parent through OnChange as one request carrying all three values.
 * Picked files pass through ImageFiles.ShrinkAsync before OnPick gets them, and the drag handler
 * is attached after the first render with an object reference that Dispose releases.
 */
using RalriVan.Services.Notification.Interfaces;
using RalriVan.Shared.Models.Company;
using RalriVan.Shared.Rules;
using RalriVan.Utilities;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using Syncfusion.Blazor.Spinner;
using System.Globalization;

namespace RalriVan.Components.Pages.MenuPanel
{
    public class CoverEditor : ComponentBase, IDisposable
    {
        // Scoped-CSS marker shared with the component's stylesheet.
        private const string Scope = "b-2h482pd73x";

        /// <summary>
        /// Null or empty switches the whole component to the empty picker frame through HasImage.
        /// </summary>
        [Parameter] public string? Url { get; set; }
        /// <summary>
        /// FocusX, FocusY and Zoom are copied into the local fields only when the triple differs
        /// from the last one received (see OnParametersSet).
        /// </summary>
        [Parameter] public decimal FocusX { get; set; }
        [Parameter] public decimal FocusY { get; set; }
        [Parameter] public decimal Zoom { get; set; }
        /// <summary>
        /// Busy is combined with the local processing flag in Working, which disables every input
        /// and shows the spinner.
        /// </summary>
        [Parameter] public bool Busy { get; set; }
        /// <summary>
        /// Fires with the full focus-and-zoom triple after a drag reported by JavaScript or a
        /// released slider, not on every slider input.
        /// </summary>
        [Parameter] public EventCallback<UpdateCompanyCoverFocusRequest> OnChange { get; set; }
        [Parameter] public EventCallback<IBrowserFile> OnPick { get; set; }
        [Parameter] public EventCallback OnRemove { get; set; }

        [Inject] private IToastService Toast { get; set; } = default!;
        [Inject] private IJSRuntime JS { get; set; } = default!;

        /// <summary>
        /// Filled by the element reference capture on the outer div, so it only holds a usable
        /// value after the first render.
        /// </summary>
        private ElementReference root;
        /// <summary>
        /// Created once on the first render and released in Dispose; it stays null if that render
        /// never completed.
        /// </summary>
        private DotNetObjectReference<CoverEditor>? selfRef;

        // The parent echoes these back after every change; that echo must not rewind a
        // pointer move or zoom step that arrived after the change it is reporting.
        private decimal focusX, focusY, zoom;
        /// <summary>
        /// Null until the first OnParametersSet, so the first parameters always apply. Example:
        /// received is (50, 50, 1) and the user drags to (30, 40); if the parent then re-renders
        /// with only Busy changed and still passes (50, 50, 1), the local (30, 40) is kept.
        /// </summary>
        private (decimal X, decimal Y, decimal Zoom)? received;

        /// <summary>
        /// Preview mode only: it picks the frame's CSS class and is never sent to the parent. False
        /// means the phone frame.
        /// </summary>
        private bool desktop;
        private bool processing;

        private bool HasImage => !string.IsNullOrEmpty(Url);
        private bool Working => Busy || processing;
        /// <summary>
        /// Built from the local values, so the preview follows slider input before the parent hears
        /// of it.
        /// </summary>
        private string Style => MenuCoverRules.Style(focusX, focusY, zoom);

        /// <summary>
        /// Sequence numbers are fixed per source position and Blazor's diffing depends on them, so
        /// keep each one unique and unchanged when editing this tree.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "cf");
            // A name-only attribute renders as a valueless attribute, which the scoped stylesheet
            // matches on. Every styled element carries it, including those inside markup strings.
            builder.AddAttribute(2, Scope);
            builder.AddElementReferenceCapture(3, element => root = element);

            if (HasImage)
            {
                // Preview frame with the draggable image and its actions.
                builder.OpenElement(4, "div");
                builder.AddAttribute(5, "class", "cf-frame " + (desktop ? "cf-desktop" : "cf-phone"));
                // The JavaScript drag handler finds the frame and image by these data- markers and
                // reads the starting values from data-x, data-y and data-zoom.
                builder.AddAttribute(6, "data-cover-drag");
                // Invariant formatting keeps a dot as the decimal separator whatever the server
                // culture is, so 0.5 never becomes "0,5".
                builder.AddAttribute(7, "data-x", Invariant(focusX));
                builder.AddAttribute(8, "data-y", Invariant(focusY));
                builder.AddAttribute(9, "data-zoom", Invariant(zoom));
                builder.AddAttribute(10, "title", "Arraste para ajustar");
                builder.AddAttribute(11, Scope);

                builder.OpenElement(12, "img");
                builder.AddAttribute(13, "data-cover-img");
                builder.AddAttribute(14, "src", Url);
                builder.AddAttribute(15, "alt");
                builder.AddAttribute(16, "draggable", "false");
                builder.AddAttribute(17, "style", Style);
                builder.AddAttribute(18, Scope);
                builder.CloseElement();
                builder.AddMarkupContent(19, "\n            ");

                builder.OpenElement(20, "div");
                builder.AddAttribute(21, "class", "cf-actions");
                builder.AddAttribute(22, "data-cover-action");
                builder.AddAttribute(23, Scope);

                builder.OpenElement(24, "label");
                // When not working the class is "cf-action " with a trailing space, because a null
                // suffix concatenates as empty.
                builder.AddAttribute(25, "class", "cf-action " + (Working ? "cf-disabled" : null));
                builder.AddAttribute(26, "title", "Trocar");
                builder.AddAttribute(27, Scope);
                builder.AddMarkupContent(28, $"<span class=\"e-icons e-edit\" aria-hidden=\"true\" {Scope}></span>Trocar\n                    ");
                // The file input sits inside the label, so clicking the label opens the picker.
                builder.OpenComponent<InputFile>(29);
                builder.AddComponentParameter(30, "OnChange", EventCallback.Factory.Create<InputFileChangeEventArgs>(this, PickAsync));
                builder.AddComponentParameter(31, "accept", "image/*");
                builder.AddComponentParameter(32, "disabled", Working);
                builder.CloseComponent();
                builder.CloseElement();
                builder.AddMarkupContent(33, "\n                ");

                builder.OpenElement(34, "button");
                builder.AddAttribute(35, "type", "button");
                builder.AddAttribute(36, "class", "cf-action");
                builder.AddAttribute(37, "title", "Remover");
                builder.AddAttribute(38, "disabled", Working);
                builder.AddAttribute(39, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnRemove));
                builder.AddAttribute(40, Scope);
                builder.AddMarkupContent(41, $"<span class=\"e-icons e-trash\" aria-hidden=\"true\" {Scope}></span>");
                builder.CloseElement();

                builder.CloseElement();

                // The spinner is overlaid inside the frame while the parent is busy or a picked
                // file is being processed.
                if (Working)
                {
                    builder.OpenElement(42, "div");
                    builder.AddAttribute(43, "class", "cf-busy");
                    builder.AddAttribute(44, Scope);
                    builder.OpenComponent<SfSpinner>(45);
                    builder.AddComponentParameter(46, "Visible", true);
                    builder.AddComponentParameter(47, "Size", "28");
                    builder.CloseComponent();
                    builder.CloseElement();
                }

                builder.CloseElement();
                builder.AddMarkupContent(48, "\n        ");

                // Zoom slider and phone/desktop preview switch.
                builder.OpenElement(49, "div");
                builder.AddAttribute(50, "class", "cf-tools");
                builder.AddAttribute(51, Scope);
                builder.AddMarkupContent(52, $"<span class=\"e-icons e-zoom-out\" aria-hidden=\"true\" {Scope}></span>\n            ");

                builder.OpenElement(53, "input");
                builder.AddAttribute(54, "type", "range");
                // The range's limits, 1 to 3, match the clamp applied in Parse.
                builder.AddAttribute(55, "min", "1");
                builder.AddAttribute(56, "max", "3");
                builder.AddAttribute(57, "step", "0.05");
                builder.AddAttribute(58, "value", Invariant(zoom));
                builder.AddAttribute(59, "aria-label", "Zoom");
                builder.AddAttribute(60, "disabled", Working);
                // Input only updates zoom locally, so the preview redraws while the thumb moves.
                // Change fires on release and reports to the parent, giving one OnChange per
                // gesture.
                builder.AddAttribute(61, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, OnZoomInput));
                builder.AddAttribute(62, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, OnZoomChangedAsync));
                builder.AddAttribute(63, Scope);
                builder.CloseElement();
                builder.AddMarkupContent(64, $"\n            <span class=\"e-icons e-zoom-in\" aria-hidden=\"true\" {Scope}></span>\n            ");

                builder.OpenElement(65, "div");
                builder.AddAttribute(66, "class", "cf-mode");
                builder.AddAttribute(67, "role", "group");
                builder.AddAttribute(68, Scope);

                builder.OpenElement(69, "button");
                builder.AddAttribute(70, "type", "button");
                builder.AddAttribute(71, "class", desktop ? null : "on");
                builder.AddAttribute(72, "aria-pressed", desktop ? "false" : "true");
                // Both mode buttons only flip the local flag; the event's automatic re-render
                // swaps the frame class.
                builder.AddAttribute(73, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => desktop = false));
                builder.AddAttribute(74, Scope);
                builder.AddContent(75, "Celular");
                builder.CloseElement();
                builder.AddMarkupContent(76, "\n                ");

                builder.OpenElement(77, "button");
                builder.AddAttribute(78, "type", "button");
                builder.AddAttribute(79, "class", desktop ? "on" : null);
                builder.AddAttribute(80, "aria-pressed", desktop ? "true" : "false");
                builder.AddAttribute(81, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => desktop = true));
                builder.AddAttribute(82, Scope);
                builder.AddContent(83, "Computador");
                builder.CloseElement();

                builder.CloseElement();
                builder.CloseElement();
            }
            else
            {
                // Empty frame that opens the file picker.
                builder.OpenElement(84, "label");
                // The empty state always uses the phone frame, whatever the desktop flag holds.
                builder.AddAttribute(85, "class", "cf-frame cf-phone cf-empty " + (Working ? "cf-disabled" : null));
                builder.AddAttribute(86, Scope);

                if (Working)
                {
                    builder.OpenComponent<SfSpinner>(87);
                    builder.AddComponentParameter(88, "Visible", true);
                    builder.AddComponentParameter(89, "Size", "28");
                    builder.CloseComponent();
                }
                else
                {
                    builder.AddMarkupContent(90, $"<span class=\"e-icons e-image\" aria-hidden=\"true\" {Scope}></span>\n                ");
                    builder.AddMarkupContent(91, $"<span {Scope}>Escolher imagem</span>");
                }

                // Same handler as the replace picker, so both paths shrink the file and raise
                // OnPick.
                builder.OpenComponent<InputFile>(92);
                builder.AddComponentParameter(93, "OnChange", EventCallback.Factory.Create<InputFileChangeEventArgs>(this, PickAsync));
                builder.AddComponentParameter(94, "accept", "image/*");
                builder.AddComponentParameter(95, "disabled", Working);
                builder.CloseComponent();
                builder.CloseElement();
            }

            builder.CloseElement();
        }

        protected override void OnParametersSet()
        {
            var incoming = (FocusX, FocusY, Zoom);
            // Tuple equality on the nullable compares all three values, and a null received never
            // matches.
            if (received == incoming)
            {
                return;
            }

            received = incoming;
            (focusX, focusY, zoom) = incoming;
        }

        // Attaching the drag handler needs the rendered element, so it happens after the first render.
        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            // The attach call must run only once per component instance.
            if (!firstRender)
            {
                return;
            }

            selfRef = DotNetObjectReference.Create(this);
            try
            {
                // The method name is passed so the script can call MovedAsync back through selfRef
                // with new focus values.
                await JS.InvokeVoidAsync("degustCoverFocus.attach", root, selfRef, nameof(MovedAsync));
            }
            catch (JSException)
            {
                // The editor still works: pickers and the zoom slider need no JS.
            }
        }

        /// <summary>
        /// Called from JavaScript, which is why it must stay public. Zoom is taken from the local
        /// field, so the report pairs the new focus with the current zoom.
        /// </summary>
        [JSInvokable]
        public async Task MovedAsync(decimal x, decimal y)
        {
            focusX = x;
            focusY = y;
            await OnChange.InvokeAsync(new UpdateCompanyCoverFocusRequest(focusX, focusY, zoom));
        }

        private async Task PickAsync(InputFileChangeEventArgs e)
        {
            // Blazor renders at an event handler's first pending await, so this flag shows the
            // spinner and disables the inputs while the file is shrunk.
            processing = true;
            IBrowserFile file;
            try
            {
                file = await ImageFiles.ShrinkAsync(e.File, ImagePurpose.Banner);
            }
            catch (Exception)
            {
                // Any failure shows a toast and skips OnPick. The finally block still clears
                // processing.
                Toast.Error("Não foi possível abrir essa imagem. Use uma imagem JPG ou PNG.");
                return;
            }
            finally
            {
                processing = false;
            }

            // Runs after processing is cleared, so during the upload any busy display depends on
            // the parent's Busy parameter.
            await OnPick.InvokeAsync(file);
        }

        /// <summary>
        /// An unparseable value keeps the current zoom.
        /// </summary>
        private void OnZoomInput(ChangeEventArgs e) => zoom = Parse(e.Value) ?? zoom;

        private async Task OnZoomChangedAsync(ChangeEventArgs e)
        {
            zoom = Parse(e.Value) ?? zoom;
            await OnChange.InvokeAsync(new UpdateCompanyCoverFocusRequest(focusX, focusY, zoom));
        }

        /// <summary>
        /// The value is formatted to text, parsed with the invariant culture and clamped to 1–3.
        /// Example: "3.4" gives 3, "0.5" gives 1, and null or "abc" gives null.
        /// </summary>
        private static decimal? Parse(object? value) =>
            decimal.TryParse($"{value}", NumberStyles.Number, CultureInfo.InvariantCulture, out var parsed)
                ? Math.Clamp(parsed, 1m, 3m)
                : null;

        private static string Invariant(decimal value) => value.ToString(CultureInfo.InvariantCulture);

        public void Dispose()
        {
            selfRef?.Dispose();
        }
    }
}
