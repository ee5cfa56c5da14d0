/*
 * Renders the weekly opening-hours editor by hand-building the render tree over an
 * OpeningHoursForm, one row per day with that day's shifts, add and remove buttons, and a
 * copy-to-all button. The nested form class converts response shifts into editable DateTime values
 * pinned to a fixed date and converts them back into requests as hour and minute spans. Every edit
 * mutates the form in place and then raises OnChange through ChangeAsync or NotifyAsync, so the
 * parent owns the form and is told after each change.
 */
using System.Linq.Expressions;
using RalriVan.Shared.Models.Company;
using RalriVan.Shared.Rules;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Syncfusion.Blazor.Buttons;
using Syncfusion.Blazor.Calendars;

namespace RalriVan.Components.Shared;

/// <summary>
/// Editor da programação semanal de funcionamento: até 3 turnos por dia, selecionados por hora
/// em passos de 15 minutos. Os turnos são normalizados para o dia fixo de 2000-01-01 só para o
/// time-picker ter algo onde se ancorar — apenas a hora conta, nunca a data. "Copiar para todos"
/// replica um dia nos outros; turnos sem hora definida são ignorados na hora de gravar.
/// </summary>
public class OpeningHoursEditor : ComponentBase
{
    /// <summary>
    /// Added as a valueless attribute to every element and raw markup span this component emits, so
    /// it has to be repeated on any new element.
    /// </summary>
    private const string Scope = "b-of4tstw6ql";

    /// <summary>
    /// The default form has one empty day per entry of OpeningHoursRules.Week, so every day renders
    /// as closed until a real form is passed.
    /// </summary>
    [Parameter, EditorRequired] public OpeningHoursForm Form { get; set; } = OpeningHoursForm.From([]);
    [Parameter] public EventCallback OnChange { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "ohe");
        builder.AddAttribute(2, Scope);

        // The sequence numbers repeat on every loop pass, which Blazor accepts for diffing; gaps
        // are left because AddShiftButton takes sequence through sequence+5 and AddTimePicker
        // takes sequence through sequence+5.
        foreach (var day in Form.Days)
        {
            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", "ohe-day " + (day.Shifts.Count == 0 ? "closed" : ""));
            builder.AddAttribute(5, Scope);

            builder.OpenElement(6, "span");
            builder.AddAttribute(7, "class", "ohe-name");
            builder.AddAttribute(8, Scope);
            builder.AddContent(9, OpeningHoursRules.DayName(day.Day));
            builder.CloseElement();
            builder.AddMarkupContent(10, "\n            ");

            builder.OpenElement(11, "div");
            builder.AddAttribute(12, "class", "ohe-shifts");
            builder.AddAttribute(13, Scope);

            if (day.Shifts.Count == 0)
            {
                builder.AddMarkupContent(14, "<span class=\"ohe-closed\" " + Scope + ">Fechado</span>\n                    ");
                // This uses sequences 15 to 20, which is why the shift markup starts at 21.
                AddShiftButton(builder, 15, day, "Abrir");
            }
            else
            {
                foreach (var shift in day.Shifts)
                {
                    builder.OpenElement(21, "div");
                    builder.AddAttribute(22, "class", "ohe-shift");
                    builder.AddAttribute(23, Scope);

                    // Each picker gets a setter and an expression over the same shift object, so
                    // changes write straight into the form.
                    AddTimePicker(builder, 24, shift.Start, value => shift.Start = value, () => shift.Start);
                    builder.AddMarkupContent(30, "\n                            ");
                    builder.AddMarkupContent(31, "<span class=\"ohe-sep\" " + Scope + ">às</span>\n                            ");
                    AddTimePicker(builder, 32, shift.End, value => shift.End = value, () => shift.End);
                    builder.AddMarkupContent(38, "\n                            ");

                    builder.OpenComponent<SfButton>(39);
                    builder.AddComponentParameter(40, "CssClass", "e-flat e-danger");
                    builder.AddComponentParameter(41, "IconCss", "e-icons e-close");
                    builder.AddComponentParameter(42, "Title", "Remover turno");
                    builder.AddComponentParameter(43, "OnClick",
                        EventCallback.Factory.Create<MouseEventArgs>(this, () => ChangeAsync(() => day.Shifts.Remove(shift))));
                    builder.CloseComponent();

                    builder.CloseElement();
                }

                // With a limit of 3, the Turno button disappears once the third shift exists,
                // while a closed day always offers Abrir.
                if (day.Shifts.Count < OpeningHoursRules.MaxShiftsPerDay)
                {
                    AddShiftButton(builder, 44, day, "Turno");
                }
            }

            builder.CloseElement();
            builder.AddMarkupContent(50, "\n            ");

            builder.OpenComponent<SfButton>(51);
            builder.AddComponentParameter(52, "CssClass", "e-flat ohe-copy");
            builder.AddComponentParameter(53, "Title", "Copiar para todos os dias");
            builder.AddComponentParameter(54, "IconCss", "e-icons e-copy");
            builder.AddComponentParameter(55, "OnClick",
                EventCallback.Factory.Create<MouseEventArgs>(this, () => ChangeAsync(() => Form.CopyToAll(day))));
            builder.CloseComponent();

            builder.CloseElement();
        }

