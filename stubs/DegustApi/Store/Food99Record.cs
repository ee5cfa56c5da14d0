// Stand-in for the backend API, written for RalriVan: the store's 99Food link and its store there.
using RalriVan.Shared.Enums;
using RalriVan.Shared.Models.Food99;
using RalriVan.Shared.Rules;

namespace DegustApi.Store;

/// <summary>
/// Support enables the link outside the app: only POST /stub/food99/connection changes it. Until
/// then every 99Food call answers that the integration is not available. The store there starts
/// closed; its state, busy mode, prices and the last menu sent are what the app asked for; Menu is
/// the store's own 99Food menu (POST /stub/food99/menu), the one an import brings in.
/// </summary>
public sealed class Food99Record
{
    public bool Enabled { get; set; }
    public Food99StoreState State { get; set; } = Food99StoreState.Closed;
    public string? PauseReason { get; set; }
    public DateTimeOffset? PausedUntil { get; set; }
    public int? BusyMinutes { get; set; }
    public int? BusyDelayMinutes { get; set; }
    public DateTimeOffset? BusyUntil { get; set; }
    public Food99ConfirmMethod ConfirmMethod { get; set; } = Food99ConfirmMethod.ApiOnly;
    public Food99PricingResponse Pricing { get; set; } = new(0, MarketplacePriceRules.DefaultRounding, []);
    public DateTimeOffset? SentAt { get; set; }
    public Food99MenuTaskStatus? SentStatus { get; set; }
    public string? SentMessage { get; set; }
    public List<string> SentFailures { get; set; } = [];
    public List<Food99MenuItem> Menu { get; } = [];

    /// <summary>A pause and the busy mode end by themselves at their time.</summary>
    public void Expire(DateTimeOffset now)
    {
        if (State == Food99StoreState.Paused && PausedUntil <= now)
            (State, PauseReason, PausedUntil) = (Food99StoreState.Open, null, null);
        if (BusyUntil <= now)
            (BusyMinutes, BusyDelayMinutes, BusyUntil) = (null, null, null);
    }
}

/// <summary>An item of the 99Food menu: sent from a PDV product or made on 99Food itself.</summary>
public sealed record Food99MenuItem(string Category, string Name, decimal Price, Guid? ProductId = null);
