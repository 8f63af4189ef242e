/*
 * Loads an ITorletra object into a separate AppDomain and exposes its remoting proxy through the
 * static Proxy property. The static constructor does this once, and its application base is a
 * folder beside the entry assembly. A ClientSponsor keeps the remote object's lease alive.
 * ConfigureTorletraProxy then copies values from a Configuration object and from app settings onto
 * that proxy. Every use depends on the static constructor having succeeded.
 */
namespace mireza.Migration.Core {
    using mireza.Common;
    using mireza.Common.Interfaces;

    using NLog;

    using System;
    using System.Configuration;
    using System.IO;
    using System.Reflection;
    using System.Runtime.Remoting.Lifetime;
    using System.Security.Policy;

    public class Torletra {
        private static readonly Logger logger;
        private static ITorletra proxy;
        private static AppDomain torletraDomain;

        static Torletra() {
            // The same looked-up string names both the logger and the subfolder that becomes the
            // new domain's application base.
            logger = LogManager.GetLogger(GraphHelper.GetString(-344091086));
            try {
                string torletraPath = Path.Combine(
                    Path.GetDirectoryName(Assembly.GetEntryAssembly().Location),
                    GraphHelper.GetString(-344091086));

                logger.Debug(GraphHelper.GetString(-344091075));
                SetProxy(
                    CreateProxy(
                        GraphHelper.GetString(-344091182),
                        torletraPath));
                logger.Debug(GraphHelper.GetString(-344091164));
            } catch (Exception ex) {
                logger.Warn(
                    ex,
                    string.Format(
                        GraphHelper.GetString(-344091264),
                        ex.Message));
                // The inner exception is logged with its own message, so a wrapped cause from
                // domain creation or type loading still shows up in the log.
                if (ex.InnerException != null) {
                    logger.Warn(
                        ex.InnerException,
                        string.Format(
                            GraphHelper.GetString(-344091201),
                            ex.InnerException.Message));
                }

                // Rethrowing makes the type initializer fail. After that, every later use of
                // Torletra throws TypeInitializationException instead of handing out a null Proxy.
                throw;
            }
        }

        public static ITorletra Proxy => proxy;

        private static void SetProxy(ITorletra torletra) {
            proxy = torletra;
        }

        private static ITorletra CreateProxy(
            string domainName,
            string applicationBase) {
            AppDomainSetup setup = new AppDomainSetup {
                                                          ApplicationName = domainName,
                                                          ApplicationBase = applicationBase
                                                      };

            // With null evidence, the new domain takes the current domain's evidence. The domain
            // is kept in a static field but never unloaded here.
            torletraDomain = AppDomain.CreateDomain(domainName, (Evidence)null, setup);
            // The created object lives in the other domain, and the returned value is a proxy to
            // it. The cast only succeeds if the remote type implements ITorletra.
            ITorletra torletra =
                (ITorletra)torletraDomain.CreateInstanceAndUnwrap(
                    GraphHelper.GetString(-344091300),
                    GraphHelper.GetString(-344091330));
            // Without a sponsor, the remote object's lease could expire and later calls through
            // Proxy would fail. Each time the lease asks, the sponsor renews it by RenewalTime,
            // here 365 days.
            ClientSponsor sponsor = new ClientSponsor();

            sponsor.Register((MarshalByRefObject)torletra);
            sponsor.RenewalTime = new TimeSpan(365, 0, 0, 0);

            return torletra;
        }

        /// <summary>
        /// Each property set is a call across the domain boundary into the remote object. The
        /// method returns true on every path that finishes, and exceptions from the proxy
        /// propagate.
        /// </summary>
        public static bool ConfigureTorletraProxy(Configuration configuration) {
            Proxy.DefaultPolicyOwnerSmtpAddress = configuration.TorletraDefaultPolicyOwnerSmtpAddress;

            // The import domain is added to the caller's own list, which changes the Configuration
            // passed in. Calling the method again does not add it twice.
            if (!configuration.TorletraMigrationDomains.Contains(configuration.ImportDomain)) {
                configuration.TorletraMigrationDomains.Add(configuration.ImportDomain);
            }

            Proxy.MigrationDomains = configuration.TorletraMigrationDomains;

            Proxy.OrganizationPublicKey = configuration.TorletraOrganizationPublicKey;
            Proxy.Secret = configuration.TorletraSecret;
            Proxy.TokenID = configuration.TorletraTokenID;
            Proxy.MigrationUuid = configuration.TorletraMigrationUuId;
            Proxy.MigrationVendor = GraphHelper.GetString(-344159963);
            Proxy.MigrationVendorVersion = VersionHelper.GetAppVersionString();
            // These settings default to null when their key is missing. The two host names below
            // fall back to other looked-up strings instead.
            Proxy.DebugOverrideSenderSmtpAddr =
                DefaultAppSettingsReader(GraphHelper.GetString(-344091412), null);
            Proxy.DebugIncludeRecipientSmtpAddr =
                DefaultAppSettingsReader(
                    GraphHelper.GetString(-344091502),
                    null);
            Proxy.MigrationAcmHostName =
                DefaultAppSettingsReader(GraphHelper.GetString(-344091466), GraphHelper.GetString(-344091565));
            Proxy.MigrationAccountsHostName = DefaultAppSettingsReader(
                GraphHelper.GetString(-344091546),
                GraphHelper.GetString(-344091642));
            Proxy.ChilKatAssemblyFileNameOverride =
                DefaultAppSettingsReader(GraphHelper.GetString(-344091620), null);

            return true;
        }

        /// <summary>
        /// Returns the app setting when its key exists, even if the value is empty. The default is
        /// used only when the key is absent.
        /// </summary>
        private static string DefaultAppSettingsReader(
            string key,
            string defaultValue) {
            var appSettingsValue = ConfigurationManager.AppSettings[key];
            if (appSettingsValue != null) {
                return appSettingsValue.ToString();
            }

            return defaultValue;
        }
    }
}
