/*
 * Builds the main window around a new MainPage and links the window's Resumed event to the
 * notification hub service passed into the constructor.
 */
using RalriVan.Services.Notification.Interfaces;

namespace RalriVan;

public partial class App : Application
{
    private readonly INotificationHubService _notificationHub;

    public App(INotificationHubService notificationHub)
    {
        _notificationHub = notificationHub;
        InitializeComponent();
    }

    protected override Window CreateWindow(global::Microsoft.Maui.IActivationState? activationState)
    {
        var window = new Window(new MainPage());

        // The task from ResumeAsync is discarded, so the handler returns without waiting for it.
        window.Resumed += (_, _) => _notificationHub.ResumeAsync();

        return window;
    }
}
