/*
 * Reports process and operating system bitness. Pointer size gives the process bitness. A 32-bit
 * process counts as running on a 64-bit OS only when kernel32 exports IsWow64Process, the call
 * succeeds and it reports WOW64.
 */
using System;
using static mireza.Migration.Core.Windows.Win32Native;

namespace mireza.Migration.Core.Windows
{
    public static class PlatformUtils
    {
        public static bool ExecutingAs64Bit()
        {
            return IntPtr.Size == 8;
        }

        public static bool ExecutingAs32Bit()
        {
            return IntPtr.Size == 4;
        }

        public static bool Is64BitOperatingSystem()
        {
            if (ExecutingAs64Bit())
            {
                return true;
            }

            bool retVal;
            // The && chain calls IsWow64Process only after its export is confirmed; a missing
            // export or a failed call gives false.
            return IsWow64ProcessMethodExists("kernel32.dll", "IsWow64Process")
                && IsWow64Process(GetCurrentProcess(), out retVal)
                && retVal;
        }

        private static bool IsWow64ProcessMethodExists(string moduleName, string methodName)
        {
            var hModule = GetModuleHandle(moduleName);
            if (hModule == IntPtr.Zero)
            {
                return false;
            }

            return GetProcAddress(hModule, methodName) != IntPtr.Zero;
        }
    }
}
