/*
 * Holds plain data classes that describe hosted Exchange providers and their platforms. It also
 * turns the site theme set in application configuration into the CSS class names that views use.
 */
using PoweredBy.Common;

namespace PoweredBy.Web.Common
{
    public class HostedExchangePlatform
    {
        public HostedExchangePlatform()
        {
        }

        public int Id { get; set; }
        public string Name { get; set; }
        public string EWSUrl { get; set; }
        public string AutoDiscoveryUrl { get; set; }

        public mireza.Common.ExchangeVersion ExchangeVersion { get; set; }
    }
    public class HostedExchangeProvider
    {
        public HostedExchangeProvider()
        {
        }

        public string Name { get; set; }

        public System.Collections.Generic.List<HostedExchangePlatform> Platforms { get; set; }
    }

    public static class ThemeHelper
    {
        /// <summary>
        /// Calls GetConfiguration on every use, and both CSS helpers below switch on its result.
        /// </summary>
        public static Theme ReadConfigTheme()
        {
            return ApplicationConfiguration.GetConfiguration().ThemeSite;
        }

        /// <summary>
        /// Any theme other than Google falls back to the Microsoft logo class, including values not
        /// listed in the switch.
        /// </summary>
        public static string GetLogoImageCssClass()
        {
            switch (ReadConfigTheme())
            {
                case Theme.Microsoft:
                    return "microsoft-logo";
                case Theme.Google:
                    return "google-logo";
                default:
                    return "microsoft-logo";
            }
        }

        /// <summary>
        /// Follows the same fallback as the logo helper, so the two class names always describe the
        /// same theme.
        /// </summary>
        public static string GetCssClassName()
        {
            switch (ReadConfigTheme())
            {
                case Theme.Microsoft:
                    return "microsoft";
                case Theme.Google:
                    return "google";
                default:
                    return "microsoft";
            }
        }
    }
}
