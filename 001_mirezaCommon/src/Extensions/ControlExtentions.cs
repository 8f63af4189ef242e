/*
 * Runs an action on the thread that owns a control. From another thread the action goes through
 * Invoke, which waits for it to finish; otherwise it runs at once. SafeUpdateText uses this to set
 * Text.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Windows.Forms;

namespace mireza.Common.Extensions
{
    public static class ControlExtentions
    {
        public static void CallSafeThreadAction(this Control control, Action action)
        {
            if (control.InvokeRequired)
            {
                control.Invoke(action);
                return;
            }

            action();
        }

        public static void SafeUpdateText(this Control control, string value)
        {
            CallSafeThreadAction(control, () => { control.Text = value; });
        }
    }
}
