/*
 * Hands out readers over one lazily created, shared archive and caches a manifest resource stream
 * per thread. GetProvider is synchronized, so concurrent first calls create only one archive.
 */
using System;
using System.IO;
using System.Reflection;
using mireza.Migration.Core;
using System.Runtime.CompilerServices;

namespace mireza.Migration.Zimbra
{
    internal static class ResourceProvider
    {
        // Fields
        private static ResourceArchive archive;
        /// <summary>
        /// Each thread opens and keeps its own stream on first use, so threads never share a stream
        /// position.
        /// </summary>
        [ThreadStatic]
        private static Stream resourceStream;

        // Methods
        [MethodImpl(MethodImplOptions.Synchronized)]
        public static ResourceReader GetProvider()
        {
            if (archive == null)
            {
                archive = new ResourceArchive();
            }
            return new ResourceReader(archive);
        }

        public static Stream GetResourceStream()
        {
            if (resourceStream == null)
            {
                resourceStream = typeof(ResourceProvider).Assembly.GetManifestResourceStream("84a0314ee8e44603a765643ac91948d2");
            }
            return resourceStream;
        }
    }
}
