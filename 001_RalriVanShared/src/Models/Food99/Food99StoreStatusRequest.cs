using System.ComponentModel.DataAnnotations;
using RalriVan.Shared.Enums;

namespace RalriVan.Shared.Models.Food99;

/// <summary>
/// Comando de loja enviado à 99Food. Tempo e motivo só acompanham a pausa.
/// </summary>
public record Food99StoreStatusRequest(
    [property: Required] Food99StoreAction? Action,
    Food99PauseTime? PauseTime,
    Food99PauseReason? PauseReason);
