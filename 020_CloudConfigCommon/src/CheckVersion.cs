/*
 * Reads the Windows registry to find the installed Outlook major version, whether Outlook is 32-
 * or 64-bit, whether an Office365 key exists, and whether Windows itself is 64-bit.
 * GetOutlookVersion supplies the number that GetOutlookBitness turns into an Office version path,
 * which GetBitness checks first in the native tree and then under Wow6432Node. IsOffice365SetedUp
 * tries the managed registry view first, then falls back to raw RegOpenKeyEx calls with explicit
 * 64- and 32-bit view flags when IsOS64Bit says the OS is 64-bit. The class keeps no state beyond
 * its constant key paths.
 */
namespace CloudConfig.Common
{
    using System;
    using System.Linq;
    using System.Runtime.InteropServices;
    using System.Text;
    using Microsoft.Win32;

    public class CheckVersion
    {
        /// <summary>
        /// Matches the IsWow64Process signature so the function pointer found at run time can be
        /// called as a managed delegate.
        /// </summary>
        private delegate bool IsWow64ProcessDelegate([In] IntPtr handle, out bool isWow64Process);

        private const string _regPathOutlookCommon = @"SOFTWARE\Microsoft\Windows\CurrentVersion\App Paths\OUTLOOK.EXE";
        private const string _regPathOutlookVersion = @"Outlook.Application\CurVer";
        private const string _regPathOutlook365 = @"SOFTWARE\Microsoft\Office365";

        /// <summary>
        /// Access rights and registry-view flags for the samDesired argument of RegOpenKeyEx;
        /// members are OR'd together, as in CheckRegKey64.
        /// </summary>
        public enum RegSAM
        {
            QueryValue = 0x00000001,
            SetValue = 0x00000002,
            CreateSubKey = 0x00000004,
            EnumerateSubKeys = 0x00000008,
            Notify = 0x00000010,
            CreateLink = 0x00000020,
            WOW64_32Key = 0x00000200,
            WOW64_64Key = 0x00000100,
            WOW64_Res = 0x00000300,
            Read = 0x00020019,
            Write = 0x00020006,
            Execute = 0x00020019,
            AllAccess = 0x000f003f
        }

        /// <summary>
        /// Predefined root key handles passed as the hKey argument of RegOpenKeyEx.
        /// </summary>
        public static class RegHive
        {
            public static UIntPtr HKEY_LOCAL_MACHINE = new UIntPtr(0x80000002u);
            public static UIntPtr HKEY_CURRENT_USER = new UIntPtr(0x80000001u);
        }

        [DllImport("Advapi32.dll")]
        private static extern uint RegOpenKeyEx(UIntPtr hKey, string lpSubKey, uint ulOptions, int samDesired, out IntPtr phkResult);

        [DllImport("Advapi32.dll")]
        private static extern uint RegCloseKey(IntPtr hKey);

        [DllImport("advapi32.dll")]
        public static extern int RegQueryValueEx(int hKey, string lpValueName, int lpReserved, ref uint lpType, StringBuilder lpData, ref uint lpcbData);

        [DllImport("kernel32.dll", SetLastError=true, CharSet=CharSet.Ansi)]
        public static extern IntPtr GetProcAddress(IntPtr hwnd, string procedureName);

        [DllImport("kernel32.dll", SetLastError=true)]
        public static extern IntPtr LoadLibrary([MarshalAs(UnmanagedType.LPStr)] string libraryName);

        public static int GetOutlookVersion()
        {
            string version = string.Empty;
            RegistryKey rk = Registry.ClassesRoot.OpenSubKey(_regPathOutlookVersion);
            if (rk != null)
            {
                // The CurVer default value has the form "Outlook.Application.16", so splitting on
                // '.' gives "16" at index 2; a value with fewer parts yields null and the method
                // returns 0.
                version = ((string)rk.GetValue(string.Empty)).Split('.').ElementAtOrDefault(2);
            }

            if (!string.IsNullOrEmpty(version))
            {
                return Convert.ToInt32(version);
            }

            return 0;
        }

        private static string GetRegPathOutlook(string version, bool nativePath = true)
        {
            if (nativePath)
            {
                return string.Format(@"SOFTWARE\Microsoft\Office\{0}\{1}", version, "Outlook");
            }
            else
            {
                return string.Format(@"SOFTWARE\Wow6432Node\Microsoft\Office\{0}\{1}", version, "Outlook");
            }
        }

