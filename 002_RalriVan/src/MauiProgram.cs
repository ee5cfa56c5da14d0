/*
 * Creates the MAUI app: Velopack's startup runs first, then the Syncfusion licence is registered,
 * then ConfigureServices returns the built app.
 */
using RalriVan.Extensions;
using Microsoft.Maui.Hosting;
using Syncfusion.Licensing;
using Velopack;

namespace RalriVan;

public static class MauiProgram
{
    private const string SyncfusionLicenseKey =
        "YOUR_SYNCFUSION_LICENSE_KEY";

    public static MauiApp CreateMauiApp()
    {
        VelopackApp.Build().Run();

        SyncfusionLicenseProvider.RegisterLicense(SyncfusionLicenseKey);
        return MauiApp.CreateBuilder().ConfigureServices();
    }
}
