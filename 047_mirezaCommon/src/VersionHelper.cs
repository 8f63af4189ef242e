/*
 * Reports this library's assembly version in several forms (a Version, its string, the
 * informational version and two user-agent strings) and builds the installer download URL from it.
 * All of these read one lazily loaded Assembly, and BuildInstallerUrl combines the numeric version
 * with the informational one for beta builds. WildcardRegex turns * and ? patterns into anchored
 * regular expressions.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;

namespace mireza.Common
{
    public class VersionHelper
    {

        /// <summary>
        /// GetExecutingAssembly here is the assembly holding VersionHelper, so versions describe
        /// this library's build, not necessarily the entry program; PublicationOnly lets racing
        /// threads each compute it and keeps the first value stored.
        /// </summary>
        private static readonly Lazy<Assembly> app = new Lazy<Assembly>(() => Assembly.GetExecutingAssembly(), System.Threading.LazyThreadSafetyMode.PublicationOnly);
        public static string GetZenroVoVersionName()
        {
            return "MelveVia Migrate";
        }

        public static Version GetAppVersion()
        {
            return app.Value.GetName().Version;
        }

        public static string GetUserAgent()
        {
            return $"ZenroVo-{GetAppVersionString()}";
        }

        public static string GetServiceUserAgent()
        {
            return $"ZenroVoMigrationService-{GetAppVersionString()}";
        }

        public static string GetAppVersionString()
        {
            return GetAppVersion().ToString();
        }

        public static string GetInfoAppVersionString()
        {
            // Returns Unknown when the assembly has no informational-version attribute, since the
            // pattern match fails on null.
            if(!(System.Attribute.GetCustomAttribute(app.Value, typeof(AssemblyInformationalVersionAttribute)) is AssemblyInformationalVersionAttribute attribute))
            {
                return "Unknown";
            }
            return attribute.InformationalVersion;
        }
        public const string RELEASE_MSI_DOWNLOAD_URL = "https://installers.example/release/Setup-{0}{1}.exe";
        public const string BETA_MSI_DOWNLOAD_URL = "https://installers.example/beta/{0}.{1}/Setup-{2}{3}{4}.exe";
        /// <summary>
        /// MinVersionSupportedUpgrade parses this string during static initialization, so it must
        /// stay a valid dotted version.
        /// </summary>
        public const string SECONDARY_SERVICE_MIN_VERSION = "3.12.1.0";

        /// <summary>
        /// The oldest installed version that this release upgrades in place: the oldest that its
        /// services still work with (SECONDARY_SERVICE_MIN_VERSION). Older installs upgrade to it first.
        /// </summary>
        public static readonly Version MinVersionSupportedUpgrade = new Version(SECONDARY_SERVICE_MIN_VERSION);

        public static string BuildInstallerUrl()
        {
            string url;
            bool is64 = Environment.Is64BitProcess;
            var x64Addition = is64 ? "-x64" : string.Empty;
            var vrs = GetAppVersion();
            if (vrs.Revision == 0)
            {
                url = string.Format(RELEASE_MSI_DOWNLOAD_URL, vrs, x64Addition);
            }
            else
            {
                string release = GetInfoAppVersionString().Split('.').LastOrDefault();
                url = string.Format(BETA_MSI_DOWNLOAD_URL,
                    vrs.Major, vrs.Minor, vrs, x64Addition, !string.IsNullOrEmpty(release) ? $"-{release}" : string.Empty);
            }

            return url;
        }
    }

    /// <summary>
    /// Regex built from a wildcard pattern where * means any run of characters and ? exactly one.
    /// </summary>
    public class WildcardRegex : Regex
    {
        public WildcardRegex(string wildcardPattern, RegexOptions options = RegexOptions.None) : base(TransformWildcardToRegexPattern(wildcardPattern),  options)
        {
        }

        private static string TransformWildcardToRegexPattern(string value)
        {
            // Regex.Escape turns * and ? into \* and \?, which the Replace calls swap for .* and
            // .; the anchors force a whole-input match, so *.pst matches a.pst but not a.pst.bak.
            return "^" + Regex.Escape(value).Replace(@"\*", ".*").Replace(@"\?", ".") + "$";
        }
    }
}
