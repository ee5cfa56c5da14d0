namespace RalriVan.Services.Update.Interfaces;

public interface IUpdateService
{
    /// <summary>
    /// Only checks; nothing is downloaded until DownloadAndApplyAsync runs.
    /// </summary>
    Task<UpdateCheckResult> CheckForUpdateAsync();

    /// <summary>Baixa e aplica a nova versão, reportando o progresso.</summary>
    Task DownloadAndApplyAsync(IProgress<int>? progress = null);
}
