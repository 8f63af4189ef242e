/*
 * Declares the callback signature for Windows hook procedures: a hook code and two pointer-sized
 * arguments.
 */
using System;

namespace mireza.Migration.Core.Windows
{
    public delegate IntPtr HookProc(int nCode, IntPtr wParam, IntPtr lParam);
}
