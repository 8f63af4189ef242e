/*
 * Delegate with the signature of a Windows hook callback procedure.
 */
using System;

namespace mireza.Common {
  public delegate IntPtr HookProc(int nCode, IntPtr wParam, IntPtr lParam);
}
