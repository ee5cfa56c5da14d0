using RalriVan.Shared.Enums;

namespace RalriVan.Shared.Rules;

/// <summary>
/// Os tipos de SideDish (grupos de opcionais):
/// <list type="bullet">
/// <item><description><b>Ingredients</b> — adicionais e ingredientes ("Produto é composto por").</description></item>
/// <item><description><b>Specification</b> — especificação, ex.: ponto da carne.</description></item>
/// <item><description><b>OfferUnit</b> — venda adicional, ex.: bebida.</description></item>
/// <item><description><b>Cutlery</b> — utensílios.</description></item>
/// </list>
/// </summary>
public static class OptionGroupKinds
{
    /// <summary>
    /// Name maps any value outside the three named cases to this kind's text, so it also covers
    /// unknown enum values.
    /// </summary>
    public const OptionGroupKind Default = OptionGroupKind.Ingredients;

    /// <summary>Texto curto (em português) exibido no Restaurant Admin para cada tipo.</summary>
    public static string Name(OptionGroupKind kind) => kind switch
    {
        OptionGroupKind.Specification => "Especificação (ex.: ponto da carne)",
        OptionGroupKind.OfferUnit => "Venda adicional (ex.: bebida)",
        OptionGroupKind.Cutlery => "Utensílios",
        _ => "Adicionais e ingredientes"
    };

    /// <summary>Tipos na ordem em que aparecem no seletor do Restaurant Admin.</summary>
    public static IReadOnlyList<OptionGroupKind> All { get; } =
    [
        OptionGroupKind.Ingredients,
        OptionGroupKind.Specification,
        OptionGroupKind.OfferUnit,
        OptionGroupKind.Cutlery
    ];
}
