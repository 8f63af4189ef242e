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
    public static readonly int WM_SHOWTHIS = RegisterShowThisMessage();

    /// <summary>
    /// Where user32 is not there (Mono on Linux), an application-private message id (WM_APP + 1)
    /// stands in: windows still compare against it, and no other process broadcasts it.
    /// </summary>
    private static int RegisterShowThisMessage()
    {
        try
        {
            return RegisterWindowMessage("WM_SHOWTHIS");
        }
        catch (Exception e) when (e is EntryPointNotFoundException || e is DllNotFoundException)
        {
            return 0x8000 + 1;
        }
    }

    public static void ShowThis()
    {
        try
        {
            PostMessage((IntPtr)HWND_BROADCAST, WM_SHOWTHIS, IntPtr.Zero, IntPtr.Zero);
        }
        catch (Exception e) when (e is EntryPointNotFoundException || e is DllNotFoundException)
        {
            // No window broadcast without user32: the running instance is not raised.
        }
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
