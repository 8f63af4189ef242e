/*
 * Gives out StoreView objects that all share one StoreContext created on first use, and opens an
 * embedded manifest resource stream that each thread then caches for reuse.
 */
using mireza.Migration.GroupWise;
using System;
using System.IO;
using System.Runtime.CompilerServices;

internal static class AppResources
{
    private static StoreContext storeContext;
    [ThreadStatic]
    private static Stream resourceStream;
    /// <summary>
    /// Synchronized locks the null check and the creation together, so concurrent first calls still
    /// make only one context.
    /// </summary>
    [MethodImpl(MethodImplOptions.Synchronized)]
    public static StoreView CreateStoreView()
    {
        if (storeContext == null)
        {
            storeContext = new StoreContext();
        }
        return new StoreView(storeContext);
    }
    public static Stream OpenManifestResource()
    {
        if (resourceStream == null)
        {
            resourceStream = typeof(AppResources).Assembly.GetManifestResourceStream("409786046b7745b4ba0cb438289a3c9b");
        }
        return resourceStream;
    }
}
