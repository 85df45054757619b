// Stand-in for System.Security.Cryptography.DataProtectionScope (Windows DPAPI) on machines without Windows.
namespace System.Security.Cryptography;

public enum DataProtectionScope
{
    CurrentUser = 0,
    LocalMachine = 1,
}
