using RalriVan.Shared.Rules;
using Microsoft.AspNetCore.Components;

namespace RalriVan.Utilities;

/// <summary>The app's screen names — the first segment of its URL.</summary>
public static class AppRoutes
{
    /// <summary>
    /// These are bare first segments, lowercase and without "/", so they match what Section
    /// returns.
    /// </summary>
    public const string Login = "login";
    public const string Setup = "setup";
    /// <summary>
    /// The spelling is the value as it stands and must match the page's route exactly, or IsIn
    /// never matches.
    /// </summary>
    public const string Unauthorized = "unathorized";
    public const string Printers = "printers";
    public const string CashRegister = "cashregister";
    public const string Stock = "stock";
    /// <summary>
    /// Some screens use Portuguese segments and others English; each constant has to equal its
    /// page's route exactly.
    /// </summary>
    public const string GettingStarted = "primeiros-passos";
    public const string Home = "inicio";
    public const string Menu = "cardapio";
    public const string Help = "ajuda";

    /// <summary>The screen the current URL points at (e.g. `stock`, `login`) —
    /// always lowercase; empty when there isn't one.</summary>
    public static string Section(NavigationManager navigation)
        => UrlRules.Segments(new Uri(navigation.Uri).AbsolutePath).FirstOrDefault()?.ToLowerInvariant()
           ?? string.Empty;

    /// <summary>Whether the current URL is the given screen.</summary>
    public static bool IsIn(NavigationManager navigation, string section) =>
        string.Equals(Section(navigation), section, StringComparison.OrdinalIgnoreCase);
}
