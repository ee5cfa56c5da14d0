using RalriVan.Handlers;
using RalriVan.Services.Diagnostics;
using RalriVan.Services.Notification;
using RalriVan.Services.Notification.Interfaces;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Syncfusion.Blazor;

namespace RalriVan.Extensions;

public static class HostingExtensions
{
    // Teto de aumento de fonte do sistema, em porcentagem.
    private const int MaxTextZoom = 130;

    public static MauiApp ConfigureServices(this MauiAppBuilder builder)
    {
        builder.UseMauiApp<App>()
            .ConfigureFonts(fonts =>
            {
                fonts.AddFont("OpenSans-Regular.ttf", "OpenSansRegular");
            });

        // Limpa os logs expirados antes de carregar o resto do app.
        FileLog.DeleteExpired();

        builder.Logging.AddProvider(new FileLogProvider());

        builder.Services.AddMauiBlazorWebView();

        builder.Services.AddSyncfusionBlazor();

        builder.Services.AddHttpClientCustom();

        // Registrar o serviço de notificações
        builder.Services.AddSingleton<INotificationHubService, NotificationHubService>();

        builder.Services.AddServiceCustom();

        var app = builder.Build();

        // Handlers are hooked only after Build, so an exception thrown while building the services
        // isn't logged by them.
        LogUnhandledExceptions(app.Services.GetRequiredService<ILoggerFactory>().CreateLogger("RalriVan.App"));

        return app;
    }

    /// <summary>
    /// Deixa rastro em log do que não está tratado: exceções que derrubam o
    /// app e exceções de tarefas que ninguém observou.
    /// </summary>
    private static void LogUnhandledExceptions(ILogger logger)
    {
        AppDomain.CurrentDomain.UnhandledException += (_, e) =>
            logger.LogCritical(e.ExceptionObject as Exception,
                "Erro não tratado. App encerrado: {Terminating}.", e.IsTerminating);

        // The exception isn't marked as observed, so the runtime's default handling of it stays
        // the same.
        TaskScheduler.UnobservedTaskException += (_, e) =>
            logger.LogError(e.Exception, "Erro não tratado em tarefa de segundo plano.");
    }
}
