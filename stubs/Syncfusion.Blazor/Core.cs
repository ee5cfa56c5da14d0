// Stand-in for Syncfusion Blazor, written for RalriVan (not the vendor's code): the root
// namespace (Adaptors, AddSyncfusionBlazor), Syncfusion.Licensing, and the internal helpers the
// stand-in components share.
using System.Collections;
using System.Globalization;
using System.Text;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.DependencyInjection;

namespace Syncfusion.Licensing
{
    public static class SyncfusionLicenseProvider
    {
        /// <summary>The key last given to RegisterLicense. Nothing checks it.</summary>
        public static string? LicenseKey { get; private set; }

        public static void RegisterLicense(string licenseKey) => LicenseKey = licenseKey;
    }
}

namespace Syncfusion.Blazor
{
    public enum Adaptors { CustomAdaptor }

    public static class SyncfusionBlazorExtensions
    {
        /// <summary>The components need no services; kept so the app's start-up reads as it does.</summary>
        public static IServiceCollection AddSyncfusionBlazor(this IServiceCollection services) => services;
    }

    /// <summary>
    /// A component whose configuration children (columns, field settings, events…) report to it
    /// through a cascading value.
    /// </summary>
    internal interface IParent
    {
        void Register(object child);
        void Unregister(object child) { }
    }

    internal static class Sf
    {
        internal static readonly CultureInfo PtBr = new("pt-BR");
        private static int _ids;

        internal static string NewId(string prefix) => prefix + Interlocked.Increment(ref _ids);

        internal static string Css(params string?[] parts) =>
            string.Join(' ', parts.Where(p => !string.IsNullOrWhiteSpace(p)));

        /// <summary>"220" → "220px"; "min(520px, 94vw)" stays as it is.</summary>
        internal static string? Size(string? size) =>
            string.IsNullOrWhiteSpace(size) ? null : double.TryParse(size, NumberStyles.Float, CultureInfo.InvariantCulture, out _) ? size + "px" : size;

        /// <summary>The named public property of an item, or the item itself when no name is given.</summary>
        internal static object? Prop(object? item, string? name) =>
            item is null || string.IsNullOrEmpty(name) ? item : item.GetType().GetProperty(name)?.GetValue(item);

        internal static string Text(object? value) => value switch
        {
            null => "",
            IFormattable f => f.ToString(null, PtBr),
            _ => value.ToString() ?? "",
        };

        internal static T To<T>(object? value) => To(value, typeof(T)) is T t ? t : default!;

        /// <summary>Converts a value read from an item or typed by the user to a parameter's type (null when it is not one).</summary>
        internal static object? To(object? value, Type type)
        {
            var target = Nullable.GetUnderlyingType(type) ?? type;
            if (value is null || (value is string { Length: 0 } && target != typeof(string))) return null;
            if (target.IsInstanceOfType(value)) return value;
            try
            {
                if (target.IsEnum) return value is string s ? Enum.Parse(target, s, true) : Enum.ToObject(target, value);
                if (target == typeof(Guid)) return Guid.Parse(value.ToString()!);
                return Convert.ChangeType(value, target, CultureInfo.InvariantCulture);
            }
            catch (Exception e) when (e is FormatException or InvalidCastException or ArgumentException or OverflowException)
            {
                return null; // not a value of that type: matches nothing
            }
        }

        internal static string Fold(string text, bool ignoreAccent)
        {
            if (!ignoreAccent) return text;
            var sb = new StringBuilder();
            foreach (var c in text.Normalize(NormalizationForm.FormD))
                if (CharUnicodeInfo.GetUnicodeCategory(c) != UnicodeCategory.NonSpacingMark) sb.Append(c);
            return sb.ToString();
        }

        /// <summary>Renders ChildContent inside a fixed cascading value, so configuration children find their parent.</summary>
        internal static void Cascade<T>(RenderTreeBuilder b, int seq, T value, RenderFragment? content)
        {
#pragma warning disable ASP0006 // a region at the caller's sequence number
            b.OpenRegion(seq);
#pragma warning restore ASP0006
            b.OpenComponent<CascadingValue<T>>(0);
            b.AddComponentParameter(1, "Value", value);
            b.AddComponentParameter(2, "IsFixed", true);
            b.AddComponentParameter(3, "ChildContent", content);
            b.CloseComponent();
            b.CloseRegion();
        }

        internal static IList List(IEnumerable? items) => items?.Cast<object>().ToList() ?? new List<object>();
    }
}
