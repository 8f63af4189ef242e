using System.Windows.Forms;

/// <summary>
/// Checks on windows that may not exist yet or may already be closed (Program's exception
/// handlers run before, during and after the main window's life).
/// </summary>
internal static class ControlExtensions
{
    public static bool IsDisposedOrNull(this Control control)
    {
        return control == null || control.IsDisposed;
    }
}
