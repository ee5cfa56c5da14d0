/*
 * Both fields are nullable and default to null, so a caller can send either one alone.
 */
namespace RalriVan.Shared.Models.MethodGateway;

public record UpdateMethodGatewayRequest(
    bool? Active = null,
    int? Priority = null);
