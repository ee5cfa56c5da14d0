/*
 * Works out the bar heights and the highlighted column for a column chart of Points, and clears
 * any chosen column whenever new parameters arrive.
 */
using Microsoft.AspNetCore.Components;

namespace RalriVan.Components.Pages.Reports
{
    public partial class ReportColumns
    {
        private int? selected;

        [Parameter, EditorRequired]
        public List<Point> Points { get; set; } = new();

        private decimal Max => Points.Count == 0 ? 0 : Points.Max(p => p.Value);
        /// <summary>
        /// A stored index past the end is ignored; otherwise the first column holding Max is used,
        /// so values 2, 5, 5 give index 1, and a Max of zero or below gives null.
        /// </summary>
        private int? Selected => selected is int s && s < Points.Count ? s : Max > 0 ? Points.FindIndex(p => p.Value == Max) : null;

        protected override void OnParametersSet() => selected = null;

        /// <summary>
        /// The height is a percentage of Max with a 3% floor, so value 1 against Max 200 gives 0.5,
        /// which is raised to "3%". Invariant culture keeps a dot as the decimal separator.
        /// </summary>
        private string Height(decimal value) => Max <= 0 || value <= 0 ? "0" : Math.Max(3, (double)(value / Max) * 100).ToString("0.#", System.Globalization.CultureInfo.InvariantCulture) + "%";

        public sealed record Point(string Label, string Detail, decimal Value, bool ShowLabel);
    }
}
