namespace RalriVan.Utilities;

/// <summary>
/// Guarda a preferência de tema (claro/escuro) e avisa, na MainThread, quando ela muda.
/// Só actua quando o tema efectivamente muda.
/// </summary>
public static class NativeTheme
{
    private const string Key = "degust-theme";

    /// <summary>Disparado na MainThread quando o tema gravado muda.</summary>
    public static event Action? Changed;

    /// <summary>Verdadeiro quando a preferência gravada é o tema escuro.</summary>
    public static bool IsDark => Preferences.Get(Key, "light") == "dark";

    /// <summary>
    /// Anything other than a stored "dark" yields the light ground, including a missing preference,
    /// which reads as "light".
    /// </summary>
    public static Color Ground => Color.FromArgb(IsDark ? "#15191F" : "#F6F5F2");

    /// <summary>Azul marinho permanente das barras do sistema.</summary>
    public static Color SystemBars => Color.FromArgb("#13314A");

    public static void Set(string theme)
    {
        // Any value other than "dark", including null or a typo, is stored as "light", so only two
        // values ever reach the preference.
        var normalized = theme == "dark" ? "dark" : "light";
        // Só grava e aplica quando o tema muda (idempotente).
        if (Preferences.Get(Key, "light") == normalized)
            return;

        Preferences.Set(Key, normalized);
        // Subscribers run later on the main thread, after the new value is already stored, so the
        // caller can be on any thread.
        MainThread.BeginInvokeOnMainThread(() =>
        {
            ApplySplash();
            Changed?.Invoke();
        });
    }

    private static void ApplySplash()
    {
    }
}
