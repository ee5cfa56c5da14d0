namespace RalriVan.Shared.Constants;

/// <summary>
/// Apps que recebem push e o canal de notificação de cada um.
/// </summary>
public static class PushApps
{
    public const string Pdv = "pdv";
    public const string Courier = "courier";
    /// <summary>
    /// Channel ids are paired with apps only by name. Nothing here maps Pdv to PdvChannel.
    /// </summary>
    public const string PdvChannel = "degust_alerts";
    public const string CourierChannel = "delivery_alerts";

    /// <summary>
    /// This is an exact, case-sensitive match, so "PDV" is rejected and null returns false.
    /// </summary>
    public static bool IsValid(string app) => app is Pdv or Courier;
}
