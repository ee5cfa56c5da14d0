using Microsoft.UI.Xaml;

namespace RalriVan.WinUI;

/// <summary>
/// Provides application-specific behavior to supplement the default Application class.
/// </summary>
public partial class App : MauiWinUIApplication
{
    /// <summary>
    /// Initializes the singleton application object. This is the first line of authored code
    /// executed, and as such is the logical equivalent of main() or WinMain().
    /// </summary>
    public App()
    {
        // Loads the resources declared in App.xaml before MAUI starts.
        InitializeComponent();
    }

    /// <summary>
    /// All services and pages come from the shared MAUI setup; this class only hosts it on WinUI.
    /// </summary>
    protected override MauiApp CreateMauiApp() => MauiProgram.CreateMauiApp();
}
