// Stand-in for System.Security.Cryptography.DataProtectionScope (Windows DPAPI), written from its
// caller Services/Auth/TokenStorage.cs.
namespace System.Security.Cryptography;

public enum DataProtectionScope
{
    /// <summary>Only the current user can unprotect the data.</summary>
    CurrentUser = 0,

    /// <summary>Any user of the machine can unprotect the data.</summary>
    LocalMachine = 1,
}
