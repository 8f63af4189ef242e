/*
 * Declares user32 entry points for reading and moving window bounds, installing, chaining and
 * removing windows hooks, and finding a window's owning process, plus a struct grouping window,
 * hook and message handles with a process id.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;
using mireza.Common;

internal sealed class WindowNativeMethods
{
    /// <summary>
    /// Win32 fills a RECT of left, top, right, bottom, so in the Rectangle X and Y hold left and
    /// top while Width and Height hold right and bottom.
    /// </summary>
    [DllImport("user32.dll")]
    public static extern bool GetWindowRect(IntPtr windowHandle, ref Rectangle rectangle);

    [DllImport("user32.dll")]
    public static extern int MoveWindow(IntPtr windowHandle, int x, int y, int width, int height, bool repaint);

    [DllImport("user32.dll")]
    public static extern IntPtr SetWindowsHookEx(int hookId, HookProc hookProc, IntPtr moduleHandle, int threadId);

    [DllImport("user32.dll")]
    public static extern int UnhookWindowsHookEx(IntPtr hookHandle);

    [DllImport("user32.dll")]
    public static extern IntPtr CallNextHookEx(IntPtr hookHandle, int code, IntPtr wParam, IntPtr lParam);

    [DllImport("user32.dll")]
    public static extern uint GetWindowThreadProcessId(IntPtr windowHandle, out uint processId);

    public WindowNativeMethods()
    {
    }

    public struct HookInfo
    {
        public IntPtr windowHandle;
        public IntPtr hookHandle;
        public IntPtr wParam;
        public uint processId;
        public IntPtr lParam;
    }
}
