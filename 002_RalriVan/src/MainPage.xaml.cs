/*
 * Colours the page with NativeTheme's system-bar colour and its web view with the ground colour,
 * and applies both again whenever NativeTheme raises Changed.
 */
using RalriVan.Components;
using RalriVan.Utilities;

namespace RalriVan;

public partial class MainPage : ContentPage
{
    public MainPage()
    {
        InitializeComponent();
        ApplyGround();
        NativeTheme.Changed += ApplyGround;
    }

    private void ApplyGround()
    {
        BackgroundColor            = NativeTheme.SystemBars;
        blazorWebView.BackgroundColor = NativeTheme.Ground;
    }
}
