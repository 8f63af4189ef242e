/*
 * Loads a native library from a given directory, looks up one fixed export, calls it and throws if
 * it returns a nonzero code. The process working directory is switched to that directory for the
 * whole call. It is restored in the finally block, together with freeing the library, whether
 * loading, lookup or the call failed.
 */
using System;
using System.Runtime.InteropServices;

public sealed class NativeLibraryRunner
{
    public NativeLibraryRunner()
    {
    }

    public static void RunNativeEntryPoint(string directory, string libraryName)
    {
        var libraryHandle = IntPtr.Zero;
        string previousDirectory = System.IO.Directory.GetCurrentDirectory();
        // The current directory is process-wide, so other threads see this change until the
        // finally block restores it.
        System.IO.Directory.SetCurrentDirectory(directory);
        try
        {
            libraryHandle = LoadNativeLibrary(directory, libraryName);
            // A nonzero return throws; for example, a result of 3 gives a message holding the
            // library name and "3".
            uint result = GetEntryPoint(libraryName, libraryHandle).Invoke();
            if (result != 0)
            {
                throw new Exception(StringDecoder.alt(-1608959976) + libraryName + StringDecoder.alt(-1608957980) + result.ToString());
            }
        }
        finally
        {
            NativeLibraryMethods.FreeLibrary(libraryHandle);
            System.IO.Directory.SetCurrentDirectory(previousDirectory);
        }
    }

    private static EntryPointDelegate GetEntryPoint(string libraryName, IntPtr libraryHandle)
    {
        var procAddress = NativeLibraryMethods.GetProcAddress(libraryHandle, StringDecoder.alt(-1608957988));
        if (procAddress == IntPtr.Zero)
        {
            throw new Exception(StringDecoder.alt(-1608958028) + libraryName + StringDecoder.alt(-1609025165));
        }

        // The export must take no arguments and return a 32-bit unsigned value to match
        // EntryPointDelegate.
        return (EntryPointDelegate) Marshal.GetDelegateForFunctionPointer(procAddress, typeof (EntryPointDelegate));
    }

    private static IntPtr LoadNativeLibrary(string directory, string libraryName)
    {
        // default gives zero flags, under which LoadLibraryEx loads the library like LoadLibrary;
        // the full path comes from Path.Combine.
        var libraryHandle = NativeLibraryMethods.LoadLibraryEx(System.IO.Path.Combine(directory, libraryName), IntPtr.Zero, default(NativeLibraryMethods.LoadLibraryFlags));
        if (libraryHandle == IntPtr.Zero)
        {
            throw new Exception(StringDecoder.alt(-1608958078) + libraryName + StringDecoder.alt(-1609025165));
        }

        return libraryHandle;
    }

    internal delegate uint EntryPointDelegate();
}
