namespace RalriVan.Shared.Rules;

/// <summary>Como a resposta da loja aparece ao lado da mensagem da avaliação.</summary>
public static class IFoodReplies
{
    /// <summary>A mensagem da avaliação sem o ponto final, seguida da resposta da loja.</summary>
    public static string With(string message, string reply)
        => string.IsNullOrWhiteSpace(reply) ? message : $"{message.TrimEnd('.', ' ')}: {reply.Trim()}";
}
