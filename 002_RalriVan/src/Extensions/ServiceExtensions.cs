using RalriVan.Services.Auth;
using RalriVan.Services.Auth.Interfaces;
using RalriVan.Services.Cart;
using RalriVan.Services.Cart.Interfaces;
using RalriVan.Services.CashRegister;
using RalriVan.Services.CashRegister.Interfaces;
using RalriVan.Services.Category;
using RalriVan.Services.Category.Interfaces;
using RalriVan.Services.City;
using RalriVan.Services.City.Interfaces;
using RalriVan.Services.Config;
using RalriVan.Services.Config.Interfaces;
using RalriVan.Services.Connection;
using RalriVan.Services.Coupon;
using RalriVan.Services.Coupon.Interfaces;
using RalriVan.Services.Courier;
using RalriVan.Services.Courier.Interfaces;
using RalriVan.Services.Customer;
using RalriVan.Services.Customer.Interfaces;
using RalriVan.Services.Delivery;
using RalriVan.Services.Delivery.Interfaces;
using RalriVan.Services.Diagnostics;
using RalriVan.Services.Diagnostics.Interfaces;
using RalriVan.Services.Food99;
using RalriVan.Services.Food99.Interfaces;
using RalriVan.Services.Gateway;
using RalriVan.Services.Gateway.Interfaces;
using RalriVan.Services.IFood;
using RalriVan.Services.IFood.Interfaces;
using RalriVan.Services.Item;
using RalriVan.Services.Item.Interfaces;
using RalriVan.Services.Menu;
using RalriVan.Services.MethodGateway;
using RalriVan.Services.MethodGateway.Interfaces;
using RalriVan.Services.Neighborhood;
using RalriVan.Services.Neighborhood.Interfaces;
using RalriVan.Services.Notification;
using RalriVan.Services.Notification.Interfaces;
using RalriVan.Services.Offline;
using RalriVan.Services.Order;
using RalriVan.Services.Order.Interfaces;
using RalriVan.Services.Payment;
using RalriVan.Services.Payment.Interfaces;
using RalriVan.Services.Printing;
using RalriVan.Services.Product;
using RalriVan.Services.Product.Interfaces;
using RalriVan.Services.Promotion;
using RalriVan.Services.Promotion.Interfaces;
using RalriVan.Services.Report;
using RalriVan.Services.Report.Interfaces;
using RalriVan.Services.Setup;
using RalriVan.Services.Setup.Interfaces;
using RalriVan.Services.SideDish;
using RalriVan.Services.SideDish.Interfaces;
using RalriVan.Services.Stock;
using RalriVan.Services.Stock.Interfaces;
using RalriVan.Services.Table;
using RalriVan.Services.Table.Interfaces;
using RalriVan.Services.Tap;
using RalriVan.Services.Tap.Interfaces;
using RalriVan.Services.Uber;
using RalriVan.Services.Uber.Interfaces;
using RalriVan.Services.Update;
using RalriVan.Services.Update.Interfaces;
using RalriVan.Services.User;
using RalriVan.Services.User.Interfaces;
using Microsoft.Extensions.DependencyInjection;

namespace RalriVan.Extensions;

public static class ServiceExtensions
{
    /// <summary>
    /// Call this once. Each Add appends a registration, so a second call duplicates them all, and
    /// resolving one service then gives the last registration.
    /// </summary>
    public static IServiceCollection AddServiceCustom(this IServiceCollection services)
    {
        // Singletons: the HttpClientFactory builds the AuthenticationDelegatingHandler in a scope
        // of its own, so whatever it shares with the screens (token, session and company gates,
        // connectivity) must be one instance, or their events never reach the UI. Services that
        // keep events, timers, queues or connections live here too. INotificationHubService is
        // already registered in HostingExtensions.
        services.AddSingleton<IServerEndpoint, ServerEndpoint>();
        // These share one instance between the auth handler and the screens. Registering them as
        // scoped would give the handler its own copy, and a token or session change made in one
        // would not reach the other.
        services.AddSingleton<ITokenStorage, TokenStorage>();
        services.AddSingleton<ISessionGate, SessionGate>();
        services.AddSingleton<ICompanyGate, CompanyGate>();
        services.AddSingleton<IOfflineCredentialStore, OfflineCredentialStore>();
        services.AddSingleton<IConnectivityService, ConnectivityService>();
        services.AddSingleton<ILocalStore, LocalStore>();
        services.AddSingleton<IOutboxSyncService, OutboxSyncService>();
        services.AddSingleton<IToastService, ToastService>();
        // Every platform gets this one implementation. Replacing it means swapping this single
        // line.
        services.AddSingleton<IPlatformAlerts, NoopPlatformAlerts>();
        services.AddSingleton<IPrinterStore, PrinterStore>();
        // Print and auto-print reach the scoped API services through IServiceScopeFactory.
        services.AddSingleton<IPrintService, PrintService>();
        services.AddSingleton<IAutoPrintService, AutoPrintService>();
        services.AddSingleton<IDevicePushRegistration, DevicePushRegistration>();
        services.AddSingleton<IMenuLinkService, MenuLinkService>();
        services.AddSingleton<ILogShareService, LogShareService>();
        // The gateway app's result comes back through HandleResult to the charge still waiting.
        services.AddSingleton<ITapPaymentService, TapPaymentService>();
        // The lifetime is per app: one instance lives as long as the provider does.
        services.AddSingleton<IUpdateService, UpdateService>();

        // Scoped: the session, the offline order path and the API clients. The grid adaptors open
        // a scope of their own for each read, so the API clients they resolve are disposed with it.
        services.AddScoped<IAuthService, AuthService>();
        services.AddScoped<ISessionService, SessionService>();
        services.AddScoped<ISetupGuideService, SetupGuideService>();
        // Each scope gets its own cache. A grid adaptor's per-read scope starts with an empty one,
        // not the screen's copy.
        services.AddScoped<ICatalogCache, CatalogCache>();
        services.AddScoped<IOfflineOrderService, OfflineOrderService>();
        services.AddScoped<IOrderService, OrderService>();
        services.AddScoped<IPaymentService, PaymentService>();
        services.AddScoped<ICashRegisterService, CashRegisterService>();
        services.AddScoped<ICompanyService, CompanyService>();
        services.AddScoped<ICartService, CartService>();
        services.AddScoped<ICategoryService, CategoryService>();
        services.AddScoped<ICityService, CityService>();
        services.AddScoped<ICouponService, CouponService>();
        services.AddScoped<ICourierService, CourierService>();
        services.AddScoped<ICustomerService, CustomerService>();
        services.AddScoped<IFood99ApiService, Food99ApiService>();
        services.AddScoped<IGatewayService, GatewayService>();
        services.AddScoped<IIFoodApiService, IFoodApiService>();
        services.AddScoped<IItemService, ItemService>();
        services.AddScoped<IMethodGatewayService, MethodGatewayService>();
        services.AddScoped<INeighborhoodService, NeighborhoodService>();
        services.AddScoped<IPartnerDeliveryService, PartnerDeliveryService>();
        services.AddScoped<IProductService, ProductService>();
        services.AddScoped<IPromotionService, PromotionService>();
        services.AddScoped<IReportService, ReportService>();
        services.AddScoped<ISideDishService, SideDishService>();
        services.AddScoped<IStockService, StockService>();
        services.AddScoped<ITableService, TableService>();
        services.AddScoped<IUserService, UserService>();
        // A scoped service resolved from the root provider lives until the app ends. Resolve these
        // from a scope.
        services.AddScoped<IUberApiService, UberApiService>();

        // Returned so that calls on the collection can be chained.
        return services;
    }
}