        /// <summary>
        /// Returns an empty string when the App Paths key is missing; "x86" is only a fallback when
        /// that key exists but neither Office path gives a bitness.
        /// </summary>
        public static string GetOutlookBitness()
        {
            string bitness = string.Empty;
            var rkCommon = Registry.LocalMachine.OpenSubKey(_regPathOutlookCommon);
            if (rkCommon != null)
            {
                // A version of 16 becomes "16.0", giving the path
                // SOFTWARE\Microsoft\Office\16.0\Outlook; a missing version becomes "0.0".
                var version = string.Format("{0}.0", GetOutlookVersion());
                bitness = GetBitness(GetRegPathOutlook(version));
                if (string.IsNullOrEmpty(bitness))
                {
                    bitness = GetBitness(GetRegPathOutlook(version, false));
                    if (string.IsNullOrEmpty(bitness))
                    {
                        bitness = "x86";
                    }
                }
                
            }

            return bitness;
        }

        public static bool IsOffice365SetedUp()
        {
            bool res = false;

            // The managed call sees the view that matches the process bitness, so a 32-bit process
            // on 64-bit Windows is redirected to Wow6432Node; the explicit view flags below look
            // in both trees.
            var rkOutlook365 = Registry.LocalMachine.OpenSubKey(_regPathOutlook365, false);
            if (rkOutlook365 != null)
            {
                res = true;
            }
            else
            {
                if (IsOS64Bit())
                {
                    res = CheckRegKey64(RegHive.HKEY_LOCAL_MACHINE, _regPathOutlook365, RegSAM.WOW64_64Key);
                    if (!res)
                    {
                        res = CheckRegKey64(RegHive.HKEY_LOCAL_MACHINE, _regPathOutlook365, RegSAM.WOW64_32Key);
                    }
                }
                else
                {
                    res = false;
                }
            }

            return res;
        }

        public static bool CheckRegKey64(UIntPtr inHive, string inKeyName, RegSAM in32or64key)
        {
            IntPtr iRegKey = IntPtr.Zero;
            bool bRetValue;
            try
            {
                // The view flag is OR'd with QueryValue, e.g. 0x1 | 0x100 = 0x101 for the 64-bit
                // view; a return code of 0 means the key opened, so it exists.
                uint rc = RegOpenKeyEx(inHive, inKeyName, 0, (int)(RegSAM.QueryValue | in32or64key), out iRegKey);
                bRetValue = (rc == 0);
            }
            finally
            {
                // The handle is closed only when the open call set it, so a failed open leaves
                // nothing to release.
                if (iRegKey != IntPtr.Zero)
                    RegCloseKey(iRegKey);
            }
            return bRetValue;
        }

        public bool GetWindowsBitness()
        {
            return IsOS64Bit();
        }

        public static bool IsOS64Bit()
        {
            // An 8-byte pointer means a 64-bit process and so a 64-bit OS; a 4-byte process asks
            // WOW64 whether it runs on a 64-bit OS.
            if (IntPtr.Size == 8
                || (IntPtr.Size == 4 && Is32BitProcessOn64BitProcessor()))
                return true;
            else
                return false;
        }

        /// <summary>
        /// Looking up the export at run time returns null when kernel32 lacks IsWow64Process,
        /// instead of failing on a missing entry point.
        /// </summary>
        private static IsWow64ProcessDelegate GetIsWow64ProcessDelegate()
        {
            IntPtr handle = LoadLibrary("kernel32");

            if (handle != IntPtr.Zero)
            {
                IntPtr fnPtr = GetProcAddress(handle, "IsWow64Process");

                if (fnPtr != IntPtr.Zero)
                {
                    return (IsWow64ProcessDelegate)Marshal.GetDelegateForFunctionPointer(fnPtr, typeof(IsWow64ProcessDelegate));
                }
            }

            return null;
        }

        private static bool Is32BitProcessOn64BitProcessor()
        {
            IsWow64ProcessDelegate fnDelegate = GetIsWow64ProcessDelegate();

            if (fnDelegate == null)
            {
                return false;
            }

            bool isWow64;
            bool retVal = fnDelegate.Invoke(System.Diagnostics.Process.GetCurrentProcess().Handle, out isWow64);

            // A failed call is treated the same as a process that does not run under WOW64.
            if (retVal == false)
            {
                return false;
            }

            return isWow64;
        }

        private static string GetBitness(string regPath)
        {
            var rkOutlook = Registry.LocalMachine.OpenSubKey(regPath);
            if (rkOutlook != null)
            {
                // Only the native path for version 12.0 matches here and is reported as "x86";
                // other paths read the Bitness value, and if it is absent the caller gets null and
                // treats it as empty.
                if(regPath == GetRegPathOutlook("12.0"))
                {
                    return "x86"; 
                } 
                else
                {
                    return (string)rkOutlook.GetValue("Bitness");
                }                  
            }

            return string.Empty;
        }
    }
}
