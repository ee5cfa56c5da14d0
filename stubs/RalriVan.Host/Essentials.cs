// Stand-ins for the MAUI Essentials that MAUI's own platforms provide and plain net10.0 lacks:
// preferences and secure storage kept in files of the data folder, the app's folders, and a
// browser, launcher, share sheet and clipboard that print what they would open and keep the files.
using System.Net.NetworkInformation;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.ApplicationModel.DataTransfer;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Networking;
using Microsoft.Maui.Storage;

namespace RalriVan.Host;

/// <summary>Valores guardados num arquivo JSON, uma chave por nome (com o grupo, quando há).</summary>
public class FilePreferences(string path) : IPreferences
{
    private readonly object _gate = new();
    private readonly Dictionary<string, string> _values = File.Exists(path)
        ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(path)) ?? []
        : [];

    private static string Key(string key, string? sharedName) => sharedName is null ? key : $"{sharedName}/{key}";

    public bool ContainsKey(string key, string? sharedName = null)
    {
        lock (_gate) return _values.ContainsKey(Key(key, sharedName));
    }

    public void Remove(string key, string? sharedName = null) => Change(v => v.Remove(Key(key, sharedName)));

    public void Clear(string? sharedName = null)
        => Change(v =>
        {
            foreach (var k in v.Keys.Where(k => sharedName is null ? !k.Contains('/') : k.StartsWith(sharedName + "/")).ToList())
                v.Remove(k);
        });

    public void Set<T>(string key, T value, string? sharedName = null)
        => Change(v =>
        {
            if (value is null) v.Remove(Key(key, sharedName));
            else v[Key(key, sharedName)] = JsonSerializer.Serialize(value);
        });

    /// <summary>
    /// Any type that System.Text.Json can round-trip is kept here. MAUI's Preferences takes only a
    /// fixed set of simple types and throws NotSupportedException for the rest.
    /// </summary>
    public T Get<T>(string key, T defaultValue, string? sharedName = null)
    {
        lock (_gate)
            return _values.TryGetValue(Key(key, sharedName), out var json) ? JsonSerializer.Deserialize<T>(json)! : defaultValue;
    }

    private void Change(Action<Dictionary<string, string>> change)
    {
        lock (_gate)
        {
            change(_values);
            File.WriteAllText(path, JsonSerializer.Serialize(_values));
        }
    }
}

/// <summary>Armazenamento seguro: os valores vão cifrados (Data Protection) para um arquivo de preferências próprio.</summary>
public class FileSecureStorage(string path) : ISecureStorage
{
    private static readonly byte[] Entropy = Encoding.UTF8.GetBytes("secure-storage");
    private readonly FilePreferences _store = new(path);

    public Task<string?> GetAsync(string key)
    {
        var cipher = _store.Get<string?>(key, null);
        return Task.FromResult(cipher is null ? null
            : Encoding.UTF8.GetString(ProtectedData.Unprotect(Convert.FromBase64String(cipher), Entropy, DataProtectionScope.CurrentUser)));
    }

    public Task SetAsync(string key, string value)
    {
        _store.Set(key, Convert.ToBase64String(ProtectedData.Protect(Encoding.UTF8.GetBytes(value), Entropy, DataProtectionScope.CurrentUser)));
        return Task.CompletedTask;
    }

    public bool Remove(string key)
    {
        var had = _store.ContainsKey(key);
        _store.Remove(key);
        return had;
    }

    public void RemoveAll() => _store.Clear();
}

/// <summary>As pastas do app dentro da pasta de dados.</summary>
public class DataFileSystem(string dataDirectory) : IFileSystem
{
    public string AppDataDirectory { get; } = Directory.CreateDirectory(Path.Combine(dataDirectory, "app")).FullName;
    public string CacheDirectory { get; } = Directory.CreateDirectory(Path.Combine(dataDirectory, "cache")).FullName;

    public Task<Stream> OpenAppPackageFileAsync(string filename)
        => Task.FromResult<Stream>(File.OpenRead(Path.Combine(AppContext.BaseDirectory, filename)));

    public Task<bool> AppPackageFileExistsAsync(string filename)
        => Task.FromResult(File.Exists(Path.Combine(AppContext.BaseDirectory, filename)));
}

