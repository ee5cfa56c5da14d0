using System.ComponentModel.DataAnnotations;

namespace RalriVan.Shared.Models.Food99;

/// <summary>
/// Liga ou desliga o modo ocupado da loja na 99Food. Duração e preparo a mais (minutos) só
/// acompanham o pedido de ligar.
/// </summary>
public record Food99BusyRequest(
    [property: Required] bool? Busy,
    int? BusyMinutes,
    int? BusyDelayMinutes);
