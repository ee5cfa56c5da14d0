/*
 * Builds a shareable log and reveals it on Windows. FileLog.Export writes a header and every daily
 * log file into one fixed file in the cache folder, and then Explorer is opened with that file
 * selected. Any exception along the way, from the export or from starting Explorer, ends in an
 * error toast rather than propagating.
 */
using RalriVan.Services.Connection;
using RalriVan.Services.Diagnostics.Interfaces;
using RalriVan.Services.Notification.Interfaces;
using RalriVan.Utilities;

namespace RalriVan.Services.Diagnostics;

public class LogShareService(IServerEndpoint endpoint, IToastService toast) : ILogShareService
{
    private readonly IServerEndpoint endpoint = endpoint;

    private readonly IToastService toast = toast;

    private const string ExportFileName = "ralrivan-log.txt";

    public async Task ShareAsync()
    {
        try
        {
            var path = FileLog.Export(Header(), Path.Combine(FileSystem.CacheDirectory, ExportFileName));
            // Explorer is started on the main thread. Its exceptions come back through the awaited
            // task and reach the catch below.
            await MainThread.InvokeOnMainThreadAsync(() => OpenAsync(path));
        }
        catch (Exception ex)
        {
            toast.Error($"Não foi possível gerar o log. {ErrorText.Of(ex)}");
        }
    }

    /// <summary>Abre a pasta que contém o log no Windows (Explorer com o arquivo selecionado)</summary>
    private static Task OpenAsync(string path)
    {
        // The path is quoted inside the /select argument, so a folder name containing spaces still
        // points Explorer at the whole path.
        System.Diagnostics.Process.Start("explorer.exe", $"/select,\"{path}\"");
        return Task.CompletedTask;
    }

    /// <summary>Informações sobre o app e o aparelho</summary>
    private string Header()
        => new System.Text.StringBuilder()
            .AppendLine($"Loja: {StoreHost()}")
            .AppendLine($"Versão: {AppInfo.Current.VersionString}")
            .AppendLine($"Aparelho: {DeviceInfo.Current.Manufacturer} {DeviceInfo.Current.Model}")
            .AppendLine($"Sistema: {DeviceInfo.Current.Platform} {DeviceInfo.Current.VersionString}")
            .AppendLine($"Gerado em: {DateTime.Now:yyyy-MM-dd HH:mm:ss}")
            .AppendLine()
            .ToString();

    /// <summary>Host do servidor configurado, ou aviso de que não há um</summary>
    private string StoreHost()
        => Uri.TryCreate(endpoint.BaseUrl, UriKind.Absolute, out var uri) ? uri.Host : "não configurada";
}
