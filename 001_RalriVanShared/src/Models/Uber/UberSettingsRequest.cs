namespace RalriVan.Shared.Models.Uber
{
    /// <summary>
    /// Patch-like toggles. The web UI sends both on every save (it owns the full
    /// state), so a field the user doesn't want is sent false rather than omitted
    /// — a bool can't distinguish "off" from "leave alone".
    /// </summary>
    public record UberSettingsRequest(bool Pincode, bool ProofPhoto);
}
