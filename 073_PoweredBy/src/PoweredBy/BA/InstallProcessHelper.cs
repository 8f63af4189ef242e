/*
 * Checks whether the current process holds the built-in Administrators role, and restarts the
 * parent process elevated. GetParentProcess walks a Toolhelp snapshot of all processes. It finds
 * the entry whose id matches the current process and opens that entry's parent by id.
 * RelaunchAsAdministrator takes the parent's executable path and starts it again through the shell
 * with the "runas" verb. It then kills the old parent, whether or not the start succeeded.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Security.Principal;

namespace PoweredBy.BA;

internal static class InstallProcessHelper
{
    /// <summary>
    /// Reports true only when the current Windows identity's principal is in the built-in
    /// Administrators role.
    /// </summary>
    public static bool IsAdministrator()
    {
        WindowsIdentity identity = WindowsIdentity.GetCurrent();
        WindowsPrincipal principal = new WindowsPrincipal(identity);
        return principal.IsInRole(WindowsBuiltInRole.Administrator);
    }

    public static void RelaunchAsAdministrator()
    {
        Process? process = GetParentProcess();
        // Throws when no parent is found or its main module path is empty, so nothing is started
        // and nothing is killed.
        if (process == null || process.MainModule == null || string.IsNullOrEmpty(process.MainModule.FileName))
        {
            throw new Exception("Failed to restart msi installer");
        }
        
        ProcessStartInfo startInfo = new ProcessStartInfo();
        // Shell execute is needed for the "runas" verb to take effect.
        startInfo.UseShellExecute = true;
        startInfo.WorkingDirectory = Environment.CurrentDirectory;
        startInfo.FileName = process.MainModule.FileName;
        startInfo.Verb = "runas";
        try
        {
            Process.Start(startInfo);
        }
        finally
        {
            // Runs even when Process.Start throws, so the parent process ends either way; the
            // current process is not ended here.
            process.Kill();
        }
    }

    public static Process? GetParentProcess()
    {
        var currentId = Process.GetCurrentProcess().Id;
        // The process id argument of 0 is ignored when taking a process snapshot.
        var hSnapshot = CreateToolhelp32Snapshot(TH32CS_SNAPPROCESS, 0);
        if (hSnapshot == IntPtr.Zero) return null;
        // dwSize must hold the struct's marshalled size before Process32First is called, or the
        // enumeration does not fill the entry.
        var pe = new PROCESSENTRY32 { dwSize = (uint)Marshal.SizeOf(typeof(PROCESSENTRY32)) };
        if (Process32First(hSnapshot, ref pe))
        {
            do
            {
                if (pe.th32ProcessID == (uint)currentId)
                {
                    var parentId = (int)pe.th32ParentProcessID;
                    // The handle is closed before GetProcessById, so it is released on both the
                    // success and the exception path.
                    CloseHandle(hSnapshot);
                    try
                    {
                        return Process.GetProcessById(parentId);
                    }
                    catch (ArgumentException)
                    {
                        // GetProcessById throws ArgumentException when no process with that id is
                        // running, for example when the parent has already exited.
                        return null;
                    }
                }
            } while (Process32Next(hSnapshot, ref pe));
        }
        CloseHandle(hSnapshot);
        return null;
    }

    /// <summary>
    /// Snapshot flag that asks for the list of running processes.
    /// </summary>
    private const uint TH32CS_SNAPPROCESS = 0x00000002;

    /// <summary>
    /// Field order and types must match the native PROCESSENTRY32 layout for the marshalled size
    /// and the offsets to line up; szExeFile is a fixed 260-character buffer.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
    public struct PROCESSENTRY32
    {
        public uint dwSize, cntUsage, th32ProcessID;
        public IntPtr th32DefaultHeapID;
        public uint th32ModuleID, cntThreads, th32ParentProcessID;
        public int pcPriClassBase;
        public uint dwFlags;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
        public string szExeFile;
    }

    [DllImport("kernel32.dll", SetLastError = true)]
    private static extern IntPtr CreateToolhelp32Snapshot(uint dwFlags, uint th32ProcessID);

    [DllImport("kernel32.dll")]
    private static extern bool Process32First(IntPtr hSnapshot, ref PROCESSENTRY32 lppe);

    [DllImport("kernel32.dll")]
    private static extern bool Process32Next(IntPtr hSnapshot, ref PROCESSENTRY32 lppe);

    [DllImport("kernel32.dll", SetLastError = true)]
    private static extern bool CloseHandle(IntPtr hHandle);
}
