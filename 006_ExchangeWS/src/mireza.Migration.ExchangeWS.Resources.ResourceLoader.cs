/*
 * Gives lazy, shared access to two resources: one SharedStore for the whole process, wrapped in a
 * new DelegateHost per call, and one embedded resource stream per thread.
 */
using System;
using System.IO;
using System.Runtime.CompilerServices;

internal static class ResourceAccess
{
    private static SharedStore ResponderFactoryInstance;

    [ThreadStatic]
    private static Stream ResourceStream;

    /// <summary>
    ///    Gets a handle over the shared store
    /// </summary>
    [MethodImpl(MethodImplOptions.Synchronized)]
    public static DelegateHost CreateHandle()
    {
        if (ResponderFactoryInstance == null)
        {
            ResponderFactoryInstance = new SharedStore();
        }
        return new DelegateHost(ResponderFactoryInstance);
    }

    /// <summary>
    /// The stream is cached per thread and returned again on later calls, so callers on a thread
    /// share its position and a disposed stream stays cached.
    /// </summary>
    public static Stream OpenEmbeddedResource()
    {
        if (ResourceStream == null)
        {
            ResourceStream = typeof(ResourceAccess).Assembly.GetManifestResourceStream("b3a82127ae1d43e792b8a499dfb313ef");
        }
        return ResourceStream;
    }
}
