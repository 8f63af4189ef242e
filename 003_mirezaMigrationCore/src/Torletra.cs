using NLog;
using mireza.Common.Interfaces;
using System;
using System.Configuration;
using System.IO;
using System.Reflection;
using System.Runtime.Remoting.Lifetime;
using System.Security.Policy;

namespace mireza.Migration.Core {
    /// <summary>
    /// Do not reference a Torletra Type to allow the core library to still work with this library..
    /// </summary>
    public class Torletra {
        private static readonly Logger _logger = LogManager.GetLogger("Torletra");
        private static ITorletra _torletraProxy = null;
        private static AppDomain _MyAppDomain = null;

        /// <summary>
        /// Proxy Access to Torletra.dll which has the class Mireza.Encryption.XClient
        /// implementing the ITorletra interface.
        /// </summary>
        public static ITorletra Proxy => _torletraProxy;

        #region AppDomain Setup for Torletra
        /// <summary>
        /// Runs once on first use of Torletra. Rethrowing makes the type unusable for the rest of the
        /// process, since later accesses raise TypeInitializationException.
        /// </summary>
        static Torletra() {
            try {
                // The assembly is looked up in a Torletra subfolder next to the entry executable.
                // GetEntryAssembly returns null under some hosts, which fails here.
                string _execDir = Path.Combine(Path.GetDirectoryName(Assembly.GetEntryAssembly().Location), "Torletra");
                _logger.Debug("Loading Torletra AppDomain...");
                ConfigureProxy(CreateProxy("Torletra", _execDir));
                _logger.Debug("Torletra Acdded to AppDomain...");
            }
            catch (Exception e) {
                _logger.Warn(e, $"Static Contructor For Torletra throw exception '{e.Message}'.");
                if (e.InnerException != null) {
                    _logger.Warn(e.InnerException, $"Static Contructor For Torletra throw inner exception '{e.InnerException.Message}'.");
                }
                throw;
            }
        }

        /// <summary>
        /// Configure the Torletra Proxy Object.
        /// </summary>
        /// <param name="proxy"></param>
        static void ConfigureProxy(ITorletra proxy) {
            _torletraProxy = proxy;
        }

        /// <summary>
        /// Create the Proxy in a separate appDomain specifying the Path to where Torletra.dll is located.
        /// </summary>
        /// <param name="applicationName"></param>
        /// <param name="applicationBase"></param>
        /// <returns></returns>
        private static ITorletra CreateProxy(string applicationName, string applicationBase) {
            AppDomainSetup currentAppDomain = new AppDomainSetup {
                ApplicationName = applicationName,
                ApplicationBase = applicationBase
            };
            // The separate domain keeps the encryption assemblies and their dependencies out of
            // the main domain's binding; it is kept in a static and never unloaded.
            _MyAppDomain = AppDomain.CreateDomain(applicationName, null, currentAppDomain);

            // Calls cross the domain boundary through remoting, so the returned object must be a
            // MarshalByRefObject for the cast and sponsor below.
            ITorletra _proxy = (ITorletra)_MyAppDomain.CreateInstanceAndUnwrap(
                "mireza.Encryption", "mireza.Encryption.XClient"
           );

            ClientSponsor sponsor = new ClientSponsor();

            sponsor.Register((MarshalByRefObject)_proxy);

            // The sponsor renews the remote object's lease so it is not collected during a long
            // migration while idle between calls.
            sponsor.RenewalTime = new TimeSpan(365, 0, 0, 0);

            return _proxy;
        }
        #endregion

        /// <summary>
        /// COnfigure the Torletra Proxy Object
        /// </summary>
        /// <param name="configuration"></param>
        /// <returns></returns>
        public static bool ConfigureTorletraProxy(Configuration configuration)
        {
            Proxy.DefaultPolicyOwnerSmtpAddress = configuration.TorletraDefaultPolicyOwnerSmtpAddress;
            Proxy.MigrationDomains = configuration.TorletraMigrationDomains;
            // The import domain is added only once; this changes the collection taken from
            // configuration as well as the proxy's.
            if (!configuration.TorletraMigrationDomains.Contains(configuration.ImportDomain))
            {
                Proxy.MigrationDomains.Add(configuration.ImportDomain);
            }
            Proxy.OrganizationPublicKey = configuration.TorletraOrganizationPublicKey;
            Proxy.Secret = configuration.TorletraSecret;
            Proxy.TokenID = configuration.TorletraTokenID;
            Proxy.MigrationUuid = configuration.TorletraMigrationUuId;
            Proxy.MigrationVendor = "LORDEFEN";
            Proxy.MigrationVendorVersion = mireza.Common.VersionHelper.GetAppVersionString();
            Proxy.DebugOverrideSenderSmtpAddr = GetOverride("TIDebugOverrideSenderSmtpAddr");
            Proxy.DebugIncludeRecipientSmtpAddr = GetOverride("TIDebugIncludeRecipientSmtpAddr");
            // Each TI setting in app settings overrides its value; only the ACM host has a
            // default, and the others stay null when absent.
            Proxy.MigrationAcmHostName = GetOverride("TIMigrationAcmHostName", "https://accounts.us1.gcp.torletra.com");
            Proxy.ChilKatAssemblyFileNameOverride = GetOverride("TIChilKatAssemblyFileNameOverride");
            return true;
        }

        private static string GetOverride(string name, string defaultValue = null) {
            string result = ConfigurationManager.AppSettings[name];
            return result != null ? result.ToString() : defaultValue;
        }
    }
}
