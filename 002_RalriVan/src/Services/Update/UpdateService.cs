using RalriVan.Extensions;
using RalriVan.Services.Update.Interfaces;
using Velopack;

namespace RalriVan.Services.Update;

/// <summary>
/// Atualização do app pelo Velopack, no feed de releases (<see cref="HttpClientExtensions.GetUpdateFeedUrl"/>).
/// </summary>
public class UpdateService : IUpdateService
{
    private readonly UpdateManager _manager = new(HttpClientExtensions.GetUpdateFeedUrl());

    /// <summary>The release found by the last check; the download applies this one.</summary>
    private UpdateInfo? _pending;

    public async Task<UpdateCheckResult?> CheckForUpdateAsync()
    {
        // Sem instalação do Velopack (ex.: rodando do build) não há o que atualizar: o Velopack
        // não verifica nada e a resposta é "em dia".
        if (!_manager.IsInstalled) return null;

        _pending = await _manager.CheckForUpdatesAsync();
        return _pending is null
            ? null
            : new UpdateCheckResult(_pending.TargetFullRelease.Version.ToString(), _pending.TargetFullRelease.NotesMarkdown);
    }

    public async Task DownloadAndApplyAsync(IProgress<int>? progress = null)
    {
        var info = _pending ?? await _manager.CheckForUpdatesAsync()
            ?? throw new InvalidOperationException("Nenhuma atualização disponível.");
        await _manager.DownloadUpdatesAsync(info, p => progress?.Report(p));
        // Fecha o app, aplica a versão baixada e abre de novo.
        _manager.ApplyUpdatesAndRestart(info);
    }
}
