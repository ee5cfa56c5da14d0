/*
 * Renders a settings panel for thermal and ordinary printers: a list of saved printers, each with
 * Test, Edit and Remove buttons, and a modal form to create or edit one, plus a battery notice.
 * Printers are read from PrinterStore when the component starts and re-read after each save or
 * removal, so the list always shows the store's contents rather than the form's. Edits go into a
 * separate printerForm copy and reach the store only through SavePrinter, which checks the fields
 * and resets some settings first. Bluetooth devices, installed Windows printers, the battery state
 * (refreshed when the app resumes) and a JavaScript drag-scroll hook on the status chips feed the
 * form and the notice.
 */
using System.Linq.Expressions;
using RalriVan.Models;
using RalriVan.Services.Printing;
using RalriVan.Shared.Enums;
using RalriVan.Utilities;
using Syncfusion.Blazor.Buttons;
using Syncfusion.Blazor.DropDowns;
using Syncfusion.Blazor.Inputs;
using Syncfusion.Blazor.Notifications;
using Syncfusion.Blazor.Popups;
using Syncfusion.Blazor.SplitButtons;
using RalriVan.Services.Notification;
using RalriVan.Services.Notification.Interfaces;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;

namespace RalriVan.Components.Shared
{
    /// <summary>
    /// Builds its markup by hand in BuildRenderTree. Each OpenElement/OpenComponent call has a
    /// fixed sequence number, so the renderer's diff can match frames between renders. It
    /// implements IDisposable only to unsubscribe from the resume event.
    /// </summary>
    public class PrinterSettings : ComponentBase, IDisposable
    {
        /// <summary>
        /// Source of the OnResumed event, subscribed in OnInitialized and removed in Dispose.
        /// </summary>
        [Inject] private INotificationHubService NotificationHub { get; set; } = default!;
        /// <summary>
        /// Supplies the BatteryRestricted flag and the action that opens the phone's battery
        /// settings from the notice button.
        /// </summary>
        [Inject] private RalriVan.Services.Notification.IPlatformAlerts PlatformAlerts { get; set; } = default!;

        [Inject] private IJSRuntime JS { get; set; } = default!;

        [Inject] private IToastService Toast { get; set; } = default!;
        [Inject] private IPrintService PrintService { get; set; } = default!;
        [Inject] private IPrinterStore PrinterStore { get; set; } = default!;

        /// <summary>
        /// Scope attribute added to every element so the component's scoped CSS matches it. The raw
        /// markup strings below repeat the same attribute literally, so a change here must be made
        /// there too.
        /// </summary>
        private const string CssScope = "b-vkbp0yfmli";

        /// <summary>
        /// Snapshot of PrinterStore.GetAll(), reassigned after every save and delete instead of
        /// edited in place.
        /// </summary>
        private List<PrinterConfig> printers = new();
        private bool showPrinterModal;
        /// <summary>
        /// Working copy bound to the modal's inputs. It is replaced by a fresh object each time the
        /// modal opens, so cancelling just drops it.
        /// </summary>
        private PrinterConfig printerForm = new();
        /// <summary>
        /// Chooses the dialog header: true after OpenEditPrinter, false after OpenNewPrinter.
        /// </summary>
        private bool editingPrinter;
        /// <summary>
        /// Paper widths given as character columns per line. The list row labels any value of 48 or
        /// more as 80mm and anything lower as 58mm.
        /// </summary>
        private readonly List<PaperOption> paperOptions = new()
        {
            new(32, "58mm (32 colunas)"),
            new(48, "80mm (48 colunas)")
        };

        /// <summary>
        /// Built once per component instance from the current OS, so the connection dropdown offers
        /// only types this platform can use.
        /// </summary>
        private readonly List<ConnOption> connOptions = BuildConnOptions();

        /// <summary>
        /// Names from RawPrinterHelper.ListInstalled(), used as suggestions in the Windows printer
        /// combo boxes. AllowCustom still lets the user type a name that is not in the list.
        /// </summary>
        private List<string> installedPrinters = new();
        /// <summary>
        /// Filled by LoadPairedBtDevices and bound to the Bluetooth dropdown, with Address as the
        /// value.
        /// </summary>
        private List<BtDevice> pairedBtDevices = new();
        /// <summary>
        /// Id of the printer whose test print is running. It disables that row's Test button and
        /// changes its label until TestPrinter finishes.
        /// </summary>
        private Guid testingId = Guid.Empty;

        /// <summary>
        /// Order statuses offered as chips for extra full-order printing. The array order is the
        /// order the chips appear in.
        /// </summary>
        private static readonly OrderStatus[] autoPrintStatusOptions = new[]
        {
            OrderStatus.InPreparation, OrderStatus.OutForDelivery,
            OrderStatus.ReadyForDelivery
        };

