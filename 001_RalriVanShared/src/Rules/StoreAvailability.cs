namespace RalriVan.Shared.Rules;

/// <summary>
/// Se a loja está aberta e, quando não está, por quê. Quem chama troca isso
/// pela mensagem de cada página; aqui é só decisão, sem texto.
/// </summary>
public enum StoreAvailability { Open, ClosedManually, ClosedToday, OutsideHours }
