/*
 * Declares P/Invoke bindings to the Windows CNG functions in ncrypt.dll for opening a key storage
 * provider, importing a key and encrypting. Safe handle wrappers free provider and key objects
 * through NCryptFreeObject. Each call returns a status code that ThrowOnError can turn into an
 * exception.
 */
using System;
using System.Runtime.InteropServices;
using System.Security;
using Microsoft.Win32.SafeHandles;

internal static class NCryptNative
{
    [SecurityCritical]
    public sealed class ProviderHandle : SafeHandleZeroOrMinusOneIsInvalid
    {
        public ProviderHandle()
            : base(true)
        {}
        /// <summary>
        /// Only a zero handle counts as invalid for these wrappers.
        /// </summary>
        public override bool IsInvalid => handle == IntPtr.Zero;
        /// <summary>
        /// Release reports success only when NCryptFreeObject returns zero.
        /// </summary>
        protected override bool ReleaseHandle()
            => NCryptNative.FreeObject(handle) == 0;
    }
    [SecurityCritical]
    public sealed class KeyHandle : SafeHandleZeroOrMinusOneIsInvalid
    {
        public KeyHandle()
            : base(true)
        {}
        public override bool IsInvalid => handle == IntPtr.Zero;
        protected override bool ReleaseHandle()
            => NCryptNative.FreeObject(handle) == 0;
    }
    /// <summary>
    /// A struct's field order sets its marshaled layout, so these fields must stay in this order.
    /// </summary>
    public struct BufferDescriptor
    {
        public uint Version;
        public int Size;
        public int Type;
        public int Flags;
        public int Offset;
        public int Length;
    }
    [DllImport("ncrypt.dll", EntryPoint = "NCryptFreeObject")]
    public static extern uint FreeObject(IntPtr obj);
    [DllImport("ncrypt.dll", EntryPoint = "NCryptOpenStorageProvider", CharSet = CharSet.Unicode)]
    public static extern uint OpenStorageProvider(out ProviderHandle p0, string p1, uint p2);
    [DllImport("ncrypt.dll", EntryPoint = "NCryptImportKey", CharSet = CharSet.Unicode)]
    public static extern uint ImportKey(ProviderHandle p0, IntPtr p1, string p2, IntPtr p3, out KeyHandle key, [MarshalAs(UnmanagedType.LPArray)] byte[] data, int cbData, uint dwFlags);
    [DllImport("ncrypt.dll", EntryPoint = "NCryptEncrypt")]
    public static extern uint Encrypt(KeyHandle p0, [MarshalAs(UnmanagedType.LPArray)] byte[] p1, int p2, IntPtr p3, [MarshalAs(UnmanagedType.LPArray)] byte[] p4, int p5, out int p6, int p7);
    /// <summary>
    /// Any nonzero status throws InvalidOperationException whose message is the status written as a
    /// decimal number.
    /// </summary>
    public static void ThrowOnError(uint result)
    {
        if (result != 0)
        {
            var code = result;
            throw new InvalidOperationException(code.ToString());
        }
    }
}
