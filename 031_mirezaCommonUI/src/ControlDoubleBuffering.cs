using System.Reflection;
using System.Windows.Forms;

namespace mireza.Common.UI
{
    /// <summary>
    /// Turns double buffering of a control on or off. Control.DoubleBuffered is protected, so it is
    /// set through reflection; large grids (worker lists, upgrade lists) then repaint without
    /// flicker.
    /// </summary>
    public static class ControlDoubleBuffering
    {
        public static void DoubleBuffered(this Control control, bool enabled)
        {
            PropertyInfo property = typeof(Control).GetProperty("DoubleBuffered", BindingFlags.Instance | BindingFlags.NonPublic);
            property?.SetValue(control, enabled, null);
        }
    }
}
