using System.Runtime.InteropServices;
using NLog;

namespace mireza.Migration.Core.Windows
{
    /// <summary>
    /// File helpers that need Windows networking (the older core had them in FileUtils).
    /// </summary>
    public static class WindowsFileUtils
    {
        private static readonly Logger Logger = LogManager.GetLogger(nameof(WindowsFileUtils));

        /// <summary>
        /// Connects a UNC share with the current credentials when the folder cannot be seen. Local
        /// paths and shares already reachable are left alone.
        /// </summary>
        public static void EnsureUncAvailability(string path)
        {
            if (path == null || !path.StartsWith(@"\\") || Directory.Exists(path))
            {
                return;
            }

            Logger.Debug("Ensure UNC with WNetAddConnection2: " + path);
            try
            {
                // No local drive letter, password or user name: the connection uses the current
                // logon and is not remembered in the profile (flags 0).
                var resource = new NetResource { RemoteName = path };
                int result = WNetAddConnection2(resource, null, null, 0);
                if (result != 0)
                {
                    throw new Exception("Could not resolve path");
                }

                Logger.Debug("UNC succeeds: " + path);
            }
            catch (Exception ex)
            {
                Logger.Warn("UNC w/credentials failed for: " + path + ": " + ex.Message);
                throw new Exception("Could not resolve UNC path: " + ex.Message);
            }
        }

        [DllImport("mpr.dll", CharSet = CharSet.Unicode)]
        private static extern int WNetAddConnection2(NetResource netResource, string password, string userName, int flags);

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private class NetResource
        {
            public int Scope;
            public int Type;
            public int DisplayType;
            public int Usage;
            public string LocalName;
            public string RemoteName;
            public string Comment;
            public string Provider;
        }
    }
}
