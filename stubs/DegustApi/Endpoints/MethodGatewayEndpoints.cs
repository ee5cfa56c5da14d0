// Stand-in for the backend API, written for RalriVan: /api/v1/methodgateway (which gateway charges
// each payment method, in priority order).
using DegustApi.Errors;
using DegustApi.Store;
using RalriVan.Shared.Enums;
using RalriVan.Shared.Exceptions;
using RalriVan.Shared.Models.Errors;
using RalriVan.Shared.Models.MethodGateway;
using RalriVan.Shared.Rules;

namespace DegustApi.Endpoints;

/// <summary>
/// A method links only to a gateway that charges it (GatewayMethods.Supports), once per gateway;
/// priority starts at 1. Lists come by method, then priority, each with its gateway embedded.
/// </summary>
public static class MethodGatewayEndpoints
{
    public static IEndpointRouteBuilder MapMethodGatewayEndpoints(this IEndpointRouteBuilder app)
    {
        var link = app.MapGroup("/api/v1/methodgateway");

        link.MapPost("/search", (MethodGatewayFilterRequest filter, DataStore store) => store.Read(s =>
            Paging.Page(s.MethodGateways
                .Where(l => filter.Method is null || l.Method == filter.Method)
                .Where(l => filter.GatewayId is null || l.GatewayId == filter.GatewayId)
                .Where(l => filter.Active is null || l.Active == filter.Active)
                .OrderBy(l => l.Method).ThenBy(l => l.Priority).ThenBy(l => l.CreatedAt)
                .Select(l => ToResponse(s, l)), filter.PageIndex, filter.PageSize)));

        link.MapPost("", (CreateMethodGatewayRequest request, DataStore store, TimeProvider clock) => store.Write(s =>
        {
            if (!Enum.IsDefined(request.Method))
                return ApiErrors.BadRequest("Escolha o método de pagamento.", new ErrorDetail("Method", "Valor inválido."));
            if (PriorityInvalid(request.Priority) is { } invalid)
                return invalid;
            var gateway = s.Gateways.FirstOrDefault(g => g.Id == request.GatewayId) ?? throw GatewayException.ThrowNotFound();
            if (!GatewayMethods.Supports(gateway.Type, request.Method))
                throw GatewayException.ThrowMethodNotSupported(gateway.Name, PaymentMethodNames.Full(request.Method));
            if (s.MethodGateways.Any(l => l.Method == request.Method && l.GatewayId == gateway.Id))
                throw GatewayException.ThrowLinkAlreadyExists();
            var record = new MethodGatewayRecord
            {
                Method = request.Method,
                GatewayId = gateway.Id,
                Active = request.Active,
                Priority = request.Priority,
                CreatedAt = clock.GetUtcNow(),
            };
            s.MethodGateways.Add(record);
            return Results.Ok(ToResponse(s, record));
        }));

        link.MapPatch("/{id:guid}", (Guid id, UpdateMethodGatewayRequest request, DataStore store, TimeProvider clock) => store.Write(s =>
        {
            var record = s.MethodGateways.FirstOrDefault(l => l.Id == id) ?? throw GatewayException.ThrowLinkNotFound();
            if (request.Priority is { } priority && PriorityInvalid(priority) is { } invalid)
                return invalid;
            if (request.Active is { } active) record.Active = active;
            if (request.Priority is { } newPriority) record.Priority = newPriority;
            record.UpdatedAt = clock.GetUtcNow();
            return Results.Ok(ToResponse(s, record));
        }));

        link.MapDelete("/{id:guid}", (Guid id, DataStore store) =>
        {
            store.Write(s =>
            {
                var record = s.MethodGateways.FirstOrDefault(l => l.Id == id) ?? throw GatewayException.ThrowLinkNotFound();
                s.MethodGateways.Remove(record);
            });
            return Results.NoContent();
        });

        return app;
    }

    private static MethodGatewayResponse ToResponse(DataStore s, MethodGatewayRecord link)
    {
        var gateway = s.Gateways.First(g => g.Id == link.GatewayId);
        return link.ToResponse(gateway.ToResponse(GatewayEndpoints.DescriptorOf(gateway.Type)));
    }

    private static IResult? PriorityInvalid(int priority) => priority < 1
        ? ApiErrors.BadRequest("A prioridade começa em 1.", new ErrorDetail("Priority", "A prioridade começa em 1."))
        : null;
}
