// Stand-in for the backend API, written for RalriVan: an option group (side dish) and its
// options.
using RalriVan.Shared.Enums;
using RalriVan.Shared.Models.SideDish;

namespace DegustApi.Store;

/// <summary>
/// The options are kept by id in the order they were picked; a pizza's part groups carry their
/// <see cref="PizzaPart"/> and the product they belong to, and stay out of the plain group list.
/// </summary>
public sealed class SideDishRecord
{
    public Guid Id { get; init; } = Guid.NewGuid();
    public string Name { get; set; } = "";
    public bool Active { get; set; } = true;
    public List<Guid> ItemIds { get; set; } = [];
    public int MinSelection { get; set; }
    public int MaxSelection { get; set; }
    public bool Highlight { get; set; }
    public OptionGroupKind Kind { get; set; } = OptionGroupKind.Ingredients;
    public bool RepeatOptions { get; set; }
    public PizzaPart? PizzaPart { get; set; }
    public Guid? PizzaProductId { get; set; }
    public DateTimeOffset CreatedAt { get; init; }
    public DateTimeOffset? UpdatedAt { get; set; }

    /// <summary>Each option as chosen from this group: the group's id, name and highlight.</summary>
    public SideDishResponse ToResponse(DataStore store) => new(
        Id, Name, Active,
        [.. ItemIds.Select(id => store.Items.FirstOrDefault(i => i.Id == id))
            .OfType<RalriVan.Shared.Models.Item.ItemResponse>()
            .Select(i => i with { SideDishId = Id, SideDishName = Name, Highlight = Highlight, PizzaPart = PizzaPart })],
        CreatedAt, UpdatedAt, MinSelection, MaxSelection, Highlight, Kind, RepeatOptions, PizzaPart);
}
