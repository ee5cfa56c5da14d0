// Stand-in for MAUI's platform application on this machine: it holds the app's services and
// installs the Essentials through the same internal hooks MAUI's own platforms use.
using System.Reflection;
using Microsoft.Maui;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.ApplicationModel.DataTransfer;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Dispatching;
using Microsoft.Maui.Networking;
using Microsoft.Maui.Storage;

namespace RalriVan.Host;

public sealed class HostPlatform(IServiceProvider services) : IPlatformApplication
{
    public IServiceProvider Services { get; } = services;

    public IApplication Application { get; } = services.GetRequiredService<IApplication>();

    public static void Install(string data, MainLoop loop)
    {
        var shell = new PrintingShell(data);
        var machine = new MachineInfo();
        Hook(typeof(Preferences), "SetDefault", new FilePreferences(Path.Combine(data, "preferences.json")));
        Hook(typeof(SecureStorage), "SetDefault", new FileSecureStorage(Path.Combine(data, "secure-storage.json")));
        Hook(typeof(FileSystem), "SetCurrent", new DataFileSystem(data));
        Hook(typeof(Browser), "SetDefault", shell);
        Hook(typeof(Launcher), "SetDefault", shell);
        Hook(typeof(Share), "SetDefault", shell);
        Hook(typeof(Clipboard), "SetDefault", shell);
        Hook(typeof(DeviceInfo), "SetCurrent", machine);
        Hook(typeof(AppInfo), "SetCurrent", machine);
        Hook(typeof(Connectivity), "SetCurrent", machine);
        Hook(typeof(MainThread), "SetCustomImplementation", (Func<bool>)(() => loop.IsMainThread), (Action<Action>)(a => loop.Dispatch(a)));
        DispatcherProvider.SetCurrent(loop);
    }

    private static void Hook(Type essential, string method, params object[] arguments)
        => essential.GetMethod(method, BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public)!.Invoke(null, arguments);
}
