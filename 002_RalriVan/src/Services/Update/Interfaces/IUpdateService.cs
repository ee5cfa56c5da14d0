namespace RalriVan.Services.Update.Interfaces;

public interface IUpdateService
{
    /// <summary>
    /// Only checks; nothing is downloaded until DownloadAndApplyAsync runs. Null means up to date.
    /// </summary>
    Task<UpdateCheckResult?> CheckForUpdateAsync();

    /// <summary>Baixa e aplica a nova versão, reportando o progresso.</summary>
    Task DownloadAndApplyAsync(IProgress<int>? progress = null);
}

/// <summary>Versão nova disponível e as notas dela.</summary>
public sealed record UpdateCheckResult(string Version, string? Notes);
