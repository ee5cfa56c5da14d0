/*
 * Carries the one flag that sets whether a product is offered as a cart suggestion.
 */
using System.ComponentModel.DataAnnotations;

namespace RalriVan.Shared.Models.Product;

public record SuggestProductRequest(
    [Required] bool CartSuggestion
);
