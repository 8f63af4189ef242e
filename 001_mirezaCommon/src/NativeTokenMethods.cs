/*
 * Declares advapi32 and kernel32 entry points for logging a user on, duplicating tokens, reverting
 * impersonation and closing handles; SetLastError lets callers read Marshal.GetLastWin32Error
 * after a failure.
 */
using System;
using System.Runtime.InteropServices;
using System.Security.Principal;

internal sealed class NativeTokenMethods
{
    /// <summary>
    /// Nonzero means success, with the new token written to token.
    /// </summary>
    [DllImport("advapi32.dll", SetLastError = true)]
    public static extern int LogonUser(string userName, string domain, string password, int logonType, int logonProvider, ref IntPtr token);

    [DllImport("advapi32.dll", CharSet = CharSet.Auto, SetLastError = true)]
    public static extern int DuplicateToken(IntPtr existingToken, int impersonationLevel, ref IntPtr duplicateToken);

    [DllImport("advapi32.dll", CharSet = CharSet.Auto, SetLastError = true)]
    public static extern bool RevertToSelf();

    [DllImport("kernel32.dll", CharSet = CharSet.Auto)]
    public static extern bool CloseHandle(IntPtr handle);

    public NativeTokenMethods() { }
}
