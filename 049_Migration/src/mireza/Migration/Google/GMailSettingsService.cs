/*
 * Reads and writes a user's Gmail settings (labels, signature, vacation auto-reply, IMAP, POP,
 * forwarding, delegates and filters) through the one GoogleMailSettingsApi instance held in a
 * field. The export-side getters turn API results into semicolon-joined strings or an
 * InternalOutOfOffice object. The import-side Update and Add methods split those same strings back
 * apart and pass the pieces to the API, so each getter's field order must match the order its
 * update method parses. Vacation start and end dates are moved forward a day when the user's main
 * calendar time zone lies ahead of UTC. Delegate lookup is retried on exceptions.
 */
namespace mireza.Migration.Google
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using mireza.Common;
    using mireza.Migration.Core;

    /// <summary>
    /// Inherits the _configuration field from ServiceBase; the out-of-office, time-zone and
    /// domain-replacement code reads it.
    /// </summary>
    public sealed class GMailSettingsService : ServiceBase
    {
        /// <summary>
        /// Every read and write in this class goes through this API object, created once in the
        /// constructor.
        /// </summary>
        private readonly GoogleMailSettingsApi dto;

        public GMailSettingsService(Configuration configuration, bool export)
            : base(configuration)
        {
            // The export flag is only passed on to the API object; this class never reads it.
            dto = new GoogleMailSettingsApi(export, configuration: configuration);
        }

        // Logger.
        private static readonly NLog.Logger Log = NLog.LogManager.GetLogger("GMailSettingsService");

        /// <summary>
        /// Maps label name to label id, or returns null when the API returns null; two labels with
        /// the same name make ToDictionary throw ArgumentException.
        /// </summary>
        public Dictionary<string, string> GetLabels(string userName)
        {
            var labels = dto.RetrieveLabels(userName);

            return labels?.ToDictionary(l => l.Name, l => l.Id);
        }

        public void CreateLabel(string userName, string labelName)
        {
            dto.CreateLabel(userName, labelName);
        }

        /// <summary>
        /// Unlike the IMAP, POP and forwarding getters there is no null check here, so a null
        /// result surfaces as a NullReferenceException.
        /// </summary>
        public string GetSignature(string userName)
        {
            return dto.RetrieveSignature(userName).Signature;
        }


        /// <summary>
        /// The user argument is used only to look up the calendar time zone that decides whether
        /// the dates are shifted.
        /// </summary>
        public InternalOutOfOffice GetOutOfOffice(string userName, UserConfiguration user)
        {
            var vacationSettings = dto.RetrieveVacation(userName);
            InternalOutOfOffice inmail = new InternalOutOfOffice(_configuration);

            // By default the raw epoch-millisecond values from Gmail pass through unchanged,
            // including their time of day.
            long? epochStart = vacationSettings.StartTime;
            long? epochEnd = vacationSettings.EndTime;

            // Since the Auto Reponse start date in Google GMail ist UTC, we used to see the date of the day before in EUC.
            if (vacationSettings.StartTime.HasValue)
            {
                DateTime oooStart = DateTimeUtility.FromEpochMilliseconds(vacationSettings.StartTime.Value);
                // Drops the time of day, keeping midnight of the same calendar day.
                oooStart = new DateTime(oooStart.Year, oooStart.Month, oooStart.Day);
                // For example, with a time zone of UTC+1, a start at midnight is flagged, so the
                // start becomes the following midnight, 86,400,000 ms later.
                if (TimeIsInvalid(oooStart, user))
                {
                    epochStart = DateTimeUtility.MillisecondsSinceEpoch(oooStart.AddDays(1));

                    // The end date is shifted only together with the start; an end with no start,
                    // or with an unflagged start, keeps its raw value.
                    if (vacationSettings.EndTime.HasValue)
                    {
                        DateTime oooEnd = DateTimeUtility.FromEpochMilliseconds(vacationSettings.EndTime.Value);
                        oooEnd = new DateTime(oooEnd.Year, oooEnd.Month, oooEnd.Day);
                        // End dates at or before the epoch keep their raw value.
                        if (oooEnd > DateTimeUtility.EpochTime)
                        {
                            epochEnd = DateTimeUtility.MillisecondsSinceEpoch(oooEnd.AddDays(1));
                        }
                    }
                }
            }

            // A missing value becomes an empty string, because ToString on an empty nullable
            // returns ""; UpdateOutOfOffice then reads it back as null.
            inmail.StartTime = epochStart.ToString();
            inmail.EndTime = epochEnd.ToString();
            // Gmail has a single response body, so the same plain-text and HTML bodies fill both
            // the internal and the external reply, with null turned into an empty string.
            inmail.InternalReply = vacationSettings.ResponseBodyPlainText ?? string.Empty;
            inmail.InternalReplyHtml = vacationSettings.ResponseBodyHtml ?? string.Empty;
            // The language is always reported as "en", whatever the reply text is.
            inmail.InternalReplyLanguage = "en";
            inmail.ExternalReply = vacationSettings.ResponseBodyPlainText ?? string.Empty;
            inmail.ExternalReplyHtml = vacationSettings.ResponseBodyHtml ?? string.Empty;
            inmail.ExternalReplyLanguage = "en";
            inmail.Subject = vacationSettings.ResponseSubject;
            inmail.State = GetGoogleOOOState(vacationSettings);
            inmail.Audience = GetGoogleAudience(vacationSettings);

            return inmail;
        }

        /// <summary>
        /// Net effect of the checks below: RestrictToContacts true gives Known whatever the domain
        /// flag is; domain true with contacts false gives None; every other combination, including
        /// either flag being null, stays All.
        /// </summary>
        private InternalOutOfOffice.ExternalAudience GetGoogleAudience(
            global::Google.Apis.Gmail.v1.Data.VacationSettings vacationSettings)
        {
            InternalOutOfOffice.ExternalAudience result = InternalOutOfOffice.ExternalAudience.All;
            if (vacationSettings.RestrictToContacts == true)
            {
                result = InternalOutOfOffice.ExternalAudience.Known;
            }

            if (vacationSettings.RestrictToDomain == false && vacationSettings.RestrictToContacts == false)
            {
                result = InternalOutOfOffice.ExternalAudience.All;
            }

            if (vacationSettings.RestrictToDomain == true && vacationSettings.RestrictToContacts == true)
            {
                result = InternalOutOfOffice.ExternalAudience.Known;
            }

            if (vacationSettings.RestrictToDomain == null && vacationSettings.RestrictToContacts == true)
            {
                result = InternalOutOfOffice.ExternalAudience.Known;
            }

            if (vacationSettings.RestrictToDomain == false && vacationSettings.RestrictToContacts == true)
            {
                result = InternalOutOfOffice.ExternalAudience.Known;
            }

            if (vacationSettings.RestrictToDomain == true && vacationSettings.RestrictToContacts == false)
            {
                result = InternalOutOfOffice.ExternalAudience.None;
            }

            return result;
        }

        /// <summary>
        /// Disabled unless EnableAutoReply is exactly true; an enabled reply counts as Scheduled
        /// when it has an end time, otherwise as Enabled. The start time plays no part.
        /// </summary>
        private InternalOutOfOffice.OutOfOfficeState GetGoogleOOOState(
            global::Google.Apis.Gmail.v1.Data.VacationSettings vacationSettings)
        {
            InternalOutOfOffice.OutOfOfficeState oooState = InternalOutOfOffice.OutOfOfficeState.Disabled;
            if (vacationSettings.EnableAutoReply == true)
            {
                if (vacationSettings.EndTime != null)
                {
                    oooState = InternalOutOfOffice.OutOfOfficeState.Scheduled;
                }
                else
                {
                    oooState = InternalOutOfOffice.OutOfOfficeState.Enabled;
                }
            }

            return oooState;
        }

        /// <summary>
        /// Converts the given date from UTC into the user's main calendar time zone and subtracts
        /// the original; a positive difference means the zone is ahead of UTC. For a UTC+2 zone,
        /// midnight becomes 02:00, which gives 120 minutes and so true. A zero or negative offset,
        /// or any exception, gives false.
        /// </summary>
        private bool TimeIsInvalid(DateTime date, UserConfiguration configuration)
        {
            bool timeIsInvalid;
            try
            {
                // This set exists only because the exporter constructor takes it by ref; it is not
                // read afterwards.
                HybridSet<string> users = new HybridSet<string>(true);
                // A new calendar exporter is built on every call, so each out-of-office read makes
                // its own calendar request.
                IGoogleCalendarExporter gCalExport = new GoogleCalendarExporter(_configuration, configuration, ref users);
                string googleTimeZone = gCalExport.GetMainCalendarTimezone();
                // Maps the Olson zone name from Google to the Windows zone name that
                // ConvertTimeFromUtc expects; a failed lookup, like any other error here, ends in
                // the catch.
                TimeZoneDetail d = TimeZoneUtil.OlsonMap[googleTimeZone];
                TimeSpan t = DateTimeUtility.ConvertTimeFromUtc(date, d.WindowsName) - date;

                timeIsInvalid = t.TotalMinutes > 0;
            }
            catch (Exception ex)
            {
                Log.Warn("Calculating timezone issue message: {0}", ex.Message);
                // On failure the dates are left unshifted rather than failing the whole
                // out-of-office export.
                timeIsInvalid = false;
            }

            return timeIsInvalid;
        }

        /// <summary>
        /// Produces "Enabled;AutoExpunge;ExpungeBehavior;MaxFolderSize", for example
        /// "True;False;archive;0"; a null field leaves an empty slot, which UpdateImap reads back
        /// as null.
        /// </summary>
        public string GetImap(string userName)
        {
            var imapSettings = dto.RetrieveImap(userName);

            if (imapSettings == null)
            {
                throw new GoogleExporterException("Could not retrieve Imap data for " + userName);
            }

            return string.Format(
                CultureInfo.InvariantCulture,
                "{0};{1};{2};{3}",
                imapSettings.Enabled,
                imapSettings.AutoExpunge,
                imapSettings.ExpungeBehavior,
                imapSettings.MaxFolderSize);
        }

        /// <summary>
        /// Produces "Disposition;AccessWindow", the two-field form that UpdatePop requires.
        /// </summary>
        public string GetPop(string userName)
        {
            var popSettings = dto.RetrievePop(userName);

            if (popSettings == null)
            {
                throw new GoogleExporterException("Could not retrieve Pop data for " + userName);
            }

            return string.Format(CultureInfo.InvariantCulture, "{0};{1}", popSettings.Disposition, popSettings.AccessWindow);
        }

        /// <summary>
        /// Produces "Enabled;EmailAddress;Disposition"; a null Enabled leaves the first slot empty,
        /// which UpdateForwarding turns back into null.
        /// </summary>
        public string GetForwarding(string userName)
        {
            var fw = dto.RetrieveForwarding(userName);

            if (fw == null)
            {
                throw new GoogleExporterException("Could not retrieve Forwarding data for " + userName);
            }

            bool? fwEnabled = fw.Enabled;
            string fwEmailAddress = fw.EmailAddress;
            string fwDisposition = fw.Disposition;

            Log.Debug("ReadGMailForwarding", "Export", userName, fwEnabled, fwEmailAddress, fwDisposition);

            return string.Format(CultureInfo.InvariantCulture, "{0};{1};{2}", fwEnabled, fwEmailAddress, fwDisposition);
        }

        /// <summary>
        /// Starts the retry count at zero and materialises the sequence into a list.
        /// </summary>
        public List<string> GetDelegates(string email)
        {
            return GetDelegates(email, 0).ToList();
        }

        /// <summary>
        /// Retries by recursion without delay. A failure at counts 0 to 4 calls again with the
        /// count plus one, and a failure at count 5 rethrows, so there are at most six attempts.
        /// Only exceptions from dto.GetDelegates are caught; the Select projection runs later, when
        /// the caller enumerates. A null result gives an empty sequence.
        /// </summary>
        public IEnumerable<string> GetDelegates(string email, int retryCount)
        {
            try
            {
                var delegates = dto.GetDelegates(email);
                if (delegates != null)
                {
                    return delegates.Select(d => d.DelegateEmail);
                }

                return Enumerable.Empty<string>();
            }
            catch (Exception)
            {
                if (retryCount > 4)
                {
                    // give up and exit
                    throw;
                }
                else
                {
                    return GetDelegates(email, retryCount + 1);
                }
            }
        }

        /// <summary>
        /// Update IMap.
        /// </summary>
        /// <param name="userName">Google userName.</param>
        /// <param name="settings">IMap details delimited by semicolon.</param>
        /// <param name="notUsed"></param>
        public void UpdateImap(string userName, string notUsed, string settings)
        {
            // Expects at least the four fields that GetImap writes; fewer throws
            // IndexOutOfRangeException. Any empty or unparseable field becomes null instead of
            // failing.
            string[] imapSetting = settings.Split(';');

            bool enabled;
            bool? enabled2 = null;
            // bool.TryParse accepts "True" and "true" in any casing, so GetImap output parses
            // back.
            if (bool.TryParse(imapSetting[0], out enabled))
            {
                enabled2 = enabled;
            }

            bool autoExpunge;
            bool? autoExpunge2 = null;
            if (bool.TryParse(imapSetting[1], out autoExpunge))
            {
                autoExpunge2 = autoExpunge;
            }

            // An empty slot is sent as null rather than as an empty string.
            string expungeBehavior = null;
            if (!string.IsNullOrEmpty(imapSetting[2]))
            {
                expungeBehavior = imapSetting[2];
            }

            int maxFolderSize;
            int? maxFolderSize2 = null;
            if (int.TryParse(imapSetting[3], out maxFolderSize))
            {
                maxFolderSize2 = maxFolderSize;
            }

            dto.UpdateImap(userName, enabled2, autoExpunge2, expungeBehavior, maxFolderSize2);
        }

        /// <summary>
        /// Update Pop.
        /// </summary>
        /// <param name="userName">Google userName.</param>
        /// <param name="settings">Pop details delimited by semicolon.</param>
        /// <param name="notUsed"></param>
        public void UpdatePop(string userName, string notUsed, string settings)
        {
            // Exactly two fields are required, with no parsing; empty slots are sent as empty
            // strings.
            string[] popSettings = settings.Split(';');

            if (popSettings.Length == 2)
            {
                dto.UpdatePop(userName, popSettings[0], popSettings[1]);
            }
            else
            {
                throw new GoogleImporterException("Invalid pop setting");
            }
        }

        /// <summary>
        /// Start and end accept either epoch milliseconds, as written by GetOutOfOffice, or any
        /// string that DateTime.TryParse reads in the current culture; empty or unreadable values
        /// become null.
        /// </summary>
        public void UpdateOutOfOffice(string userName, InternalOutOfOffice ooo)
        {
            long startAsLong;
            DateTime startDate;
            long? epochStart = null;
            if (long.TryParse(ooo.StartTime, out startAsLong))
            {
                epochStart = startAsLong;
            }
            else if (DateTime.TryParse(ooo.StartTime, out startDate))
            {
                epochStart = DateTimeUtility.MillisecondsSinceEpoch(startDate);
            }

            long endAsLong;
            DateTime endDate;
            long? epochEnd = null;
            if (long.TryParse(ooo.EndTime, out endAsLong))
            {
                epochEnd = endAsLong;
            }
            else if (DateTime.TryParse(ooo.EndTime, out endDate))
            {
                epochEnd = DateTimeUtility.MillisecondsSinceEpoch(endDate);
            }

            // Both Enabled and Scheduled switch the auto-reply on; only Disabled turns it off.
            bool enableAutoReply = ooo.State == InternalOutOfOffice.OutOfOfficeState.Enabled || ooo.State == InternalOutOfOffice.OutOfOfficeState.Scheduled;

            // The audience enum maps onto two flags: Known sets the first (contacts only), and any
            // other audience sets neither.
            bool autoReplyAllDomains = ooo.Audience == InternalOutOfOffice.ExternalAudience.Known;
            bool autoReplyDomainAndDirectoryContactOnly = false;

            // Only the part before '@' is sent as the user name, unlike the other update methods.
            // A missing subject becomes "Automated message". Only the internal reply texts are
            // sent.
            dto.UpdateVacation(
                userName.IndexOf('@') != -1 ? userName.Substring(0, userName.IndexOf('@')) : userName,
                enableAutoReply,
                string.IsNullOrEmpty(ooo.Subject) ? "Automated message" : ooo.Subject,
                ooo.InternalReply,
                ooo.InternalReplyHtml,
                autoReplyAllDomains,
                autoReplyDomainAndDirectoryContactOnly,
                epochStart,
                epochEnd);
        }

        public void UpdateSignature(string userName, string notUsed, string sig)
        {
            dto.UpdateSignature(userName, sig);
        }

        /// <summary>
        /// Blank user names or settings are logged and skipped without an exception. Otherwise
        /// exactly three fields are required, in GetForwarding order.
        /// </summary>
        public void UpdateForwarding(string userName, string notUsed, string settings)
        {
            if (string.IsNullOrWhiteSpace(userName))
            {
                Log.Debug("UpdateForwarding", "Import", "userName is empty or null", notUsed);
                return;
            }

            if (string.IsNullOrWhiteSpace(settings))
            {
                Log.Debug("UpdateForwarding", "Import", "settings is empty or null", notUsed);
                return;
            }

            string[] fwSettings = settings.Split(';');

            Log.Debug("UpdateForwarding", "Import", userName, settings);

            if (fwSettings.Length == 3)
            {
                bool? enabled = null;
                string s = fwSettings[0];
                if (!string.IsNullOrEmpty(s))
                {
                    // An empty slot means null, but any other text not equal to true or false
                    // makes bool.Parse throw FormatException.
                    enabled = bool.Parse(s);
                }

                string email = fwSettings[1];
                // The forwarding address is rewritten in place using the configured general domain
                // replacements before it is sent.
                DomainReplacer.ReplaceDomainAddreses(ref email, DomainReplacementType.General, _configuration, null);

                dto?.UpdateForwarding(userName, enabled, email, fwSettings[2]);
            }
            else
            {
                throw new GoogleImporterException("Invalid forwarding setting");
            }
        }

        public void AddDelegate(string userName, string notUsed, string delegateEmail)
        {
            // The delegate address gets the same in-place domain replacement before it is added.
            DomainReplacer.ReplaceDomainAddreses(ref delegateEmail, DomainReplacementType.General, _configuration, null);

            dto.AddDelegate(userName, delegateEmail);
        }

        /// <summary>
        /// Creates a new filter or label for the user's mailbox.
        /// </summary>
        /// <param name="userName">
        /// The user Name.
        /// </param>
        /// <param name="actionOrLabel">
        /// Tells us to set a label or a specific flag.
        /// </param>
        /// <param name="filter">
        /// Only mails that match this filter parameter should be flagged.
        /// </param>
        public void AddFilter(string userName, string actionOrLabel, string filter)
        {
            // The match is case-sensitive. Only these two exact action strings select a flag; any
            // other value, null included, is passed to the API as a label name. All three branches
            // send the filter text in the same position.
            switch (actionOrLabel)
            {
                case "mail:important":
                    {
                        dto.CreateFilter(
                            userName,
                            string.Empty,
                            string.Empty,
                            string.Empty,
                            filter,
                            string.Empty,
                            null,
                            string.Empty,
                            shouldMarkImportant: true,
                            shouldNeverMarkAsSpam: false);
                        break;
                    }

                case "mail:NeverBounce":
                    {
                        dto.CreateFilter(
                            userName,
                            string.Empty,
                            string.Empty,
                            string.Empty,
                            filter,
                            string.Empty,
                            null,
                            string.Empty,
                            shouldMarkImportant: false,
                            shouldNeverMarkAsSpam: true);
                        break;
                    }

                default:
                    {
                        dto.CreateFilter(
                            userName,
                            string.Empty,
                            string.Empty,
                            string.Empty,
                            filter,
                            string.Empty,
                            null,
                            actionOrLabel,
                            shouldMarkImportant: false,
                            shouldNeverMarkAsSpam: false);
                        break;
                    }
            }
        }
    }
}
