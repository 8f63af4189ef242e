/*
 * Keeps static lookup tables that link Windows time zone ids, their "(UTC±hh:mm) …" display names,
 * IANA zone ids and UTC offsets in hours, and uses them to turn calendar times into the machine's
 * local time. The static constructor fills the offset, Windows-to-IANA and display-name tables,
 * then parses an embedded XML resource of mapZone elements into OlsonMap, which reads both Windows
 * tables and so must come last. GetDateFromTzid resolves a TZID directly through OlsonMap or,
 * failing that, by parsing iCalendar text and matching the observance offset through OffsetMap,
 * and hands back the matched TimeZoneDetail through its ref parameter.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using DDay.iCal;
using NLog;
using mireza.Common.Properties;
using CultureInfo = System.Globalization.CultureInfo;

namespace mireza.Common
{
    /// <summary>
    /// All members are static, and every table is filled once by the static constructor before any
    /// member runs; instances carry no state of their own.
    /// </summary>
    public class TimeZoneUtil
    {
        /// <summary>
        /// Used here only for the warning written when a time in iCalendar text cannot be
        /// converted.
        /// </summary>
        private static Logger log = LogManager.GetLogger("TimeZoneUtil");

        /// <summary>
        /// Keyed by IANA id taken from the XML type attribute; each value repeats that id alongside
        /// the Windows id and display name, so several keys can carry the same Windows zone.
        /// Lookups use the default case-sensitive comparer.
        /// </summary>
        private static readonly Dictionary<string, TimeZoneDetail> olsonMap = new Dictionary<string, TimeZoneDetail>();
        /// <summary>
        /// Keyed by UTC offset in hours as a double, e.g. +05:45 is 5.75, with one representative
        /// IANA id per offset. Exact double keys work because quarter and half hours are exactly
        /// representable, so a computed 5 + 45/60.0 equals the stored 5.75.
        /// </summary>
        private static readonly Dictionary<double, string> offsetMap = new Dictionary<double, string>();
        /// <summary>
        /// Windows id to one IANA id. Within this class only its keys are read: they decide which
        /// Windows zones from the XML resource enter OlsonMap.
        /// </summary>
        private static readonly Dictionary<string, string> windowsMap = new Dictionary<string, string>();
        /// <summary>
        /// Windows id to its display name. Any Windows id that is both in WindowsMap and in the XML
        /// must have an entry here, or the indexer in LoadOlsonMap throws KeyNotFoundException
        /// during static initialization.
        /// </summary>
        private static readonly Dictionary<string, string> windowsNamesMap = new Dictionary<string, string>();

        /// <summary>
        /// LoadOlsonMap reads WindowsMap and the display-name map, so those two must be filled
        /// before it; LoadOffsetMap has no dependency. Any exception in these steps, such as a
        /// repeated key passed to Add, a missing display name or malformed XML, surfaces as
        /// TypeInitializationException and leaves the class unusable for the rest of the process.
        /// </summary>
        static TimeZoneUtil()
        {
            LoadOffsetMap();
            LoadWindowsMap();
            LoadWindowsNamesMap();
            LoadOlsonMap();
        }

        /// <summary>
        /// These properties hand out the live static dictionaries, so a caller that adds or removes
        /// entries changes the data every other caller sees, including the standard values of
        /// TimezoneStringConverterExchangeWs.
        /// </summary>
        public static Dictionary<string, TimeZoneDetail> OlsonMap => olsonMap;

        public static Dictionary<double, string> OffsetMap => offsetMap;

        public static Dictionary<string, string> WindowsMap => windowsMap;

        private static Dictionary<string, string> GetWindowsNameMap()
        {
            return windowsNamesMap;
        }

        /// <summary>
        /// Dictionary.Add throws on a repeated key, so each Windows id may appear only once, while
        /// values may repeat: GMT Standard Time and Greenwich Standard Time both map to
        /// Europe/London, and Armenian and Caucasus both map to Asia/Yerevan. Removing a key here
        /// drops every IANA id the XML lists for that Windows zone from OlsonMap.
        /// </summary>
        private static void LoadWindowsMap()
        {
            WindowsMap.Add("Afghanistan Standard Time", "Asia/Kabul");
            WindowsMap.Add("Alaskan Standard Time", "America/Anchorage");
            WindowsMap.Add("Arab Standard Time", "Asia/Riyadh");
            WindowsMap.Add("Arabian Standard Time", "Asia/Dubai");
            WindowsMap.Add("Arabic Standard Time", "Asia/Baghdad");
            WindowsMap.Add("Argentina Standard Time", "America/Buenos_Aires");
            WindowsMap.Add("Armenian Standard Time", "Asia/Yerevan");
            WindowsMap.Add("Atlantic Standard Time", "America/Halifax");
            WindowsMap.Add("AUS Central Standard Time", "Australia/Darwin");
            WindowsMap.Add("AUS Eastern Standard Time", "Australia/Sydney");
            WindowsMap.Add("Azerbaijan Standard Time", "Asia/Baku");
            WindowsMap.Add("Azores Standard Time", "Atlantic/Azores");
            WindowsMap.Add("Bangladesh Standard Time", "Asia/Dhaka");
            WindowsMap.Add("Canada Central Standard Time", "America/Regina");
            WindowsMap.Add("Cape Verde Standard Time", "Atlantic/Cape_Verde");
            WindowsMap.Add("Caucasus Standard Time", "Asia/Yerevan");
            WindowsMap.Add("Cen. Australia Standard Time", "Australia/Adelaide");
            WindowsMap.Add("Central America Standard Time", "America/Guatemala");
            WindowsMap.Add("Central Asia Standard Time", "Asia/Almaty");
            WindowsMap.Add("Central Brazilian Standard Time", "America/Cuiaba");
            WindowsMap.Add("Central Europe Standard Time", "Europe/Budapest");
            WindowsMap.Add("Central European Standard Time", "Europe/Warsaw");
            WindowsMap.Add("Central Pacific Standard Time", "Pacific/Guadalcanal");
            WindowsMap.Add("Central Standard Time (Mexico)", "America/Mexico_City");
            WindowsMap.Add("Central Standard Time", "America/Chicago");
            WindowsMap.Add("China Standard Time", "Asia/Shanghai");
            WindowsMap.Add("Dateline Standard Time", "Etc/GMT+12");
            WindowsMap.Add("E. Africa Standard Time", "Africa/Nairobi");
            WindowsMap.Add("E. Australia Standard Time", "Australia/Brisbane");
            WindowsMap.Add("E. Europe Standard Time", "Europe/Minsk");
            WindowsMap.Add("E. South America Standard Time", "America/Sao_Paulo");
            WindowsMap.Add("Eastern Standard Time", "America/New_York");
            WindowsMap.Add("Egypt Standard Time", "Africa/Cairo");
            WindowsMap.Add("Ekaterinburg Standard Time", "Asia/Yekaterinburg");
            WindowsMap.Add("Fiji Standard Time", "Pacific/Fiji");
            WindowsMap.Add("FLE Standard Time", "Europe/Kiev");
            WindowsMap.Add("Georgian Standard Time", "Asia/Tbilisi");
            WindowsMap.Add("GMT Standard Time", "Europe/London");
            WindowsMap.Add("Greenland Standard Time", "America/Godthab");
            WindowsMap.Add("Greenwich Standard Time", "Europe/London");
            WindowsMap.Add("GTB Standard Time", "Europe/Istanbul");
            WindowsMap.Add("Hawaiian Standard Time", "Pacific/Honolulu");
            WindowsMap.Add("India Standard Time", "Asia/Calcutta");
            WindowsMap.Add("Iran Standard Time", "Asia/Tehran");
            WindowsMap.Add("Israel Standard Time", "Asia/Jerusalem");
            WindowsMap.Add("Jordan Standard Time", "Asia/Amman");
            WindowsMap.Add("Kamchatka Standard Time", "Asia/Kamchatka");
            WindowsMap.Add("Korea Standard Time", "Asia/Seoul");
            WindowsMap.Add("Magadan Standard Time", "Asia/Magadan");
            WindowsMap.Add("Mauritius Standard Time", "Indian/Mauritius");
            WindowsMap.Add("Mexico Standard Time", "America/Mexico_City");
            WindowsMap.Add("Mid-Atlantic Standard Time", "Etc/GMT+2");
            WindowsMap.Add("Middle East Standard Time", "Asia/Beirut");
            WindowsMap.Add("Montevideo Standard Time", "America/Montevideo");
            WindowsMap.Add("Morocco Standard Time", "Africa/Casablanca");
            WindowsMap.Add("Mountain Standard Time (Mexico)", "America/Chihuahua");
            WindowsMap.Add("Mountain Standard Time", "America/Denver");
            WindowsMap.Add("Myanmar Standard Time", "Asia/Rangoon");
            WindowsMap.Add("N. Central Asia Standard Time", "Asia/Novosibirsk");
            WindowsMap.Add("Namibia Standard Time", "Africa/Windhoek");
            WindowsMap.Add("Nepal Standard Time", "Asia/Katmandu");
            WindowsMap.Add("New Zealand Standard Time", "Pacific/Auckland");
            WindowsMap.Add("Newfoundland Standard Time", "America/St_Johns");
            WindowsMap.Add("North Asia East Standard Time", "Asia/Irkutsk");
            WindowsMap.Add("North Asia Standard Time", "Asia/Krasnoyarsk");
            WindowsMap.Add("Pacific SA Standard Time", "America/Santiago");
            WindowsMap.Add("Pacific Standard Time (Mexico)", "America/Santa_Isabel");
            WindowsMap.Add("Pacific Standard Time", "America/Los_Angeles");
            WindowsMap.Add("Pakistan Standard Time", "Asia/Karachi");
            WindowsMap.Add("Paraguay Standard Time", "America/Asuncion");
            WindowsMap.Add("Romance Standard Time", "Europe/Paris");
            WindowsMap.Add("Russian Standard Time", "Europe/Moscow");
            WindowsMap.Add("SA Eastern Standard Time", "America/Cayenne");
            WindowsMap.Add("SA Pacific Standard Time", "America/Bogota");
            WindowsMap.Add("SA Western Standard Time", "America/La_Paz");
            WindowsMap.Add("Samoa Standard Time", "Pacific/Apia");
            WindowsMap.Add("SE Asia Standard Time", "Asia/Bangkok");
            WindowsMap.Add("Singapore Standard Time", "Asia/Singapore");
            WindowsMap.Add("South Africa Standard Time", "Africa/Johannesburg");
            WindowsMap.Add("Sri Lanka Standard Time", "Asia/Colombo");
            WindowsMap.Add("Syria Standard Time", "Asia/Damascus");
            WindowsMap.Add("Taipei Standard Time", "Asia/Taipei");
            WindowsMap.Add("Tasmania Standard Time", "Australia/Hobart");
            WindowsMap.Add("Tokyo Standard Time", "Asia/Tokyo");
            WindowsMap.Add("Tonga Standard Time", "Pacific/Tongatapu");
            WindowsMap.Add("Ulaanbaatar Standard Time", "Asia/Ulaanbaatar");
            WindowsMap.Add("US Eastern Standard Time", "America/Indianapolis");
            WindowsMap.Add("US Mountain Standard Time", "America/Phoenix");
            WindowsMap.Add("UTC", "Etc/GMT");
            WindowsMap.Add("UTC+12", "Etc/GMT-12");
            WindowsMap.Add("UTC-02", "Etc/GMT+2");
            WindowsMap.Add("UTC-11", "Etc/GMT+11");
            WindowsMap.Add("Venezuela Standard Time", "America/Caracas");
            WindowsMap.Add("Vladivostok Standard Time", "Asia/Vladivostok");
            WindowsMap.Add("W. Australia Standard Time", "Australia/Perth");
            WindowsMap.Add("W. Central Africa Standard Time", "Africa/Lagos");
            WindowsMap.Add("W. Europe Standard Time", "Europe/Berlin");
            WindowsMap.Add("West Asia Standard Time", "Asia/Tashkent");
            WindowsMap.Add("West Pacific Standard Time", "Pacific/Port_Moresby");
            WindowsMap.Add("Yakutsk Standard Time", "Asia/Yakutsk");
        }

        /// <summary>
        /// Holds more Windows ids than WindowsMap, e.g. Aleutian Standard Time; such extra entries
        /// are never looked up, because LoadOlsonMap indexes this map only for ids that passed the
        /// WindowsMap check. The strings become WindowsDisplayName values, which
        /// WindowsIdFromDisplay compares with exact, case-sensitive equality, so rewording one
        /// changes which inputs match.
        /// </summary>
        private static void LoadWindowsNamesMap()
        {
            GetWindowsNameMap().Add("Afghanistan Standard Time", "(UTC+04:30) Kabul");
            GetWindowsNameMap().Add("Alaskan Standard Time", "(UTC-09:00) Alaska");
            GetWindowsNameMap().Add("Aleutian Standard Time", "(UTC-10:00) Aleutian Islands");
            GetWindowsNameMap().Add("Altai Standard Time", "(UTC+07:00) Barnaul, Gorno-Altaysk");
            GetWindowsNameMap().Add("Arab Standard Time", "(UTC+03:00) Kuwait, Riyadh");
            GetWindowsNameMap().Add("Arabian Standard Time", "(UTC+04:00) Abu Dhabi, Muscat");
            GetWindowsNameMap().Add("Arabic Standard Time", "(UTC+03:00) Baghdad");
            GetWindowsNameMap().Add("Argentina Standard Time", "(UTC-03:00) City of Buenos Aires");
            GetWindowsNameMap().Add("Astrakhan Standard Time", "(UTC+04:00) Astrakhan, Ulyanovsk");
            GetWindowsNameMap().Add("Atlantic Standard Time", "(UTC-04:00) Atlantic Time (Canada)");
            GetWindowsNameMap().Add("AUS Central Standard Time", "(UTC+09:30) Darwin");
            GetWindowsNameMap().Add("Aus Central W. Standard Time", "(UTC+08:45) Eucla");
            GetWindowsNameMap().Add("AUS Eastern Standard Time", "(UTC+10:00) Canberra, Melbourne, Sydney");
            GetWindowsNameMap().Add("Azerbaijan Standard Time", "(UTC+04:00) Baku");
            GetWindowsNameMap().Add("Azores Standard Time", "(UTC-01:00) Azores");
            GetWindowsNameMap().Add("Bahia Standard Time", "(UTC-03:00) Salvador");
            GetWindowsNameMap().Add("Bangladesh Standard Time", "(UTC+06:00) Dhaka");
            GetWindowsNameMap().Add("Belarus Standard Time", "(UTC+03:00) Minsk");
            GetWindowsNameMap().Add("Bougainville Standard Time", "(UTC+11:00) Bougainville Island");
            GetWindowsNameMap().Add("Canada Central Standard Time", "(UTC-06:00) Saskatchewan");
            GetWindowsNameMap().Add("Cape Verde Standard Time", "(UTC-01:00) Cabo Verde Is.");
            GetWindowsNameMap().Add("Caucasus Standard Time", "(UTC+04:00) Yerevan");
            GetWindowsNameMap().Add("Cen. Australia Standard Time", "(UTC+09:30) Adelaide");
            GetWindowsNameMap().Add("Central America Standard Time", "(UTC-06:00) Central America");
            GetWindowsNameMap().Add("Central Asia Standard Time", "(UTC+06:00) Astana");
            GetWindowsNameMap().Add("Central Brazilian Standard Time", "(UTC-04:00) Cuiaba");
            GetWindowsNameMap().Add("Central Europe Standard Time", "(UTC+01:00) Belgrade, Bratislava, Budapest, Ljubljana, Prague");
            GetWindowsNameMap().Add("Central European Standard Time", "(UTC+01:00) Sarajevo, Skopje, Warsaw, Zagreb");
            GetWindowsNameMap().Add("Central Pacific Standard Time", "(UTC+11:00) Solomon Is., New Caledonia");
            GetWindowsNameMap().Add("Central Standard Time", "(UTC-06:00) Central Time (US & Canada)");
            GetWindowsNameMap().Add("Central Standard Time (Mexico)", "(UTC-06:00) Guadalajara, Mexico City, Monterrey");
            GetWindowsNameMap().Add("Chatham Islands Standard Time", "(UTC+12:45) Chatham Islands");
            GetWindowsNameMap().Add("China Standard Time", "(UTC+08:00) Beijing, Chongqing, Hong Kong SAR, Urumqi");
            GetWindowsNameMap().Add("Cuba Standard Time", "(UTC-05:00) Havana");
            GetWindowsNameMap().Add("Dateline Standard Time", "(UTC-12:00) International Date Line West");
            GetWindowsNameMap().Add("E. Africa Standard Time", "(UTC+03:00) Nairobi");
            GetWindowsNameMap().Add("E. Australia Standard Time", "(UTC+10:00) Brisbane");
            GetWindowsNameMap().Add("E. Europe Standard Time", "(UTC+02:00) Chisinau");
            GetWindowsNameMap().Add("E. South America Standard Time", "(UTC-03:00) Brasilia");
            GetWindowsNameMap().Add("Easter Island Standard Time", "(UTC-06:00) Easter Island");
            GetWindowsNameMap().Add("Eastern Standard Time", "(UTC-05:00) Eastern Time (US & Canada)");
            GetWindowsNameMap().Add("Eastern Standard Time (Mexico)", "(UTC-05:00) Chetumal");
            GetWindowsNameMap().Add("Egypt Standard Time", "(UTC+02:00) Cairo");
            GetWindowsNameMap().Add("Ekaterinburg Standard Time", "(UTC+05:00) Ekaterinburg");
            GetWindowsNameMap().Add("Fiji Standard Time", "(UTC+12:00) Fiji");
            GetWindowsNameMap().Add("FLE Standard Time", "(UTC+02:00) Helsinki, Kyiv, Riga, Sofia, Tallinn, Vilnius");
            GetWindowsNameMap().Add("Georgian Standard Time", "(UTC+04:00) Tbilisi");
            GetWindowsNameMap().Add("GMT Standard Time", "(UTC+00:00) Dublin, Edinburgh, Lisbon, London");
            GetWindowsNameMap().Add("Greenland Standard Time", "(UTC-03:00) Greenland");
            GetWindowsNameMap().Add("Greenwich Standard Time", "(UTC+00:00) Monrovia, Reykjavik");
            GetWindowsNameMap().Add("GTB Standard Time", "(UTC+02:00) Athens, Bucharest");
            GetWindowsNameMap().Add("Haiti Standard Time", "(UTC-05:00) Haiti");
            GetWindowsNameMap().Add("Hawaiian Standard Time", "(UTC-10:00) Hawaii");
            GetWindowsNameMap().Add("India Standard Time", "(UTC+05:30) Chennai, Kolkata, Mumbai, New Delhi");
            GetWindowsNameMap().Add("Iran Standard Time", "(UTC+03:30) Tehran");
            GetWindowsNameMap().Add("Israel Standard Time", "(UTC+02:00) Jerusalem");
            GetWindowsNameMap().Add("Jordan Standard Time", "(UTC+02:00) Amman");
            GetWindowsNameMap().Add("Kaliningrad Standard Time", "(UTC+02:00) Kaliningrad");
            GetWindowsNameMap().Add("Kamchatka Standard Time", "(UTC+12:00) Petropavlovsk-Kamchatsky - Old");
            GetWindowsNameMap().Add("Korea Standard Time", "(UTC+09:00) Seoul");
            GetWindowsNameMap().Add("Libya Standard Time", "(UTC+02:00) Tripoli");
            GetWindowsNameMap().Add("Line Islands Standard Time", "(UTC+14:00) Kiritimati Island");
            GetWindowsNameMap().Add("Lord Howe Standard Time", "(UTC+10:30) Lord Howe Island");
            GetWindowsNameMap().Add("Magadan Standard Time", "(UTC+11:00) Magadan");
            GetWindowsNameMap().Add("Magallanes Standard Time", "(UTC-03:00) Punta Arenas");
            GetWindowsNameMap().Add("Marquesas Standard Time", "(UTC-09:30) Marquesas Islands");
            GetWindowsNameMap().Add("Mauritius Standard Time", "(UTC+04:00) Port Louis");
            GetWindowsNameMap().Add("Mid-Atlantic Standard Time", "(UTC-02:00) Mid-Atlantic - Old");
            GetWindowsNameMap().Add("Middle East Standard Time", "(UTC+02:00) Beirut");
            GetWindowsNameMap().Add("Montevideo Standard Time", "(UTC-03:00) Montevideo");
            GetWindowsNameMap().Add("Morocco Standard Time", "(UTC+00:00) Casablanca");
            GetWindowsNameMap().Add("Mountain Standard Time", "(UTC-07:00) Mountain Time (US & Canada)");
            GetWindowsNameMap().Add("Mountain Standard Time (Mexico)", "(UTC-07:00) Chihuahua, La Paz, Mazatlan");
            GetWindowsNameMap().Add("Myanmar Standard Time", "(UTC+06:30) Yangon (Rangoon)");
            GetWindowsNameMap().Add("N. Central Asia Standard Time", "(UTC+07:00) Novosibirsk");
            GetWindowsNameMap().Add("Namibia Standard Time", "(UTC+02:00) Windhoek");
            GetWindowsNameMap().Add("Nepal Standard Time", "(UTC+05:45) Kathmandu");
            GetWindowsNameMap().Add("New Zealand Standard Time", "(UTC+12:00) Auckland, Wellington");
            GetWindowsNameMap().Add("Newfoundland Standard Time", "(UTC-03:30) Newfoundland");
            GetWindowsNameMap().Add("Norfolk Standard Time", "(UTC+11:00) Norfolk Island");
            GetWindowsNameMap().Add("North Asia East Standard Time", "(UTC+08:00) Irkutsk");
            GetWindowsNameMap().Add("North Asia Standard Time", "(UTC+07:00) Krasnoyarsk");
            GetWindowsNameMap().Add("North Korea Standard Time", "(UTC+08:30) Pyongyang");
            GetWindowsNameMap().Add("Omsk Standard Time", "(UTC+06:00) Omsk");
            GetWindowsNameMap().Add("Pacific SA Standard Time", "(UTC-04:00) Santiago");
            GetWindowsNameMap().Add("Pacific Standard Time", "(UTC-08:00) Pacific Time (US & Canada)");
            GetWindowsNameMap().Add("Pacific Standard Time (Mexico)", "(UTC-08:00) Baja California");
            GetWindowsNameMap().Add("Pakistan Standard Time", "(UTC+05:00) Islamabad, Karachi");
            GetWindowsNameMap().Add("Paraguay Standard Time", "(UTC-04:00) Asuncion");
            GetWindowsNameMap().Add("Romance Standard Time", "(UTC+01:00) Brussels, Copenhagen, Madrid, Paris");
            GetWindowsNameMap().Add("Russia Time Zone 10", "(UTC+11:00) Chokurdakh");
            GetWindowsNameMap().Add("Russia Time Zone 11", "(UTC+12:00) Anadyr, Petropavlovsk-Kamchatsky");
            GetWindowsNameMap().Add("Russia Time Zone 3", "(UTC+04:00) Izhevsk, Samara");
            GetWindowsNameMap().Add("Russian Standard Time", "(UTC+03:00) Moscow, St. Petersburg, Volgograd");
            GetWindowsNameMap().Add("SA Eastern Standard Time", "(UTC-03:00) Cayenne, Fortaleza");
            GetWindowsNameMap().Add("SA Pacific Standard Time", "(UTC-05:00) Bogota, Lima, Quito, Rio Branco");
            GetWindowsNameMap().Add("SA Western Standard Time", "(UTC-04:00) Georgetown, La Paz, Manaus, San Juan");
            GetWindowsNameMap().Add("Saint Pierre Standard Time", "(UTC-03:00) Saint Pierre and Miquelon");
            GetWindowsNameMap().Add("Sakhalin Standard Time", "(UTC+11:00) Sakhalin");
            GetWindowsNameMap().Add("Samoa Standard Time", "(UTC+13:00) Samoa");
            GetWindowsNameMap().Add("Sao Tome Standard Time", "(UTC+01:00) Sao Tome");
            GetWindowsNameMap().Add("Saratov Standard Time", "(UTC+04:00) Saratov");
            GetWindowsNameMap().Add("SE Asia Standard Time", "(UTC+07:00) Bangkok, Hanoi, Jakarta");
            GetWindowsNameMap().Add("Singapore Standard Time", "(UTC+08:00) Kuala Lumpur, Singapore");
            GetWindowsNameMap().Add("South Africa Standard Time", "(UTC+02:00) Harare, Pretoria");
            GetWindowsNameMap().Add("Sri Lanka Standard Time", "(UTC+05:30) Sri Jayawardenepura");
            GetWindowsNameMap().Add("Sudan Standard Time", "(UTC+02:00) Khartoum");
            GetWindowsNameMap().Add("Syria Standard Time", "(UTC+02:00) Damascus");
            GetWindowsNameMap().Add("Taipei Standard Time", "(UTC+08:00) Taipei");
            GetWindowsNameMap().Add("Tasmania Standard Time", "(UTC+10:00) Hobart");
            GetWindowsNameMap().Add("Tocantins Standard Time", "(UTC-03:00) Araguaina");
            GetWindowsNameMap().Add("Tokyo Standard Time", "(UTC+09:00) Osaka, Sapporo, Tokyo");
            GetWindowsNameMap().Add("Tomsk Standard Time", "(UTC+07:00) Tomsk");
            GetWindowsNameMap().Add("Tonga Standard Time", "(UTC+13:00) Nuku'alofa");
            GetWindowsNameMap().Add("Transbaikal Standard Time", "(UTC+09:00) Chita");
            GetWindowsNameMap().Add("Turkey Standard Time", "(UTC+03:00) Istanbul");
            GetWindowsNameMap().Add("Turks And Caicos Standard Time", "(UTC-05:00) Turks and Caicos");
            GetWindowsNameMap().Add("Ulaanbaatar Standard Time", "(UTC+08:00) Ulaanbaatar");
            GetWindowsNameMap().Add("US Eastern Standard Time", "(UTC-05:00) Indiana (East)");
            GetWindowsNameMap().Add("US Mountain Standard Time", "(UTC-07:00) Arizona");
            GetWindowsNameMap().Add("UTC", "(UTC) Co-ordinated Universal Time");
            GetWindowsNameMap().Add("UTC+12", "(UTC+12:00) Co-ordinated Universal Time+12");
            GetWindowsNameMap().Add("UTC+13", "(UTC+13:00) Co-ordinated Universal Time+13");
            GetWindowsNameMap().Add("UTC-02", "(UTC-02:00) Co-ordinated Universal Time-02");
            GetWindowsNameMap().Add("UTC-08", "(UTC-08:00) Co-ordinated Universal Time-08");
            GetWindowsNameMap().Add("UTC-09", "(UTC-09:00) Co-ordinated Universal Time-09");
            GetWindowsNameMap().Add("UTC-11", "(UTC-11:00) Co-ordinated Universal Time-11");
            GetWindowsNameMap().Add("Venezuela Standard Time", "(UTC-04:00) Caracas");
            GetWindowsNameMap().Add("Vladivostok Standard Time", "(UTC+10:00) Vladivostok");
            GetWindowsNameMap().Add("W. Australia Standard Time", "(UTC+08:00) Perth");
            GetWindowsNameMap().Add("W. Central Africa Standard Time", "(UTC+01:00) West Central Africa");
            GetWindowsNameMap().Add("W. Europe Standard Time", "(UTC+01:00) Amsterdam, Berlin, Bern, Rome, Stockholm, Vienna");
            GetWindowsNameMap().Add("W. Mongolia Standard Time", "(UTC+07:00) Hovd");
            GetWindowsNameMap().Add("West Asia Standard Time", "(UTC+05:00) Ashgabat, Tashkent");
            GetWindowsNameMap().Add("West Bank Standard Time", "(UTC+02:00) Gaza, Hebron");
            GetWindowsNameMap().Add("West Pacific Standard Time", "(UTC+10:00) Guam, Port Moresby");
            GetWindowsNameMap().Add("Yakutsk Standard Time", "(UTC+09:00) Yakutsk");
        }

        /// <summary>
        /// Only the offsets listed here can be resolved in GetDateFromTzid; an observance offset
        /// of, say, -12 or +08:30 has no key and yields a null detail. A resolved IANA id must also
        /// be a key of OlsonMap for a detail to be returned.
        /// </summary>
        private static void LoadOffsetMap()
        {
            OffsetMap.Add(-11, "Pacific/Apia");
            OffsetMap.Add(-10, "Pacific/Honolulu");
            OffsetMap.Add(-9.5, "Pacific/Marquesas");
            OffsetMap.Add(-9, "America/Yakutat");
            OffsetMap.Add(-8, "America/Los_Angeles");
            OffsetMap.Add(-7, "America/Denver");
            OffsetMap.Add(-6, "America/Chicago");
            OffsetMap.Add(-5, "America/New_York");
            OffsetMap.Add(-4.5, "America/Caracas");
            OffsetMap.Add(-4, "America/Antigua");
            OffsetMap.Add(-3.5, "America/St_Johns");
            OffsetMap.Add(-3, "America/Araguaina");
            OffsetMap.Add(-2, "Atlantic/South_Georgia");
            OffsetMap.Add(-1, "Atlantic/Cape_Verde");
            OffsetMap.Add(0, "Europe/London");
            OffsetMap.Add(1, "Europe/Berlin");
            OffsetMap.Add(2, "Europe/Kiev");
            OffsetMap.Add(3, "Africa/Nairobi");
            OffsetMap.Add(3.5, "Asia/Tehran");
            OffsetMap.Add(4, "Asia/Dubai");
            OffsetMap.Add(4.5, "Asia/Kabul");
            OffsetMap.Add(5, "Asia/Karachi");
            OffsetMap.Add(5.5, "Asia/Calcutta");
            OffsetMap.Add(5.75, "Asia/Katmandu");
            OffsetMap.Add(6, "Asia/Thimphu");
            OffsetMap.Add(6.5, "Asia/Rangoon");
            OffsetMap.Add(7, "Asia/Bangkok");
            OffsetMap.Add(8, "Australia/Perth");
            OffsetMap.Add(8.75, "Australia/Eucla");
            OffsetMap.Add(9, "Asia/Seoul");
            OffsetMap.Add(9.5, "Australia/Adelaide");
            OffsetMap.Add(10, "Australia/Melbourne");
            OffsetMap.Add(10.5, "Australia/Lord_Howe");
            OffsetMap.Add(11, "Asia/Vladivostok");
            OffsetMap.Add(11.5, "Pacific/Norfolk");
            OffsetMap.Add(12, "Pacific/Auckland");
            OffsetMap.Add(12.75, "Pacific/Chatham");
            OffsetMap.Add(13, "Pacific/Tongatapu");
            OffsetMap.Add(14, "Pacific/Kiritimati");
        }

        private static void LoadOlsonMap()
        {
            // Every mapZone element is visited wherever it sits in the tree; its other attribute
            // holds the Windows id and its type attribute one or more IANA ids.
            var zones = XDocument.Parse(Resource.timezone_windows).Descendants("mapZone");

            foreach (var zone in zones)
            {
                var windows = zone.GetStringAttribute("other");
                // Splitting on spaces with RemoveEmptyEntries drops blanks from doubled or
                // trailing spaces, so "A/B  C/D " yields exactly two ids.
                var olsonIds = zone.GetStringAttribute("type").Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);

                foreach (var olsonId in olsonIds)
                {
                    // The test depends only on the Windows id, so an unmapped zone skips all of
                    // its IANA ids.
                    if (!WindowsMap.ContainsKey(windows))
                    {
                        continue;
                    }

                    // The indexer is used rather than Add, so an IANA id listed under several
                    // mapZone elements keeps the last one read instead of throwing.
                    olsonMap[olsonId] = new TimeZoneDetail
                    {
                        OlsonId = olsonId,
                        WindowsDisplayName = GetWindowsNameMap()[windows],
                        WindowsName = windows,
                    };
                }
            }
        }

        /// <summary>
        /// Turns a display name chosen from the converter's list back into a Windows id by scanning
        /// every OlsonMap value for an exact, case-sensitive match. It returns null when nothing
        /// matches, including for a null argument, since Equals(null) is false.
        /// </summary>
        public static string WindowsIdFromDisplay(string displayName)
        {
            return OlsonMap.Values.FirstOrDefault(s => s.WindowsDisplayName.Equals(displayName))?.WindowsName;
        }

        /// <summary>
        /// Three paths set detail and the result. A TZID that is an OlsonMap key converts localTime
        /// from its Windows zone to the machine's local zone. Otherwise, with ics present, the time
        /// is interpreted through the parsed calendar and its UTC value converted to local, with
        /// detail taken from the offset lookup. Without ics, or after any failure, localTime comes
        /// back unchanged and detail is null. When the calendar yields no observance, detail keeps
        /// the value the caller passed in.
        /// </summary>
        public static DateTime GetDateFromTzid(string ics, DateTime localTime, string tzid, ref TimeZoneDetail detail)
        {
            // Quotes and spaces at either end are removed, so Europe/Berlin wrapped in double
            // quotes with a trailing space becomes Europe/Berlin; a null tzid throws
            // NullReferenceException here.
            tzid = tzid.Trim('"', ' ');

            // The match is case-sensitive, and only ids that passed the WindowsMap filter while
            // loading the XML are keys, so any other IANA id goes on to the iCalendar path.
            if (OlsonMap.ContainsKey(tzid))
            {
                detail = OlsonMap[tzid];
                // The Windows id stored in the detail is the source zone and TimeZoneInfo.Local.Id
                // the target, so the result depends on the time zone of the machine running the
                // code.
                return DateTimeUtility.ConvertTime(localTime, detail.WindowsName, TimeZoneInfo.Local.Id);
            }

            // Without iCalendar text there is no calendar to consult, so an unknown TZID falls
            // through to the unchanged local time.
            if (ics != null)
            {
                try
                {
                    using (var memStream = new MemoryStream(Encoding.UTF8.GetBytes(ics)))
                    {
                        // Only the first calendar parsed from the text is used; any exception from
                        // encoding, parsing or indexing is caught below and logged.
                        var cal = (iCalendar)iCalendar.LoadFromStream(memStream)[0];
                        // The calendar is attached as the associated object so tzid is resolved in
                        // the context of this calendar; when nothing is found, TimeZoneObservance
                        // is null and detail is left as passed in.
                        var time = new iCalDateTime(localTime, tzid) { AssociatedObject = cal };
                        if (time.TimeZoneObservance != null)
                        {
                            // Hours and minutes feed the lookup, so a +05:30 observance gives 5.5
                            // and maps to Asia/Calcutta.
                            var offset = time.TimeZoneObservance.Value.TimeZoneInfo.OffsetTo;
                            // Positive negates the whole sum, so -03:30 becomes -(3 + 30/60.0) =
                            // -3.5 and matches America/St_Johns.
                            var hour = (offset.Hours + offset.Minutes / 60.0) * (offset.Positive ? 1 : -1);
                            // If the offset or the resolved IANA id is not mapped, detail is null
                            // and the converted time is still returned.
                            string olsonId;
                            TimeZoneDetail found;
                            // Both lookups must succeed: an offset of -4.5 finds America/Caracas,
                            // but a detail is returned only if the XML listed that id under a
                            // Windows zone present in WindowsMap.
                            detail = OffsetMap.TryGetValue(hour, out olsonId) && OlsonMap.TryGetValue(olsonId, out found) ? found : null;
                        }

                        // The return value is time.UTC converted from UTC to the machine's local
                        // zone, whether or not an observance was found.
                        return DateTimeUtility.ConvertTime(time.UTC, TimeZoneInfo.Utc.Id, TimeZoneInfo.Local.Id);
                    }
                }
                catch (Exception e)
                {
                    // Any exception from parsing or conversion is logged as a warning with the
                    // TZID and message, then control falls through to return localTime with a null
                    // detail.
                    log.Warn(" Unconverted local time will be used. " + "Unable to convert time to local from TZID: " +tzid + ". The message was: " + e.Message);
                }
            }

            // Reached when the TZID is unknown and either ics is null or its conversion failed;
            // the caller gets the input time unchanged.
            detail = null;
            return localTime;
        }

        /// <summary>
        /// Shifts localTime by the zone's full UTC offset at that moment, minutes included:
        /// +05:30 adds 5.5 hours, and -03:30 adds -3.5. An unknown zone
        /// id returns the time unchanged.
        /// </summary>
        public static DateTime OffsetDateTime(DateTime localTime, string windowsTzId)
        {
            // update localtime by the offset for Unspecified localtime
            try
            {
                // GetUtcOffset treats a DateTime of Kind Unspecified as a time in that zone, so
                // the offset includes any daylight saving in effect then; Pacific Standard Time
                // gives -7 hours in July and -8 in January.
                var localTimeOffset = TimeZoneInfo.FindSystemTimeZoneById(windowsTzId).GetUtcOffset(localTime);
                // Add keeps the Kind of localTime, so an Unspecified input stays Unspecified.
                return localTime.Add(localTimeOffset);
            }
            catch (TimeZoneNotFoundException)
            {
                // Only a missing zone is absorbed; a null id raises ArgumentNullException and a
                // corrupt zone entry raises InvalidTimeZoneException, both reaching the caller.
                return localTime;
            }
        }

        /// <summary>
        /// Keeps IANA ids that contain a slash, are neither exactly UTC nor GMT, and do not start
        /// with Etc, so Etc/GMT+12 and any id without a slash are both dropped. The query is
        /// deferred: it reads OlsonMap each time it is enumerated, and OrderBy uses the default,
        /// culture-sensitive string comparer.
        /// </summary>
        public static IEnumerable<string> GetSortedOlsonTimeZones()
        {
            return OlsonMap.Keys.Where(s => !"UTC".Equals(s) && !"GMT".Equals(s) && !s.StartsWith("Etc") && s.Contains("/")).OrderBy(s => s);
        }
    }
}
