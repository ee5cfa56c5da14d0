namespace RalriVan.Shared.Enums;

/// <summary>Estado de uma tarefa de importação de cardápio.</summary>
public enum Food99MenuTaskStatus
{
    /// <summary>Aguardando processamento (0).</summary>
    Waiting = 0,

    /// <summary>Concluída (1).</summary>
    Success = 1,

    /// <summary>Falhou (2).</summary>
    Failed = 2,

    /// <summary>Aguardando nova tentativa (3).</summary>
    WaitRetry = 3,

    /// <summary>Em execução (4).</summary>
    Running = 4,

    /// <summary>Concluída com falhas parciais em itens do lote (5).</summary>
    PartialSuccess = 5
}
