using System.Reflection;
using System.Windows.Forms;

namespace mireza.Common.UI
{
    /// <summary>
    /// Turns double buffering of a control on or off. Control.DoubleBuffered is protected, so it is
    /// set through reflection; large grids (worker lists, upgrade lists) then repaint without
    /// flicker. SuspendDrawing/ResumeDrawing hold a control's layout and painting while many rows
    /// change, then repaint it once.
    /// </summary>
    public static class WindowsFormsExtensions
    {
        public static void DoubleBuffered(this Control control, bool enabled)
        {
            PropertyInfo property = typeof(Control).GetProperty("DoubleBuffered", BindingFlags.Instance | BindingFlags.NonPublic);
            property?.SetValue(control, enabled, null);
        }

        public static void SuspendDrawing(this Control control)
        {
            control.SuspendLayout();
        }

        public static void ResumeDrawing(this Control control)
        {
            control.ResumeLayout(true);
            control.Invalidate(true);
            control.Update();
        }
    }
}
