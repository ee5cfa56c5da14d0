/*
 * Holds input for creating a gateway, validated by data annotations: a required type, a name of at
 * most 200 characters and optional settings.
 */
using System.ComponentModel.DataAnnotations;
using RalriVan.Shared.Enums;

namespace RalriVan.Shared.Models.Gateway;

/// <summary>
/// Omitted arguments leave the gateway active but unavailable both online and on POS, with no
/// description or configurations.
/// </summary>
public record CreateGatewayRequest(
    [Required(ErrorMessage = "O tipo do gateway é obrigatório.")]
    GatewayType Type,

    [Required(ErrorMessage = "O nome do gateway é obrigatório.")]
    [StringLength(200, ErrorMessage = "O nome não pode ultrapassar 200 caracteres.")]
    string Name,

    [StringLength(500, ErrorMessage = "A descrição não pode ultrapassar 500 caracteres.")]
    string? Description = null,

    bool Active = true,
    bool AvailableOnline = false,
    bool AvailableOnPos = false,
    Dictionary<string, string>? Configurations = null);
