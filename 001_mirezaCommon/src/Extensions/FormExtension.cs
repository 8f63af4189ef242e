/*
 * Runs an action on a form's UI thread, waiting through Invoke when called from another thread.
 * When a control is passed, that control's thread check is used in place of the form's.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Windows.Forms;

namespace mireza.Common.Extensions
{
    public static class FormExtension
    {
        public static void CallSafeThreadAction(this Form form, Action action, Control control = null)
        {
            if (control == null)
            {
                if (form.InvokeRequired)
                {
                    form.Invoke(action);
                    return;
                }

                action();
                return;
            }

            control.CallSafeThreadAction(action);
        }
    }
}