/// <summary>
/// Navegador, abridor de arquivos, compartilhamento e área de transferência desta máquina: nada sai
/// dela; o que seria aberto é escrito no console e os arquivos são guardados em opened/.
/// </summary>
public class PrintingShell(string dataDirectory) : IBrowser, ILauncher, IShare, IClipboard
{
    private readonly string _opened = Directory.CreateDirectory(Path.Combine(dataDirectory, "opened")).FullName;
    private string? _text;

    public Task<bool> OpenAsync(Uri uri, BrowserLaunchOptions options) => Open("navegador", uri.ToString());

    /// <summary>
    /// This stub always gives true, whatever the URI. MAUI's Launcher asks the platform whether
    /// some app can open it.
    /// </summary>
    public Task<bool> CanOpenAsync(Uri uri) => Task.FromResult(true);

    public Task<bool> OpenAsync(Uri uri) => Open("abrir", uri.ToString());

    public Task<bool> TryOpenAsync(Uri uri) => Open("abrir", uri.ToString());

    public Task<bool> OpenAsync(OpenFileRequest request) => Open("abrir arquivo", Keep(request.File.FullPath));

    public Task RequestAsync(ShareTextRequest request) => Open("compartilhar", $"{request.Title} {request.Text} {request.Uri}".Trim());

    public Task RequestAsync(ShareFileRequest request) => Open("compartilhar arquivo", Keep(request.File.FullPath));

    public Task RequestAsync(ShareMultipleFilesRequest request)
        => Open("compartilhar arquivos", string.Join(", ", request.Files.Select(f => Keep(f.FullPath))));

    public bool HasText => _text is not null;

    public event EventHandler<EventArgs>? ClipboardContentChanged;

    public Task SetTextAsync(string? text)
    {
        _text = text;
        ClipboardContentChanged?.Invoke(this, EventArgs.Empty);
        return Open("copiar", text ?? "");
    }

    public Task<string?> GetTextAsync() => Task.FromResult(_text);

    private string Keep(string path)
    {
        var kept = Path.Combine(_opened, Path.GetFileName(path));
        File.Copy(path, kept, overwrite: true);
        return kept;
    }

    private static Task<bool> Open(string what, string target)
    {
        Console.WriteLine($"[{what}] {target}");
        return Task.FromResult(true);
    }
}

/// <summary>O aparelho e o app, lidos desta máquina.</summary>
public class MachineInfo : IDeviceInfo, IAppInfo, IConnectivity
{
    private static readonly System.Reflection.AssemblyName App = typeof(RalriVan.MauiProgram).Assembly.GetName();

    public MachineInfo()
        => NetworkChange.NetworkAvailabilityChanged += (_, _) =>
            ConnectivityChanged?.Invoke(this, new ConnectivityChangedEventArgs(NetworkAccess, ConnectionProfiles));

    public string Model => Environment.MachineName;
    public string Manufacturer => Environment.OSVersion.Platform.ToString();
    string IDeviceInfo.Name => Environment.MachineName;
    string IDeviceInfo.VersionString => Environment.OSVersion.VersionString;
    Version IDeviceInfo.Version => Environment.OSVersion.Version;
    public DevicePlatform Platform => DevicePlatform.Create(Environment.OSVersion.Platform.ToString());
    public DeviceIdiom Idiom => DeviceIdiom.Desktop;
    public DeviceType DeviceType => DeviceType.Physical;

    public string PackageName => App.Name!;
    string IAppInfo.Name => App.Name!;
    string IAppInfo.VersionString => App.Version!.ToString(3);
    Version IAppInfo.Version => App.Version!;
    public string BuildString => App.Version!.Revision.ToString();
    public void ShowSettingsUI() => Console.WriteLine("[configurações do app]");
    public AppTheme RequestedTheme => AppTheme.Unspecified;
    public AppPackagingModel PackagingModel => AppPackagingModel.Unpackaged;
    public LayoutDirection RequestedLayoutDirection => LayoutDirection.LeftToRight;

    /// <summary>
    /// This stub always gives Ethernet, unlike MAUI, which reports the device's actual connection
    /// profiles.
    /// </summary>
    public IEnumerable<ConnectionProfile> ConnectionProfiles => [ConnectionProfile.Ethernet];
    public NetworkAccess NetworkAccess => NetworkInterface.GetIsNetworkAvailable() ? NetworkAccess.Internet : NetworkAccess.None;
    public event EventHandler<ConnectivityChangedEventArgs>? ConnectivityChanged;
}
