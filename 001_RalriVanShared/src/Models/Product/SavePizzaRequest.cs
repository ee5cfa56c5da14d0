/*
 * Carries a pizza pricing rule with size, flavor, edge and crust lists; [Required] rejects null
 * lists but lets empty ones through.
 */
using System.ComponentModel.DataAnnotations;
using RalriVan.Shared.Enums;

namespace RalriVan.Shared.Models.Product;

public record SavePizzaRequest(
    [Required] PizzaPriceRule Rule,
    [Required] List<PizzaSizeRequest> Sizes,
    [Required] List<PizzaOptionRequest> Flavors,
    [Required] List<PizzaOptionRequest> Edges,
    [Required] List<PizzaOptionRequest> Crusts
);
