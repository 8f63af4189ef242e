/*
 * Declares kernel32 imports to load a library with flags, find an export by name and free the
 * module. SetLastError keeps the Win32 error readable after a failure.
 */
using System;
using System.Runtime.InteropServices;

internal sealed partial class NativeLibraryMethods
{
    [DllImport("kernel32.dll", EntryPoint = "FreeLibrary", SetLastError = true)]
    public static extern bool FreeLibrary(IntPtr module);
    [DllImport("kernel32.dll", EntryPoint = "LoadLibraryExW", CharSet = CharSet.Unicode, SetLastError = true)]
    public static extern IntPtr LoadLibraryEx([MarshalAs(UnmanagedType.LPWStr)] String fileName, IntPtr file, [MarshalAs(UnmanagedType.U4)] LoadLibraryFlags flags);
    /// <summary>
    /// Ansi with ExactSpelling fits GetProcAddress, whose export name is ANSI and which has no W
    /// variant.
    /// </summary>
    [DllImport("kernel32.dll", EntryPoint = "GetProcAddress", ExactSpelling = true, CharSet = CharSet.Ansi, SetLastError = true)]
    public static extern IntPtr GetProcAddress(IntPtr module, String procName);
}
