/*
 * Validation errors for option choices on an order, including pizza building rules. Every case is
 * BadRequest, even missing options, and each method throws a UserFriendlyException without
 * returning.
 */
using System.Diagnostics.CodeAnalysis;
using RalriVan.Shared.Enums;

namespace RalriVan.Shared.Exceptions;

[ExcludeFromCodeCoverage]
public static class OptionException
{
    [DoesNotReturn]
    public static UserFriendlyException ThrowOptionNotFound()
    {
        const string message = "Uma ou mais opções não foram encontradas ou estão inativas.";
        throw new UserFriendlyException(ErrorCode.BadRequest, message, message);
    }

    [DoesNotReturn]
    public static UserFriendlyException ThrowRepeatedChoice()
    {
        const string message = "Uma opção foi escolhida mais de uma vez no mesmo grupo.";
        throw new UserFriendlyException(ErrorCode.BadRequest, message, message);
    }

    [DoesNotReturn]
    public static UserFriendlyException ThrowBelowMinimum(string groupName, int minimum)
    {
        // A minimum of 1 gets singular wording. For example, minimum 2 with group "Bordas" gives
        // "Escolha pelo menos 2 em Bordas."
        var message = minimum == 1
            ? $"Escolha uma opção de {groupName}."
            : $"Escolha pelo menos {minimum} em {groupName}.";
        throw new UserFriendlyException(ErrorCode.BadRequest, message, message);
    }

    [DoesNotReturn]
    public static UserFriendlyException ThrowPizzaProblem(PizzaProblem problem)
    {
        // Each listed PizzaProblem maps to its own text. Any other value falls back to the
        // repeated-choice wording that ThrowRepeatedChoice also uses.
        var message = problem switch
        {
            PizzaProblem.MissingSize => "Escolha o tamanho da pizza.",
            PizzaProblem.MissingFlavor => "Escolha pelo menos 1 sabor.",
            PizzaProblem.TooManyFlavors => "Esse tamanho não aceita tantos sabores.",
            PizzaProblem.UnavailableInSize => "Um sabor, borda ou massa escolhido não existe nesse tamanho.",
            _ => "Uma opção foi escolhida mais de uma vez no mesmo grupo."
        };
        throw new UserFriendlyException(ErrorCode.BadRequest, message, message);
    }

    [DoesNotReturn]
    public static UserFriendlyException ThrowAboveMaximum(string groupName, int maximum)
    {
        // Unlike the minimum, there is no singular form, so a maximum of 1 reads "no máximo 1".
        var message = $"Escolha no máximo {maximum} em {groupName}.";
        throw new UserFriendlyException(ErrorCode.BadRequest, message, message);
    }
}
