// Stand-in for System.Security.Cryptography.ProtectedData (Windows DPAPI, which throws
// PlatformNotSupportedException on Linux), written from its caller Services/Auth/TokenStorage.cs.
// Protect/Unprotect hand on to ASP.NET Core Data Protection, with its key ring kept in a folder of
// the user's data (KeyDirectory). The scope and the optional entropy go into the purpose, so data
// protected with other entropy or another scope does not unprotect.
using Microsoft.AspNetCore.DataProtection;

namespace System.Security.Cryptography;

public static class ProtectedData
{
    private const string ApplicationName = "System.Security.Cryptography.ProtectedData";

    private static readonly object Gate = new();
    private static string? _keyDirectory;
    private static (string Directory, IDataProtectionProvider Provider)? _current;

    /// <summary>
    /// Folder of the key ring. Default: &lt;LocalApplicationData&gt;/System.Security.Cryptography.ProtectedData/keys
    /// (on Linux ~/.local/share/...). A host may point it at its own data folder before the first call.
    /// </summary>
    public static string KeyDirectory
    {
        get => _keyDirectory ?? DefaultKeyDirectory();
        set => _keyDirectory = string.IsNullOrEmpty(value) ? null : Path.GetFullPath(value);
    }

    public static byte[] Protect(byte[] userData, byte[]? optionalEntropy, DataProtectionScope scope)
    {
        ArgumentNullException.ThrowIfNull(userData);
        return CreateProtector(optionalEntropy, scope).Protect(userData);
    }

    public static byte[] Unprotect(byte[] encryptedData, byte[]? optionalEntropy, DataProtectionScope scope)
    {
        ArgumentNullException.ThrowIfNull(encryptedData);
        // Data Protection throws CryptographicException for data it cannot read, as DPAPI does.
        return CreateProtector(optionalEntropy, scope).Unprotect(encryptedData);
    }

    private static IDataProtector CreateProtector(byte[]? optionalEntropy, DataProtectionScope scope)
    {
        if (!Enum.IsDefined(scope))
            throw new ArgumentOutOfRangeException(nameof(scope));

        var entropy = optionalEntropy is { Length: > 0 } ? Convert.ToHexString(optionalEntropy) : "none";
        return Provider().CreateProtector(ApplicationName, scope.ToString(), "entropy:" + entropy);
    }

    private static IDataProtectionProvider Provider()
    {
        var directory = KeyDirectory;
        lock (Gate)
        {
            if (_current is { } current && current.Directory == directory)
                return current.Provider;

            // One application name for every program, as DPAPI ties data to the user, not to a program.
            var provider = DataProtectionProvider.Create(new DirectoryInfo(directory), builder => builder.SetApplicationName(ApplicationName));
            _current = (directory, provider);
            return provider;
        }
    }

    private static string DefaultKeyDirectory()
    {
        var data = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.DoNotVerify);
        if (string.IsNullOrEmpty(data))
            throw new CryptographicException("No user data folder to keep the key ring in; set ProtectedData.KeyDirectory.");
        return Path.Combine(data, ApplicationName, "keys");
    }
}
