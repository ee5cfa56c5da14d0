// Stand-in for the backend API, written for RalriVan: the whole server, built from its settings
// and command line (--urls, --Section:Key=value).
using DegustApi.Endpoints;
using DegustApi.Errors;
using DegustApi.Hubs;
using DegustApi.Json;
using DegustApi.Security;
using DegustApi.Settings;
using DegustApi.Store;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http.Json;
using Microsoft.Extensions.DependencyInjection.Extensions;

namespace DegustApi;

/// <summary>
/// Builds the stand-in so Program and an in-process test start the same server: REST under
/// /api/v1 with a bearer token on every endpoint that is not marked anonymous, the hub at
/// /hubs/notifications, in memory, seeded by <see cref="StoreSeeder"/>. appsettings.json is read
/// from beside the program, so it is found whatever the working folder.
/// </summary>
public static class DegustApiApp
{
    public static WebApplication Create(string[] args)
    {
        var builder = WebApplication.CreateBuilder(new WebApplicationOptions
        {
            Args = args,
            ContentRootPath = AppContext.BaseDirectory,
        });

        builder.Services.Configure<AuthSettings>(builder.Configuration.GetSection(AuthSettings.Section));
        builder.Services.TryAddSingleton(TimeProvider.System);
        builder.Services.AddSingleton<DataStore>();
        builder.Services.AddSingleton<SessionService>();
        builder.Services.AddSingleton<HubNotifier>();

        builder.Services.Configure<JsonOptions>(o => JsonSetup.Apply(o.SerializerOptions));
        builder.Services.Configure<RouteHandlerOptions>(o => o.ThrowOnBadRequest = true);

        // The core services only: AddAuthentication would also bring Data Protection, which writes
        // a key ring to the user's folder and is not used by a bearer token.
        builder.Services.AddAuthenticationCore(o =>
        {
            o.AddScheme<BearerAuthentication>(BearerAuthentication.SchemeName, null);
            o.DefaultScheme = BearerAuthentication.SchemeName;
        });
        builder.Services.AddWebEncoders();
        builder.Services.AddAuthorizationBuilder()
            .SetFallbackPolicy(new AuthorizationPolicyBuilder().RequireAuthenticatedUser().Build());

        builder.Services.AddSignalR().AddJsonProtocol(o => JsonSetup.Apply(o.PayloadSerializerOptions));
        builder.Services.AddHealthChecks();

        var app = builder.Build();

        StoreSeeder.Run(app.Services.GetRequiredService<DataStore>(), app.Configuration,
            app.Services.GetRequiredService<TimeProvider>());

        app.UseMiddleware<ErrorHandling>();
        app.UseMiddleware<CompanyBlock>();
        app.UseAuthentication();
        app.UseAuthorization();

        app.MapHealthEndpoints();
        app.MapAuthEndpoints();
        app.MapMenuEndpoints();
        app.MapStubEndpoints();
        app.MapFileEndpoints();
        app.MapCategoryEndpoints();
        app.MapProductEndpoints();
        app.MapSideDishEndpoints();
        app.MapItemEndpoints();
        app.MapStockEndpoints();
        app.MapPromotionEndpoints();
        app.MapCouponEndpoints();
        app.MapMenuAppearanceEndpoints();
        app.MapBannerEndpoints();
        app.MapDeviceEndpoints();
        app.MapCashRegisterEndpoints();
        app.MapOrderEndpoints();
        app.MapOrderSyncEndpoints();
        app.MapPaymentEndpoints();
        app.MapDeliveryEndpoints();
        app.MapMarketplaceOrderEndpoints();
        app.MapReportEndpoints();
        app.MapCartEndpoints();
        app.MapCityEndpoints();
        app.MapCompanyEndpoints();
        app.MapNeighborhoodEndpoints();
        app.MapTableEndpoints();
        app.MapUserEndpoints();
        app.MapCourierEndpoints();
        app.MapCustomerEndpoints();
        app.MapGatewayEndpoints();
        app.MapMethodGatewayEndpoints();
        app.MapPixEndpoints();
        app.MapBillingEndpoints();
        app.MapUberEndpoints();
        app.MapIFoodEndpoints();
        app.MapFood99Endpoints();
        app.MapHub<NotificationHub>("/hubs/notifications");

        return app;
    }
}