        builder.CloseElement();
    }

    /// <summary>Botão que acrescenta um turno padrão ao dia.</summary>
    private void AddShiftButton(RenderTreeBuilder builder, int sequence, OpeningHoursForm.DayInput day, string label)
    {
        builder.OpenComponent<SfButton>(sequence);
        builder.AddComponentParameter(sequence + 1, "CssClass", "e-flat");
        builder.AddComponentParameter(sequence + 2, "IconCss", "e-icons e-plus");
        builder.AddComponentParameter(sequence + 3, "OnClick",
            EventCallback.Factory.Create<MouseEventArgs>(this, () => ChangeAsync(() => day.Shifts.Add(OpeningHoursForm.DefaultShift()))));
        // The label is passed as a ChildContent fragment, and its content sequence is numbered
        // inside that fragment.
        builder.AddAttribute(sequence + 4, "ChildContent", (RenderFragment)(content => content.AddContent(sequence + 5, label)));
        builder.CloseComponent();
    }

    /// <summary>Time-picker de 15 em 15 minutos ligado a uma das horas do turno.</summary>
    private void AddTimePicker(RenderTreeBuilder builder, int sequence, DateTime? value, Action<DateTime?> setValue,
        Expression<Func<DateTime?>> valueExpression)
    {
        builder.OpenComponent<SfTimePicker<DateTime?>>(sequence);
        builder.AddComponentParameter(sequence + 1, "Step", 15);
        builder.AddComponentParameter(sequence + 2, "CssClass", "ohe-time");
        builder.AddComponentParameter(sequence + 3, "Value", value);
        // The new value is stored first and the parent is notified afterwards; the picker then
        // shows the stored value on the next render through Value.
        builder.AddComponentParameter(sequence + 4, "ValueChanged",
            EventCallback.Factory.Create<DateTime?>(this, newValue =>
            {
                setValue(newValue);
                return NotifyAsync();
            }));
        // ValueExpression tells the picker which property is bound, as Blazor input components
        // expect alongside ValueChanged.
        builder.AddComponentParameter(sequence + 5, "ValueExpression", valueExpression);
        builder.CloseComponent();
    }

    /// <summary>Avisa o pai de qualquer alteração.</summary>
    private Task NotifyAsync() => OnChange.InvokeAsync();

    /// <summary>
    /// Aplica a mudança e avisa o pai logo depois.
    /// </summary>
    private Task ChangeAsync(Action change)
    {
        // The mutation runs before the notification, so the parent's handler always sees the
        // updated form.
        change();
        return NotifyAsync();
    }

    public sealed class OpeningHoursForm
    {
        /// <summary>
        /// Only the time of day is used; for example, a 09:30 shift start becomes 2000-01-01 09:30
        /// for the picker.
        /// </summary>
        private static readonly DateTime Anchor = new(2000, 1, 1);

        public List<DayInput> Days { get; private init; } = [];

        /// <summary>
        /// A new shift defaults to 18:00 to 23:00.
        /// </summary>
        public static ShiftInput DefaultShift() => new() { Start = Anchor.AddHours(18), End = Anchor.AddHours(23) };

        public static OpeningHoursForm From(IEnumerable<OpeningShiftResponse> shifts)
        {
            // Shifts are grouped by day and sorted by start, and a day with no matching shift gets
            // an empty list and shows as closed.
            var list = shifts.ToList();
            return new OpeningHoursForm
            {
                Days = OpeningHoursRules.Week.Select(day => new DayInput
                {
                    Day = day,
                    Shifts = list.Where(s => s.Day == day).OrderBy(s => s.Start).Select(s => new ShiftInput
                    {
                        Start = Anchor.Add(s.Start),
                        End = Anchor.Add(s.End)
                    }).ToList()
                }).ToList()
            };
        }

        /// <summary>
        /// Shifts missing either time are dropped here, so a half-filled shift is silently not
        /// saved.
        /// </summary>
        public List<OpeningShiftRequest> ToRequest() =>
            Days.SelectMany(d => d.Shifts
                .Where(s => s.Start is not null && s.End is not null)
                .Select(s => new OpeningShiftRequest(d.Day, Minutes(s.Start!.Value), Minutes(s.End!.Value))))
                .ToList();

        public void CopyToAll(DayInput source)
        {
            // The source day is matched by reference, so it is skipped, and every other day's
            // shifts are replaced, including closing days when the source is closed.
            foreach (var day in Days.Where(d => d != source))
            {
                // Each shift is copied into a new object, so later edits on one day do not change
                // the others.
                day.Shifts = source.Shifts.Select(s => new ShiftInput { Start = s.Start, End = s.End }).ToList();
            }
        }

        /// <summary>
        /// The seconds are dropped, so 2000-01-01 18:15:42 becomes 18:15:00.
        /// </summary>
        private static TimeSpan Minutes(DateTime value) => new(value.Hour, value.Minute, 0);

        public sealed class ShiftInput
        {
            public DateTime? Start { get; set; }
            public DateTime? End { get; set; }
        }

        public sealed class DayInput
        {
            public DayOfWeek Day { get; init; }
            /// <summary>
            /// This has a public setter because CopyToAll replaces the whole list.
            /// </summary>
            public List<ShiftInput> Shifts { get; set; } = [];
        }
    }
}
