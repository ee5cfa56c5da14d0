using System.ComponentModel.DataAnnotations;

namespace RalriVan.Shared.Models.Stock;

/// <summary>
/// Represents a request to save a recipe with the specified collection of recipe lines.
/// </summary>
/// <param name="Recipe">The list of recipe line requests that define the ingredients and quantities for the recipe. Cannot be null.</param>
public record SaveRecipeRequest(
    [Required]
    List<RecipeLineRequest> Recipe
);
