namespace RalriVan.Shared.Enums;

/// <summary>Comando de loja enviado à 99Food.</summary>
public enum Food99StoreAction
{
    /// <summary>Abrir a loja (1).</summary>
    Open = 1,

    /// <summary>Fechar a loja (2).</summary>
    Close = 2,

    /// <summary>Pausar a recepção de pedidos (3).</summary>
    Pause = 3,

    /// <summary>Reabrir uma loja fechada (4).</summary>
    ReopenClosed = 4
}
