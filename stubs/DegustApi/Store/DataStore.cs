// Stand-in for the backend API, written for RalriVan: everything it keeps, in memory.
namespace DegustApi.Store;

/// <summary>
/// One tenant's data, lost when the process ends. Every read and change goes through
/// <see cref="Read{T}"/> or <see cref="Write"/>, one at a time, so a response is built from one
/// consistent state. Each resource adds its list here.
/// </summary>
public sealed class DataStore
{
    private readonly Lock _gate = new();

    public CompanyRecord Company { get; set; } = new();
    public List<UserRecord> Users { get; } = [];
    public List<SessionRecord> Sessions { get; } = [];
    public List<RalriVan.Shared.Models.City.CityResponse> Cities { get; } = [];
    public List<NeighborhoodRecord> Neighborhoods { get; } = [];
    public List<TableRecord> Tables { get; } = [];
    public List<CustomerRecord> Customers { get; } = [];
    public List<CourierRecord> Couriers { get; } = [];
    public List<CourierSettlementRecord> CourierSettlements { get; } = [];
    public List<PushDeviceRecord> PushDevices { get; } = [];
    public List<FileRecord> Files { get; } = [];
    public List<RalriVan.Shared.Models.Category.CategoryResponse> Categories { get; } = [];
    public List<ProductRecord> Products { get; } = [];
    public List<SideDishRecord> SideDishes { get; } = [];
    public List<RalriVan.Shared.Models.Item.ItemResponse> Items { get; } = [];
    public List<RalriVan.Shared.Models.Promotion.PromotionResponse> Promotions { get; } = [];
    public List<RalriVan.Shared.Models.Coupon.CouponResponse> Coupons { get; } = [];
    public List<RalriVan.Shared.Models.Banner.BannerResponse> Banners { get; } = [];
    public List<StockItemRecord> StockItems { get; } = [];
    public List<StockMovementRecord> StockMovements { get; } = [];
    public RalriVan.Shared.Enums.StockMode StockMode { get; set; }
    /// <summary>Recipes by product id (ProductRecipes) and by option item id (OptionRecipes).</summary>
    public Dictionary<Guid, List<RalriVan.Shared.Models.Stock.RecipeLineRequest>> ProductRecipes { get; } = [];
    public Dictionary<Guid, List<RalriVan.Shared.Models.Stock.RecipeLineRequest>> OptionRecipes { get; } = [];
    /// <summary>Shifts of the drawer, the open one among them (CashRegisterStore.OpenCashRegister).</summary>
    public List<CashRegisterRecord> CashRegisters { get; } = [];
    /// <summary>The public web menu's carts (CartEndpoints; played through /stub/cart).</summary>
    public List<CartRecord> Carts { get; } = [];
    public List<OrderRecord> Orders { get; } = [];
    public List<PaymentRecord> Payments { get; } = [];
    public List<IFoodDisputeRecord> IFoodDisputes { get; } = [];
    public List<GatewayRecord> Gateways { get; } = [];
    public List<MethodGatewayRecord> MethodGateways { get; } = [];
    public MercadoPagoLink MercadoPago { get; } = new();
    public RalriVan.Shared.Models.Company.CompanyPixResponse Pix { get; set; } = new(null, null, null);
    public BillingRecord Billing { get; } = new();
    public UberRecord Uber { get; set; } = new();
    public IFoodRecord IFood { get; } = new();
    public Food99Record Food99 { get; } = new();

    public T Read<T>(Func<DataStore, T> read)
    {
        lock (_gate)
            return read(this);
    }

    public void Write(Action<DataStore> write)
    {
        lock (_gate)
            write(this);
    }

    public T Write<T>(Func<DataStore, T> write)
    {
        lock (_gate)
            return write(this);
    }

    public UserRecord? FindUser(Guid id) => Users.FirstOrDefault(u => u.Id == id);

    public UserRecord? FindUser(string userName) =>
        Users.FirstOrDefault(u => string.Equals(u.UserName, userName, StringComparison.OrdinalIgnoreCase));
}
