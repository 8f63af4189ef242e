using System.Globalization;
using System.Resources;
using System.Xml.Linq;
using TimeZoneConverter;

namespace mireza.Common.Properties
{
    /// <summary>
    /// Generated-style accessor of the "mireza.Common.Properties.Resource" resource. Its
    /// timezone_windows entry is the CLDR windowsZones table (mapZone elements, Windows zone in
    /// "other", space-separated IANA ids in "type"); when the resource is not embedded, the same
    /// table is built from the TimeZoneConverter package's CLDR mapping.
    /// </summary>
    internal static class Resource
    {
        private static ResourceManager resourceMan;
        private static string timezoneWindows;

        internal static ResourceManager ResourceManager =>
            resourceMan ??= new ResourceManager("mireza.Common.Properties.Resource", typeof(Resource).Assembly);

        internal static CultureInfo Culture { get; set; }

        internal static string timezone_windows => timezoneWindows ??= GetString(nameof(timezone_windows)) ?? BuildWindowsZones();

        private static string GetString(string name)
        {
            try
            {
                return ResourceManager.GetString(name, Culture);
            }
            catch (MissingManifestResourceException)
            {
                return null;
            }
        }

        private static string BuildWindowsZones()
        {
            var zones = TZConvert.KnownIanaTimeZoneNames
                .Select(iana => TZConvert.TryIanaToWindows(iana, out var windows) ? new { iana, windows } : null)
                .Where(z => z != null)
                .GroupBy(z => z.windows)
                .OrderBy(g => g.Key, StringComparer.Ordinal)
                .Select(g => new XElement("mapZone",
                    new XAttribute("other", g.Key),
                    new XAttribute("territory", "001"),
                    new XAttribute("type", string.Join(" ", g.Select(z => z.iana).OrderBy(i => i, StringComparer.Ordinal)))));

            return new XDocument(new XElement("supplementalData",
                new XElement("windowsZones", new XElement("mapTimezones", zones)))).ToString();
        }
    }
}
