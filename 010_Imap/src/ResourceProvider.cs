/*
 * Holds process-wide and per-thread cached resources: GetCache lazily creates one shared instance
 * under a lock and hands out a new handle to it on each call, while GetManifestStream opens the
 * embedded resource once per thread and reuses that stream.
 */
using System;
using System.IO;
using System.Runtime.CompilerServices;

internal static class ResourceProvider
{
    private static SharedInstance _sharedInstance;

    [ThreadStatic]
    private static Stream _manifestStream;

    [MethodImpl(MethodImplOptions.Synchronized)]
    public static InstanceHandle GetCache()
    {
        if (_sharedInstance == null)
        {
            _sharedInstance = new SharedInstance();
        }

        return new InstanceHandle(_sharedInstance);
    }

    public static Stream GetManifestStream()
    {
        if (ResourceProvider._manifestStream == null)
        {
            ResourceProvider._manifestStream =
                typeof(ResourceProvider)
                    .Assembly.GetManifestResourceStream("5d019661bdb84a2da98ef88f7c5afcf3");
        }

        return ResourceProvider._manifestStream;
    }
}