        /// <summary>
        /// Top-level layout: an optional battery notice, the SectionPanel holding the printer list,
        /// then the modal dialog. The dialog is always in the tree and shown or hidden through its
        /// Visible parameter.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Shown only when the battery is restricted and at least one printer would print on
            // its own, because only unattended printing is delayed by the restriction.
            if (ShowBatteryNotice)
            {
                builder.OpenElement(0, "div");
                builder.AddAttribute(1, "class", "battery-notice");
                builder.AddAttribute(2, CssScope);
                builder.AddMarkupContent(3, "<svg class=\"battery-icon\" viewBox=\"0 0 24 24\" aria-hidden=\"true\" b-vkbp0yfmli><rect x=\"3\" y=\"7\" width=\"16\" height=\"10\" rx=\"2\" b-vkbp0yfmli></rect><path d=\"M21 11v2\" b-vkbp0yfmli></path><path d=\"M7 10v4\" b-vkbp0yfmli></path></svg> ");
                builder.AddMarkupContent(4, "<div class=\"battery-text\" b-vkbp0yfmli><strong b-vkbp0yfmli>Impressão com a tela apagada</strong> <span b-vkbp0yfmli>O celular está economizando bateria do RalriVan e pode atrasar a impressão automática. Em <b b-vkbp0yfmli>Bateria</b>, escolha <b b-vkbp0yfmli>Sem restrições</b>.</span></div> ");
                builder.OpenComponent<SfButton>(5);
                builder.AddComponentParameter(6, "CssClass", "e-primary battery-action");
                // Passes the platform method directly as the click handler, so pressing the button
                // opens the OS battery settings.
                builder.AddComponentParameter(7, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, PlatformAlerts.OpenBatterySettings));
                builder.AddAttribute(8, "ChildContent", (RenderFragment)(content => content.AddContent(9, "Liberar")));
                builder.CloseComponent();
                builder.CloseElement();
            }

