namespace mireza.Common;

using System;
using System.Runtime.InteropServices;

public class ApplicationExtensions
{
    public const int HWND_BROADCAST = 0xffff;

    [DllImport("user32")]
    public static extern bool PostMessage(IntPtr hwnd, int msg, IntPtr wparam, IntPtr lparam);

    [DllImport("user32")]
    public static extern int RegisterWindowMessage(string message);

    public ApplicationExtensions() { }

    /// <summary>
    /// RegisterWindowMessage returns the same id for the same string in every process, so other
    /// instances can recognise this broadcast.
    /// </summary>
    public static readonly int WM_SHOWTHIS = RegisterWindowMessage("WM_SHOWTHIS");
    public static void ShowThis()
    {
        PostMessage((IntPtr)HWND_BROADCAST, WM_SHOWTHIS, IntPtr.Zero, IntPtr.Zero);
    }
    public static void RestartApplication()
    {
        System.Diagnostics.ProcessStartInfo Info = new System.Diagnostics.ProcessStartInfo();
        // cmd waits two seconds so this process can exit first. The quotes keep paths with spaces
        // intact, and /Restarted marks the relaunch.
        Info.Arguments = "/C timeout /t 2 /nobreak && \"" + System.Windows.Forms.Application.ExecutablePath + "\" /Restarted";
        Info.WindowStyle = System.Diagnostics.ProcessWindowStyle.Hidden;
        Info.CreateNoWindow = true;
        Info.FileName = "cmd.exe";
        System.Diagnostics.Process.Start(Info);
        System.Windows.Forms.Application.Exit();
    }
}
