using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Text;

namespace mireza.Migration.Core.Windows
{
    /// <summary>
    /// Strings that Windows gives through kernel32 calls.
    /// </summary>
    public static class WindowsStringUtil
    {
        /// <summary>
        /// The computer's name in the given format; the first call asks for the buffer size.
        /// </summary>
        public static string GetComputerNameEx(Win32Native.ComputerNameFormat format)
        {
            uint size = 0;
            Win32Native.GetComputerNameEx(format, null, ref size);
            var buffer = new StringBuilder((int)size);
            if (!Win32Native.GetComputerNameEx(format, buffer, ref size))
            {
                throw new Win32Exception(Marshal.GetLastWin32Error());
            }

            return buffer.ToString();
        }
    }
}
