namespace RalriVan.Shared.Models.Food99;

/// <summary>Expõe se o vínculo 99Food da loja está habilitado.</summary>
public record Food99ConnectionResponse(bool Enabled);