            builder.OpenComponent<SectionPanel>(10);
            builder.AddComponentParameter(11, "Title", "Impressoras térmicas (ESC/POS)");
            builder.AddComponentParameter(12, "Subtitle", "No Windows: impressora do Windows (USB/Bluetooth) ou rede (IP, porta 9100). No Android: Bluetooth pareado ou rede.");
            // Two ways to add a printer: a regular button (hidden on mobile by its pn-hide-mobile
            // class) and a floating menu item. Both call OpenNewPrinter.
            builder.AddAttribute(13, "Actions", (RenderFragment)(actions =>
            {
                actions.OpenComponent<SfButton>(14);
                actions.AddComponentParameter(15, "CssClass", "e-primary pn-hide-mobile");
                actions.AddComponentParameter(16, "IconCss", "e-icons e-plus");
                actions.AddComponentParameter(17, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OpenNewPrinter));
                actions.AddAttribute(18, "ChildContent", (RenderFragment)(content => content.AddContent(19, "Nova impressora")));
                actions.CloseComponent();
                actions.AddMarkupContent(20, " ");
                actions.OpenComponent<FabMenu>(21);
                actions.AddAttribute(22, "ChildContent", (RenderFragment)(menu =>
                {
                    menu.OpenComponent<FabMenuItem>(23);
                    menu.AddComponentParameter(24, "Label", "Nova impressora");
                    menu.AddComponentParameter(25, "OnClick", EventCallback.Factory.Create(this, OpenNewPrinter));
                    menu.CloseComponent();
                }));
                actions.CloseComponent();
            }));
            // The list body is drawn by RenderPrinterList, which runs again on every render of
            // this component.
            builder.AddAttribute(26, "ChildContent", (RenderFragment)RenderPrinterList);
            builder.CloseComponent();
            builder.AddMarkupContent(69, " ");

            // The modal holds the create/edit form. The Cancel button, the close icon and a
            // successful save all set showPrinterModal to false.
            builder.OpenComponent<SfDialog>(70);
            builder.AddComponentParameter(71, "Width", "min(460px, 94vw)");
            builder.AddComponentParameter(72, "IsModal", true);
            builder.AddComponentParameter(73, "ShowCloseIcon", true);
            builder.AddComponentParameter(74, "Header", editingPrinter ? "Editar impressora" : "Nova impressora");
            builder.AddComponentParameter(75, "Visible", showPrinterModal);
            // Keeps showPrinterModal in step when the dialog closes itself, for example through
            // the close icon. Without it, the next render would pass Visible=true again.
            builder.AddComponentParameter(76, "VisibleChanged", EventCallback.Factory.Create<bool>(this, value => showPrinterModal = value));
            builder.AddAttribute(77, "ChildContent", (RenderFragment)(dialog =>
            {
                dialog.OpenComponent<DialogEvents>(78);
                // Attaches the drag-scroll script to the status chips once the dialog has opened.
                // OnAfterRenderAsync covers later renders while the dialog stays open.
                dialog.AddComponentParameter(79, "Opened", EventCallback.Factory.Create<Syncfusion.Blazor.Popups.OpenEventArgs>(this,
                    new Func<Syncfusion.Blazor.Popups.OpenEventArgs, Task>(_ => AttachStatusChipsAsync())));
                dialog.CloseComponent();
                dialog.AddMarkupContent(80, " ");
                dialog.OpenComponent<DialogTemplates>(81);
                // The form and footer are delegate fragments, so they read printerForm's current
                // values each time the dialog content renders.
                dialog.AddAttribute(82, "Content", (RenderFragment)RenderPrinterForm);
                dialog.AddAttribute(241, "FooterTemplate", (RenderFragment)RenderDialogFooter);
                dialog.CloseComponent();
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// Renders one row per saved printer, or a single empty-state line when there are none.
        /// </summary>
        private void RenderPrinterList(RenderTreeBuilder builder)
        {
            if (printers.Count == 0)
            {
                builder.AddMarkupContent(27, "<p class=\"field-label\" b-vkbp0yfmli>Nenhuma impressora cadastrada.</p>");
                return;
            }

            builder.OpenElement(28, "div");
            builder.AddAttribute(29, "class", "printer-list");
            builder.AddAttribute(30, CssScope);
            // Each lambda below captures its own p from the foreach, so every row's buttons act on
            // that row's printer.
            foreach (var p in printers)
            {
                builder.OpenElement(31, "div");
                builder.AddAttribute(32, "class", "printer-row");
                builder.AddAttribute(33, CssScope);

                builder.OpenElement(34, "div");
                builder.AddAttribute(35, "class", "printer-info");
                builder.AddAttribute(36, CssScope);
                builder.OpenElement(37, "strong");
                builder.AddAttribute(38, CssScope);
                builder.AddContent(39, p.Name);
                builder.CloseElement();
                builder.AddMarkupContent(40, " ");
                builder.OpenElement(41, "span");
                builder.AddAttribute(42, CssScope);
                var connection = p.ConnectionType switch
                {
                    PrinterConnectionType.Network => $"Rede {p.Host}:{p.Port}",
                    PrinterConnectionType.Bluetooth => "Bluetooth: " + (p.PrinterName ?? p.BluetoothAddress),
                    PrinterConnectionType.SystemPrinter => string.IsNullOrWhiteSpace(p.PrinterName)
                        ? "Impressora comum"
                        : "Impressora comum: " + p.PrinterName,
                    _ => "Windows: " + p.PrinterName
                };
                builder.AddContent(43, connection);
                builder.AddMarkupContent(44, " · ");
                // System printers always show A4. Otherwise Columns 48 shows 80mm and Columns 32
                // shows 58mm.
                builder.AddContent(45, p.ConnectionType == PrinterConnectionType.SystemPrinter ? "A4" : p.Columns >= 48 ? "80mm" : "58mm");
                // PrinterEventsSummary never returns empty, so in practice the " · " separator is
                // always added.
                var events = PrinterEventsSummary(p);
                builder.AddContent(46, string.IsNullOrEmpty(events) ? "" : " · " + events);
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(47, " ");

                builder.OpenElement(48, "div");
                builder.AddAttribute(49, "class", "printer-actions");
                builder.AddAttribute(50, CssScope);

                builder.OpenComponent<SfButton>(51);
                builder.AddComponentParameter(52, "CssClass", "e-flat");
                // Wrapped in Func<Task> so the EventCallback awaits TestPrinter and re-renders
                // when it completes.
                builder.AddComponentParameter(53, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, new Func<Task>(() => TestPrinter(p))));
                // Compared per row, so only the printer being tested has its Test button disabled.
                builder.AddComponentParameter(54, "Disabled", testingId == p.Id);
                builder.AddAttribute(55, "ChildContent", (RenderFragment)(content =>
                    content.AddContent(56, testingId == p.Id ? "Testando..." : "Testar")));
                builder.CloseComponent();
                builder.AddMarkupContent(57, " ");

                builder.OpenComponent<SfButton>(58);
                builder.AddComponentParameter(59, "CssClass", "e-flat");
                builder.AddComponentParameter(60, "IconCss", "e-icons e-edit");
                // Opens the modal with a copy of this printer, not the stored object.
                builder.AddComponentParameter(61, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OpenEditPrinter(p)));
                builder.AddComponentParameter(62, "Title", "Editar");
                builder.CloseComponent();
                builder.AddMarkupContent(63, " ");

                builder.OpenComponent<SfButton>(64);
                builder.AddComponentParameter(65, "CssClass", "e-flat e-danger");
                builder.AddComponentParameter(66, "IconCss", "e-icons e-trash");
                // DeletePrinter asks for confirmation before removing anything.
                builder.AddComponentParameter(67, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, new Func<Task>(() => DeletePrinter(p))));
                builder.AddComponentParameter(68, "Title", "Remover");
                builder.CloseComponent();

                builder.CloseElement();
                builder.CloseElement();
            }
            builder.CloseElement();
        }

        /// <summary>
        /// Form fields change with printerForm.ConnectionType. Because the dropdown's ValueChanged
        /// sets that property and re-renders, switching the type swaps the fields below right away.
        /// </summary>
        private void RenderPrinterForm(RenderTreeBuilder builder)
        {
            builder.OpenElement(83, "div");
            builder.AddAttribute(84, "class", "form-grid");
            builder.AddAttribute(85, CssScope);

            builder.OpenElement(86, "div");
            builder.AddAttribute(87, "class", "field");
            builder.AddAttribute(88, CssScope);
            builder.AddMarkupContent(89, "<span class=\"field-label\" b-vkbp0yfmli>Nome</span> ");
            builder.OpenComponent<SfTextBox>(90);
            builder.AddComponentParameter(91, "Value", printerForm.Name);
            builder.AddComponentParameter(92, "ValueChanged", EventCallback.Factory.Create<string>(this, value => printerForm.Name = value));
            // The ValueExpression passed with each Value/ValueChanged pair names the bound
            // property, as two-way binding expects from input components.
            builder.AddComponentParameter(93, "ValueExpression", (Expression<Func<string>>)(() => printerForm.Name));
            builder.CloseComponent();
            builder.CloseElement();
            builder.AddMarkupContent(94, " ");

            builder.OpenElement(95, "div");
            builder.AddAttribute(96, "class", "field");
            builder.AddAttribute(97, CssScope);
            builder.AddMarkupContent(98, "<span class=\"field-label\" b-vkbp0yfmli>Conexão</span> ");
            // The dropdown's value is the enum. Its field settings map "Value" and "Label" by
            // string to ConnOption's property names, so renaming those properties breaks the
            // binding silently.
            builder.OpenComponent<SfDropDownList<PrinterConnectionType, ConnOption>>(99);
            builder.AddComponentParameter(100, "DataSource", (IEnumerable<ConnOption>)connOptions);
            builder.AddComponentParameter(101, "Value", printerForm.ConnectionType);
            builder.AddComponentParameter(102, "ValueChanged", EventCallback.Factory.Create<PrinterConnectionType>(this, value => printerForm.ConnectionType = value));
            builder.AddComponentParameter(103, "ValueExpression", (Expression<Func<PrinterConnectionType>>)(() => printerForm.ConnectionType));
            builder.AddAttribute(104, "ChildContent", (RenderFragment)(settings =>
            {
                settings.OpenComponent<DropDownListFieldSettings>(105);
                settings.AddComponentParameter(106, "Value", "Value");
                settings.AddComponentParameter(107, "Text", "Label");
                settings.CloseComponent();
            }));
            builder.CloseComponent();
            builder.CloseElement();

            // A system printer gets a name field only on Windows. On other platforms no extra
            // field is shown for it.
            if (printerForm.ConnectionType == PrinterConnectionType.SystemPrinter)
            {
                // Same combo box as the WindowsPrinter branch, bound to PrinterName, which
                // SavePrinter requires only on Windows.
                if (OperatingSystem.IsWindows())
                {
                    builder.OpenElement(108, "div");
                    builder.AddAttribute(109, "class", "field");
                    builder.AddAttribute(110, CssScope);
                    builder.AddMarkupContent(111, "<span class=\"field-label\" b-vkbp0yfmli>Impressora do Windows</span> ");
                    builder.OpenComponent<SfComboBox<string, string>>(112);
                    builder.AddComponentParameter(113, "DataSource", (IEnumerable<string>)installedPrinters);
                    builder.AddComponentParameter(114, "AllowCustom", true);
                    builder.AddComponentParameter(115, "AllowFiltering", true);
                    builder.AddComponentParameter(116, "Placeholder", "Selecione ou digite o nome exato");
                    builder.AddComponentParameter(117, "Value", printerForm.PrinterName);
                    builder.AddComponentParameter(118, "ValueChanged", EventCallback.Factory.Create<string>(this, value => printerForm.PrinterName = value));
                    builder.AddComponentParameter(119, "ValueExpression", (Expression<Func<string>>)(() => printerForm.PrinterName));
                    builder.CloseComponent();
                    builder.CloseElement();
                }
            }
            else if (printerForm.ConnectionType == PrinterConnectionType.WindowsPrinter)
            {
                builder.OpenElement(120, "div");
                builder.AddAttribute(121, "class", "field");
                builder.AddAttribute(122, CssScope);
                builder.AddMarkupContent(123, "<span class=\"field-label\" b-vkbp0yfmli>Impressora do Windows (USB/Bluetooth)</span> ");
                builder.OpenComponent<SfComboBox<string, string>>(124);
                builder.AddComponentParameter(125, "DataSource", (IEnumerable<string>)installedPrinters);
                builder.AddComponentParameter(126, "AllowCustom", true);
                builder.AddComponentParameter(127, "AllowFiltering", true);
                builder.AddComponentParameter(128, "Placeholder", "Selecione ou digite o nome exato");
                builder.AddComponentParameter(129, "Value", printerForm.PrinterName);
                builder.AddComponentParameter(130, "ValueChanged", EventCallback.Factory.Create<string>(this, value => printerForm.PrinterName = value));
                builder.AddComponentParameter(131, "ValueExpression", (Expression<Func<string>>)(() => printerForm.PrinterName));
                builder.CloseComponent();
                builder.CloseElement();
            }
            else if (printerForm.ConnectionType == PrinterConnectionType.Bluetooth)
            {
                builder.OpenElement(132, "div");
                builder.AddAttribute(133, "class", "field");
                builder.AddAttribute(134, CssScope);
                builder.AddMarkupContent(135, "<span class=\"field-label\" b-vkbp0yfmli>Impressora Bluetooth pareada</span> ");
                builder.OpenElement(136, "div");
                builder.AddAttribute(137, "class", "bt-row");
                builder.AddAttribute(138, CssScope);
                // Bound to BluetoothAddress through the device's Address property, while Name is
                // shown as the text.
                builder.OpenComponent<SfDropDownList<string, BtDevice>>(139);
                builder.AddComponentParameter(140, "DataSource", (IEnumerable<BtDevice>)pairedBtDevices);
                builder.AddComponentParameter(141, "Value", printerForm.BluetoothAddress);
                builder.AddComponentParameter(142, "ValueChanged", EventCallback.Factory.Create<string>(this, value => printerForm.BluetoothAddress = value));
                builder.AddComponentParameter(143, "ValueExpression", (Expression<Func<string>>)(() => printerForm.BluetoothAddress));
                builder.AddAttribute(144, "ChildContent", (RenderFragment)(settings =>
                {
                    settings.OpenComponent<DropDownListFieldSettings>(145);
                    settings.AddComponentParameter(146, "Value", "Address");
                    settings.AddComponentParameter(147, "Text", "Name");
                    settings.CloseComponent();
                    settings.AddMarkupContent(148, " ");
                    settings.OpenComponent<DropDownListEvents<string, BtDevice>>(149);
                    // On selection, OnBtDeviceChange also copies the device name into PrinterName,
                    // which the list row shows in place of the address.
                    settings.AddComponentParameter(150, "ValueChange", EventCallback.Factory.Create<ChangeEventArgs<string, BtDevice>>(this, OnBtDeviceChange));
                    settings.CloseComponent();
                }));
                builder.CloseComponent();
                builder.AddMarkupContent(151, " ");
                builder.OpenComponent<SfButton>(152);
                builder.AddComponentParameter(153, "CssClass", "e-flat");
                builder.AddComponentParameter(154, "IconCss", "e-icons e-refresh");
                // Reloads paired devices on demand. The button stays disabled while a load is in
                // progress to avoid overlapping loads.
                builder.AddComponentParameter(155, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, new Func<Task>(LoadPairedBtDevices)));
                builder.AddComponentParameter(156, "Disabled", loadingBtDevices);
                builder.AddComponentParameter(157, "Title", "Atualizar lista");
                builder.CloseComponent();
                builder.CloseElement();
                // Shows either the helper's error or the "none found" text that
                // LoadPairedBtDevices sets.
                if (!string.IsNullOrEmpty(btMessage))
                {
                    builder.OpenElement(158, "small");
                    builder.AddAttribute(159, "class", "field-label");
                    builder.AddAttribute(160, CssScope);
                    builder.AddContent(161, btMessage);
                    builder.CloseElement();
                }
                builder.CloseElement();
            }
            else
            {
                // Fallback branch: Network, and any type not matched above, gets the host and port
                // fields.
                builder.OpenElement(162, "div");
                builder.AddAttribute(163, "class", "field");
                builder.AddAttribute(164, CssScope);
                builder.AddMarkupContent(165, "<span class=\"field-label\" b-vkbp0yfmli>IP da impressora</span> ");
                builder.OpenComponent<SfTextBox>(166);
                builder.AddComponentParameter(167, "Placeholder", "000.000.0.00");
                builder.AddComponentParameter(168, "Value", printerForm.Host);
                builder.AddComponentParameter(169, "ValueChanged", EventCallback.Factory.Create<string>(this, value => printerForm.Host = value));
                builder.AddComponentParameter(170, "ValueExpression", (Expression<Func<string>>)(() => printerForm.Host));
                builder.CloseComponent();
                builder.CloseElement();
                builder.AddMarkupContent(171, " ");

                builder.OpenElement(172, "div");
                builder.AddAttribute(173, "class", "field");
                builder.AddAttribute(174, CssScope);
                builder.AddMarkupContent(175, "<span class=\"field-label\" b-vkbp0yfmli>Porta</span> ");
                // Integer port limited to 1–65535, the TCP port range. N0 format shows it with no
                // decimals.
                builder.OpenComponent<SfNumericTextBox<int>>(176);
                builder.AddComponentParameter(177, "Min", 1);
                builder.AddComponentParameter(178, "Max", 65535);
                builder.AddComponentParameter(179, "Format", "N0");
                builder.AddComponentParameter(180, "Value", printerForm.Port);
                builder.AddComponentParameter(181, "ValueChanged", EventCallback.Factory.Create<int>(this, value => printerForm.Port = value));
                builder.AddComponentParameter(182, "ValueExpression", (Expression<Func<int>>)(() => printerForm.Port));
                builder.CloseComponent();
                builder.CloseElement();
            }

            // Paper width is hidden for system printers because SavePrinter forces them to 48
            // columns.
            if (printerForm.ConnectionType != PrinterConnectionType.SystemPrinter)
            {
                builder.OpenElement(183, "div");
                builder.AddAttribute(184, "class", "field");
                builder.AddAttribute(185, CssScope);
                builder.AddMarkupContent(186, "<span class=\"field-label\" b-vkbp0yfmli>Largura do papel</span> ");
                builder.OpenComponent<SfDropDownList<int, PaperOption>>(187);
                builder.AddComponentParameter(188, "DataSource", (IEnumerable<PaperOption>)paperOptions);
                builder.AddComponentParameter(189, "Value", printerForm.Columns);
                builder.AddComponentParameter(190, "ValueChanged", EventCallback.Factory.Create<int>(this, value => printerForm.Columns = value));
                builder.AddComponentParameter(191, "ValueExpression", (Expression<Func<int>>)(() => printerForm.Columns));
                builder.AddAttribute(192, "ChildContent", (RenderFragment)(settings =>
                {
                    settings.OpenComponent<DropDownListFieldSettings>(193);
                    settings.AddComponentParameter(194, "Value", "Columns");
                    settings.AddComponentParameter(195, "Text", "Label");
                    settings.CloseComponent();
                }));
                builder.CloseComponent();
                builder.CloseElement();
            }

            // Auto-print options are offered only when the form's printer can print unattended.
            // The check runs again on each render, so changing fields may show or hide this block.
            if (printerForm.CanPrintUnattended)
            {
                builder.OpenElement(196, "div");
                builder.AddAttribute(197, "class", "field");
                builder.AddAttribute(198, CssScope);
                builder.AddMarkupContent(199, "<span class=\"field-label\" b-vkbp0yfmli>Imprime</span> ");
                builder.OpenElement(200, "div");
                builder.AddAttribute(201, "class", "printer-events");
                builder.AddAttribute(202, CssScope);

                builder.OpenComponent<SfCheckBox<bool>>(203);
                builder.AddComponentParameter(204, "Label", "Pedido novo — imprime o pedido completo");
                builder.AddComponentParameter(205, "Checked", printerForm.PrintNewOrder);
                builder.AddComponentParameter(206, "CheckedChanged", EventCallback.Factory.Create<bool>(this, value => printerForm.PrintNewOrder = value));
                builder.AddComponentParameter(207, "CheckedExpression", (Expression<Func<bool>>)(() => printerForm.PrintNewOrder));
                builder.CloseComponent();
                builder.AddMarkupContent(208, " ");

                builder.OpenComponent<SfCheckBox<bool>>(209);
                builder.AddComponentParameter(210, "Label", "Itens de cozinha — imprime só os produtos que vão para a cozinha, inclusive os adicionados depois");
                builder.AddComponentParameter(211, "Checked", printerForm.PrintKitchenItems);
                builder.AddComponentParameter(212, "CheckedChanged", EventCallback.Factory.Create<bool>(this, value => printerForm.PrintKitchenItems = value));
                builder.AddComponentParameter(213, "CheckedExpression", (Expression<Func<bool>>)(() => printerForm.PrintKitchenItems));
                builder.CloseComponent();
                builder.AddMarkupContent(214, " ");

                builder.OpenComponent<SfCheckBox<bool>>(215);
                builder.AddComponentParameter(216, "Label", "Mudança de endereço — reimprime o pedido completo");
                builder.AddComponentParameter(217, "Checked", printerForm.AutoPrintOnAddressChange);
                builder.AddComponentParameter(218, "CheckedChanged", EventCallback.Factory.Create<bool>(this, value => printerForm.AutoPrintOnAddressChange = value));
                builder.AddComponentParameter(219, "CheckedExpression", (Expression<Func<bool>>)(() => printerForm.AutoPrintOnAddressChange));
                builder.CloseComponent();
                builder.AddMarkupContent(220, " ");

                builder.OpenComponent<SfCheckBox<bool>>(221);
                builder.AddComponentParameter(222, "Label", "Pedido cancelado — imprime o aviso se o pedido já saiu nesta impressora");
                builder.AddComponentParameter(223, "Checked", printerForm.PrintCancelled);
                builder.AddComponentParameter(224, "CheckedChanged", EventCallback.Factory.Create<bool>(this, value => printerForm.PrintCancelled = value));
                builder.AddComponentParameter(225, "CheckedExpression", (Expression<Func<bool>>)(() => printerForm.PrintCancelled));
                builder.CloseComponent();

                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(226, " ");

                builder.OpenElement(227, "div");
                builder.AddAttribute(228, "class", "field");
                builder.AddAttribute(229, CssScope);
                builder.AddMarkupContent(230, "<span class=\"field-label\" b-vkbp0yfmli>também imprimir o pedido completo ao entrar no status:</span> ");
                builder.OpenElement(231, "div");
                builder.AddAttribute(232, "class", "day-chip-row");
                builder.AddAttribute(233, CssScope);
                // Captures the chip row element so AttachStatusChipsAsync has something to pass to
                // JavaScript. Until this runs, the reference is unset.
                builder.AddElementReferenceCapture(234, reference => statusChips = reference);
                // One toggle button per offered status. A chip is marked "active" when
                // printerForm.AutoPrintStatuses contains its status.
                foreach (var s in autoPrintStatusOptions)
                {
                    builder.OpenElement(235, "button");
                    builder.AddAttribute(236, "type", "button");
                    builder.AddAttribute(237, "class", "day-chip-item " + (printerForm.AutoPrintStatuses.Contains(s) ? "active" : ""));
                    // Each handler captures its own s. After the click, the re-render recomputes
                    // the active class.
                    builder.AddAttribute(238, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ToggleAutoPrintStatus(s)));
                    builder.AddAttribute(239, CssScope);
                    builder.AddContent(240, OrderDisplay.GetStatusText(s));
                    builder.CloseElement();
                }
                builder.CloseElement();
                builder.CloseElement();
            }

            builder.CloseElement();
        }

        /// <summary>
        /// The footer is kept apart from the form. Cancel only hides the dialog, leaving
        /// printerForm unsaved, while Save runs validation.
        /// </summary>
        private void RenderDialogFooter(RenderTreeBuilder builder)
        {
            builder.OpenComponent<SfButton>(242);
            builder.AddComponentParameter(243, "CssClass", "e-flat");
            builder.AddComponentParameter(244, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => showPrinterModal = false));
            builder.AddAttribute(245, "ChildContent", (RenderFragment)(content => content.AddContent(246, "Cancelar")));
            builder.CloseComponent();
            builder.AddMarkupContent(247, " ");
            builder.OpenComponent<SfButton>(248);
            builder.AddComponentParameter(249, "CssClass", "e-primary");
            // SavePrinter can return early with a warning and leave the dialog open.
            builder.AddComponentParameter(250, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, SavePrinter));
            builder.AddAttribute(251, "ChildContent", (RenderFragment)(content => content.AddContent(252, "Salvar")));
            builder.CloseComponent();
        }

        /// <summary>
        /// Decides the connection choices and their order, which also sets the default for new
        /// printers. On Windows: WindowsPrinter, Network, SystemPrinter. On Android: Bluetooth,
        /// Network, SystemPrinter. On other platforms: Network only.
        /// </summary>
        private static List<ConnOption> BuildConnOptions()
        {
            var list = new List<ConnOption>();
            if (OperatingSystem.IsWindows())
                list.Add(new(PrinterConnectionType.WindowsPrinter, "Impressora do Windows (USB/Bluetooth)"));
            if (OperatingSystem.IsAndroid())
                list.Add(new(PrinterConnectionType.Bluetooth, "Bluetooth (impressora térmica)"));
            // Network is added on every platform, so the list is never empty and connOptions[0] in
            // OpenNewPrinter is always valid.
            list.Add(new(PrinterConnectionType.Network, "Rede (IP)"));
            if (OperatingSystem.IsWindows() || OperatingSystem.IsAndroid())
                list.Add(new(PrinterConnectionType.SystemPrinter, "Impressora comum (A4)"));
            return list;
        }
        /// <summary>
        /// Status line under the Bluetooth dropdown. Null hides it.
        /// </summary>
        private string? btMessage;
        /// <summary>
        /// True while a paired-device load runs. It disables the refresh button.
        /// </summary>
        private bool loadingBtDevices;

        /// <summary>
        /// Loads paired Bluetooth devices for the dropdown. It is started without awaiting from the
        /// open methods on Android, so it calls StateHasChanged itself to show progress and
        /// results.
        /// </summary>
        private async Task LoadPairedBtDevices()
        {
            loadingBtDevices = true;
            btMessage = null;
            // Renders the disabled button and the cleared message before the await.
            StateHasChanged();
            try
            {
                // The helper returns the device list and an optional error text together instead
                // of throwing for expected failures.
                var (devices, error) = await BluetoothPrinterHelper.ListPairedAsync();
                pairedBtDevices = devices;
                // The error text wins. With no error and zero devices, the "none found" text is
                // set. With devices and no error, the message is null and hidden.
                btMessage = error ?? (devices.Count == 0 ? "Nenhuma impressora Bluetooth pareada encontrada." : null);
            }
            finally
            {
                // Runs even if the helper throws, so the refresh button is re-enabled.
                loadingBtDevices = false;
                StateHasChanged();
            }
        }

        /// <summary>
        /// Keeps PrinterName in step with the chosen Bluetooth device so the list can show a
        /// readable name.
        /// </summary>
        private void OnBtDeviceChange(ChangeEventArgs<string, BtDevice> args)
        {
            printerForm.PrinterName = args.ItemData.Name;
        }

        /// <summary>
        /// Reference to the chip row, assigned during rendering of the auto-print block.
        /// </summary>
        private ElementReference statusChips;

        /// <summary>
        /// While the modal is open, every render runs the attach again. A failed attach is retried
        /// on a later render, and the chip row may only appear after a later render.
        /// </summary>
        protected override Task OnAfterRenderAsync(bool firstRender)
        {
            if (!showPrinterModal) return Task.CompletedTask;
            return AttachStatusChipsAsync();
        }

        /// <summary>
        /// Calls the page's degustDragScroll.attach function on the chip row. It returns early when
        /// the row has not been rendered, such as when the auto-print block is hidden.
        /// </summary>
        private async Task AttachStatusChipsAsync()
        {
            // An ElementReference that was never captured has a null Id, and passing it to
            // JavaScript would give no element.
            if (statusChips.Id is null) return;
            try
            {
                await JS.InvokeVoidAsync("degustDragScroll.attach", statusChips);
            }
            catch (JSException)
            {
                // O próximo render com o modal aberto tenta de novo.
            }
        }

        /// <summary>
        /// Toggles a status in the form's list: List.Remove returns false when the status is
        /// absent, and then it is added. Using this toggle alone never puts a duplicate in the
        /// list.
        /// </summary>
        private void ToggleAutoPrintStatus(OrderStatus status)
        {
            if (!printerForm.AutoPrintStatuses.Remove(status))
                printerForm.AutoPrintStatuses.Add(status);
        }

        // Resumo do que a impressora imprime sozinha.
        private static string PrinterEventsSummary(PrinterConfig p)
        {
            // Builds the list-row summary from the auto-print flags. For example, PrintNewOrder
            // and PrintCancelled set with no statuses gives "pedido novo · cancelado". With
            // nothing set, it gives the "no automatic printing" text.
            var parts = new List<string>();
            if (p.PrintNewOrder) parts.Add("pedido novo");
            if (p.PrintKitchenItems) parts.Add("cozinha");
            if (p.AutoPrintOnAddressChange) parts.Add("mudança de endereço");
            if (p.PrintCancelled) parts.Add("cancelado");
            // Status names come from OrderDisplay.GetStatusText and are joined with "/", all in
            // one part.
            if (p.AutoPrintStatuses.Count > 0)
                parts.Add("status: " + string.Join("/", p.AutoPrintStatuses.Select(OrderDisplay.GetStatusText)));
            return parts.Count == 0 ? "sem impressão automática" : string.Join(" · ", parts);
        }

        /// <summary>
        /// Cached copy of PlatformAlerts.BatteryRestricted, refreshed at start-up and whenever the
        /// app resumes.
        /// </summary>
        private bool batteryRestricted;

        /// <summary>
        /// Computed on each render from the current printer list, so saving or removing a printer
        /// can show or hide the notice.
        /// </summary>
        private bool ShowBatteryNotice =>
            batteryRestricted && printers.Any(p => p.HasAnyAutoPrint && p.CanPrintUnattended);

        /// <summary>
        /// Loads synchronously from the store and the installed-printer helper, then subscribes to
        /// resume so the battery flag can change without reloading the page.
        /// </summary>
        protected override void OnInitialized()
        {
            printers = PrinterStore.GetAll();
            installedPrinters = RawPrinterHelper.ListInstalled();
            batteryRestricted = PlatformAlerts.BatteryRestricted;
            // Must be paired with the unsubscribe in Dispose, or the hub keeps calling into a
            // component that has been disposed.
            NotificationHub.OnResumed += OnAppResumed;
        }

        /// <summary>
        /// The resume event may be raised outside the renderer's context. InvokeAsync moves the
        /// update and StateHasChanged onto it, and the returned task is discarded.
        /// </summary>
        private void OnAppResumed()
        {
            _ = InvokeAsync(() =>
            {
                batteryRestricted = PlatformAlerts.BatteryRestricted;
                StateHasChanged();
            });
        }

        /// <summary>
        /// Removes the handler added in OnInitialized.
        /// </summary>
        public void Dispose()
        {
            NotificationHub.OnResumed -= OnAppResumed;
        }

        /// <summary>
        /// Starts a blank form whose connection type is the platform's first option, resets edit
        /// mode and opens the dialog.
        /// </summary>
        private void OpenNewPrinter()
        {
            printerForm = new PrinterConfig { ConnectionType = connOptions[0].Value };
            editingPrinter = false;
            showPrinterModal = true;
            // On Android, device loading starts without awaiting so the dialog opens at once.
            // LoadPairedBtDevices re-renders when it finishes.
            if (OperatingSystem.IsAndroid()) _ = LoadPairedBtDevices();
        }

        /// <summary>
        /// Copies each field into a new PrinterConfig with the same Id, so form edits touch the
        /// stored printer only through SavePrinter.
        /// </summary>
        private void OpenEditPrinter(PrinterConfig p)
        {
            printerForm = new PrinterConfig
            {
                Id = p.Id,
                Name = p.Name,
                ConnectionType = p.ConnectionType,
                PrinterName = p.PrinterName,
                BluetoothAddress = p.BluetoothAddress,
                Host = p.Host,
                Port = p.Port,
                Columns = p.Columns,
                PrintNewOrder = p.PrintNewOrder,
                PrintKitchenItems = p.PrintKitchenItems,
                // Lista nova, senão o editor mutaria a impressora em memória antes de salvar.
                AutoPrintStatuses = new List<OrderStatus>(p.AutoPrintStatuses),
                AutoPrintOnAddressChange = p.AutoPrintOnAddressChange,
                PrintCancelled = p.PrintCancelled
            };
            // Edit mode changes only the header. Saving goes through PrinterStore.Save in both
            // modes.
            editingPrinter = true;
            showPrinterModal = true;
            if (OperatingSystem.IsAndroid()) _ = LoadPairedBtDevices();
        }

        /// <summary>
        /// Validates printerForm in a fixed order and stops at the first failure with a warning,
        /// keeping the dialog open. If all checks pass, it normalizes system-printer settings,
        /// saves and reloads.
        /// </summary>
        private void SavePrinter()
        {
            // A name is required for every connection type and is checked first.
            if (string.IsNullOrWhiteSpace(printerForm.Name))
            {
                Toast.Warning("Informe um nome para a impressora.");
                return;
            }
            // Each connection type requires its own target: a Windows printer name, a network host
            // or a Bluetooth address. The port is not checked here.
            if (printerForm.ConnectionType == PrinterConnectionType.WindowsPrinter
                && string.IsNullOrWhiteSpace(printerForm.PrinterName))
            {
                Toast.Warning("Selecione a impressora do Windows.");
                return;
            }
            if (printerForm.ConnectionType == PrinterConnectionType.Network
                && string.IsNullOrWhiteSpace(printerForm.Host))
            {
                Toast.Warning("Informe o IP da impressora de rede.");
                return;
            }
            if (printerForm.ConnectionType == PrinterConnectionType.Bluetooth
                && string.IsNullOrWhiteSpace(printerForm.BluetoothAddress))
            {
                Toast.Warning("Selecione a impressora Bluetooth pareada.");
                return;
            }

            // For system printers, a printer name is required only on Windows, matching the form,
            // which shows the name field only there.
            if (printerForm.ConnectionType == PrinterConnectionType.SystemPrinter)
            {
                if (OperatingSystem.IsWindows()
                    && string.IsNullOrWhiteSpace(printerForm.PrinterName))
                {
                    Toast.Warning("Selecione a impressora do Windows.");
                    return;
                }
                // Fixes the width at 48 columns for system printers, since their width field is
                // hidden.
                printerForm.Columns = 48;
                // Sem impressão desacompanhada, a impressão automática é desligada.
                if (!printerForm.CanPrintUnattended)
                {
                    // Clears every auto-print setting so a printer that can't print unattended is
                    // never saved with automatic triggers.
                    printerForm.PrintNewOrder = false;
                    printerForm.PrintKitchenItems = false;
                    printerForm.AutoPrintOnAddressChange = false;
                    printerForm.PrintCancelled = false;
                    printerForm.AutoPrintStatuses.Clear();
                }
            }

            // Persists the form object itself, then replaces the list with a fresh read from the
            // store.
            PrinterStore.Save(printerForm);
            printers = PrinterStore.GetAll();
            showPrinterModal = false;
            Toast.Success("Impressora salva.");
        }

        /// <summary>
        /// Removes a printer after the user confirms. Declining the prompt returns before anything
        /// changes.
        /// </summary>
        private async Task DeletePrinter(PrinterConfig p)
        {
            // ConfirmAsync resolves to false when the user cancels, so the store is left
            // untouched.
            if (!await Toast.ConfirmAsync($"Remover a impressora \"{p.Name}\"?", null, "Confirmar", "Cancelar")) return;
            PrinterStore.Remove(p.Id);
            printers = PrinterStore.GetAll();
            Toast.Success("Impressora removida.");
        }

        /// <summary>
        /// Sends a test print and reports the result as a toast, disabling the row's Test button
        /// while it runs.
        /// </summary>
        private async Task TestPrinter(PrinterConfig p)
        {
            // The render here shows "Testando..." before the await. The dispatching EventCallback
            // would re-render only after the handler completes.
            testingId = p.Id;
            StateHasChanged();
            try
            {
                // Failure comes back as a false flag with optional text. When the text is null, a
                // generic failure message is shown.
                var (ok, error) = await PrintService.TestAsync(p);
                if (ok) Toast.Success($"Teste enviado para {p.Name}.");
                else Toast.Error(error ?? "Falha ao imprimir o teste.");
            }
            finally
            {
                // Clears the marker in finally, so an exception in TestAsync still re-enables the
                // button.
                testingId = Guid.Empty;
                StateHasChanged();
            }
        }

        /// <summary>
        /// Dropdown item for paper width. The property names are referenced by string ("Columns",
        /// "Label") in the field settings.
        /// </summary>
        private record PaperOption(int Columns, string Label);

        /// <summary>
        /// Dropdown item for connection type. The property names are referenced by string ("Value",
        /// "Label") in the field settings.
        /// </summary>
        private record ConnOption(PrinterConnectionType Value, string Label);
    }
}
