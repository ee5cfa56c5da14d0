namespace RalriVan.Shared.Constants;

// Cabeçalhos HTTP usados pela API.
public static class GatewayHeaders
{
    // Cabeçalho da chave do gateway de integração.
    public const string GatewayKey = "X-Gateway-Key";

    // Chave de idempotência: se o cliente repetir o pedido com a mesma chave,
    // a API devolve o mesmo resultado em vez de criar outro pedido.
    public const string IdempotencyKey = "Idempotency-Key";

    // A borda bloqueou a chamada do iFood.
    public const string EdgeBlocked = "X-IFood-Edge-Blocked";

    // Assinaturas dos avisos (webhooks) de entrega da Uber Direct.
    public const string UberSignature = "X-Uber-Signature";
    /// <summary>
    /// Checked together with X-Uber-Signature on delivery webhooks.
    /// </summary>
    public const string PostmatesSignature = "X-Postmates-Signature";
}
