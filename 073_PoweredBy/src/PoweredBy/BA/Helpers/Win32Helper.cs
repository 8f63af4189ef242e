/*
 * Converts between signed Win32 result values and unsigned HRESULT bits without changing any bits.
 */
using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices;


namespace PoweredBy.BA.Helpers
{
    /// <summary>
    /// A helper class to handle the exit codes from WIN32 API calls.
    /// </summary>
    internal class Win32Helper
    {
        /// <summary>
        /// Keeps the low 16 bits; 0x80070005 gives 5.
        /// </summary>
        public static int GetError(int result) => result & 0xFFFF;

        public static uint GetHResult(int result) => unchecked((uint)result);

        public static int GetResult(uint hr)
        {
            var ec = default(ExitCode);
            ec.HResult = hr;
            return ec.Code;
        }

        /// <summary>
        /// Both fields share offset 0, so 0x80070005 written as HResult reads back as Code
        /// -2147024891.
        /// </summary>
        [StructLayout(LayoutKind.Explicit)]
        private struct ExitCode
        {
            [FieldOffset(0)]
            public uint HResult;

            [FieldOffset(0)]
            public int Code;
        }
    }
}
