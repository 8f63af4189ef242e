/*
 * Reads and writes a user's Gmail settings through a wrapped settings client: labels, signature,
 * IMAP, POP, forwarding, delegates, filters and the vacation auto-reply. Readers flatten IMAP, POP
 * and forwarding settings into semicolon-joined strings, and the matching Update methods split
 * those strings back into fields by position, so both sides must keep the same field order. The
 * vacation reader turns the API reply into an InternalOutOfOffice and may move its dates one day
 * forward. It looks up the user's main calendar time zone through a calendar exporter to decide
 * this. UpdateOutOfOffice accepts either epoch milliseconds or date text for the start and end
 * times.
 */
using mireza.Common;
using mireza.Migration.Core;
using Google.Apis.Gmail.v1.Data;
using NLog;
using System;
using System.Collections.Generic;
using System.Linq;

namespace mireza.Migration.Google
{
    internal class GMailSettingsService : ServiceBase
    {
        /// <summary>
        /// Every public method hands its API work to this client, which is built once per service
        /// with the same domain and account mode.
        /// </summary>
        readonly GoogleMailSettingsApi legacyApi;

        public GMailSettingsService(Configuration configuration, string domain, bool useServiceAccount) : base(configuration)
        {
            legacyApi = new GoogleMailSettingsApi(useServiceAccount, domain, configuration);
        }
        readonly static Logger log = LogManager.GetLogger(Reference.CurrentLogger().ToString());

        public Dictionary<string, string> GetLabels(string userId)
        {
            // Maps label name to label id; ToDictionary throws ArgumentException if two labels
            // share a name.
            return legacyApi.RetrieveLabels(userId).ToDictionary(l => l.Name, l => l.Id);
        }

        public void CreateLabel(string userId, string labelName)
        {
            legacyApi.CreateLabel(userId, labelName);
        }

        public string GetSignature(string userId)
        {
            return legacyApi.RetrieveSignature(userId).Signature;
        }

        public InternalOutOfOffice GetOutOfOffice(string userId, UserConfiguration user)
        {
            // Start and end come back as nullable epoch milliseconds, and are copied unchanged
            // unless the calendar check below says to shift them.
            var currentVacation = legacyApi.RetrieveVacation(userId);
            var vacation = new InternalOutOfOffice(_configuration);

            // https://support.google.com/a/answer/7436150
            // After Nov 2018, GMail changed start and end 
            // time to be always calculated in UTC timezone
            // Following code adjust migrating dates to timezone 
            // of main Calendar

            var start = currentVacation.StartTime;
            var end = currentVacation.EndTime;
            if (currentVacation.StartTime.HasValue)
            {
                var rawStart = DateTimeUtility.FromEpochMilliseconds(currentVacation.StartTime.Value);
                // The end is shifted only when the start was shifted, so a missing start leaves
                // both values as the API returned them.
                if (IsCalendarTimesInBehind(rawStart, user))
                {
                    start = DateTimeUtility.MillisecondsSinceEpoch(rawStart.AddDays(1));
                    if (currentVacation.EndTime.HasValue)
                    {
                        var rawEnd = DateTimeUtility.FromEpochMilliseconds(currentVacation.EndTime.Value);
                        // An end at or before the epoch is left as is, so a zero end time stays
                        // zero instead of becoming one day after the epoch.
                        if (rawEnd > DateTimeUtility.EpochTime)
                        {
                            end = DateTimeUtility.MillisecondsSinceEpoch(rawEnd.AddDays(1));
                        }
                    }
                }
            }

            // A null start or end becomes an empty string here, which UpdateOutOfOffice parses
            // back to null.
            vacation.StartTime = start.ToString();
            vacation.EndTime = end.ToString();

            vacation.InternalReply = currentVacation.ResponseBodyPlainText ?? string.Empty;
            vacation.InternalReplyHtml = currentVacation.ResponseBodyHtml ?? string.Empty;
            vacation.InternalReplyLanguage = "en-US";

            // The external reply is a copy of the internal one, since the API reply carries a
            // single body in each format.
            vacation.ExternalReply = vacation.InternalReply;
            vacation.ExternalReplyHtml = vacation.InternalReplyHtml;

            vacation.ExternalReplyLanguage = "en-US";
            vacation.Subject = currentVacation.ResponseSubject;

            // A null EnableAutoReply counts as disabled.
            vacation.State = currentVacation.EnableAutoReply == true ? InternalOutOfOffice.OutOfOfficeState.Enabled : InternalOutOfOffice.OutOfOfficeState.Disabled;

            vacation.Audience = InternalOutOfOffice.ExternalAudience.All;

            // Audience starts as All and becomes Known only when replies are limited to contacts.
            if (currentVacation.RestrictToContacts == true)
            {
                vacation.Audience = InternalOutOfOffice.ExternalAudience.Known;
            }

            // When both the domain and contacts restrictions are set, this resets the audience to
            // All, overriding the Known set just above.
            if (currentVacation.RestrictToDomain == true && currentVacation.RestrictToContacts == true)
            {
                vacation.Audience = InternalOutOfOffice.ExternalAudience.All;
            }

            return vacation;
        }

        /// <summary>
        /// Returns true when the main calendar's zone is ahead of UTC at rawStart. For example, in
        /// a UTC+2 zone a start of 00:00 UTC converts to 02:00, which is +120 minutes, so the
        /// result is true; in a UTC-5 zone the result is false. Any failure returns false, so the
        /// dates are not shifted. This covers a calendar fetch error, an Olson name missing from
        /// OlsonMap, an unknown Windows zone id and a conversion error.
        /// </summary>
        bool IsCalendarTimesInBehind(DateTime rawStart, UserConfiguration user)
        {

            try
            {
                var processed = new HybridSet<string>(true);
                // A fresh processed set is passed here only because the exporter's constructor
                // needs one; it is not kept after this check.
                IGoogleCalendarExporter exporter = new GoogleCalendarV3Exporter(_configuration, user, ref processed);

                var calTimeZone = exporter.GetMainCalendarTimezone();

                var id = TimeZoneUtil.OlsonMap[calTimeZone].WindowsName;

                var calTimeZoneInfo =
                    TimeZoneInfo.FindSystemTimeZoneById(id);

                var convertedStart = TimeZoneInfo.ConvertTimeFromUtc(rawStart,
                    calTimeZoneInfo);

                var isBehind = (convertedStart - rawStart).TotalMinutes > 0;

                return isBehind;
            }
            catch (Exception ex)
            {
                log.Warn("Failed to get Calendar Main Timezone: " + ex.Message);

                return false;
            }
        }

        public string GetImap(string userId)
        {
            var imap = legacyApi.RetrieveImap(userId);

            // Produces "Enabled;AutoExpunge;ExpungeBehavior;MaxFolderSize", the layout UpdateImap
            // reads back by index; null values become empty fields.
            return $"{imap.Enabled};{imap.AutoExpunge};{imap.ExpungeBehavior};{imap.MaxFolderSize}";
        }

        public string GetPop(string userId)
        {
            var pop = legacyApi.RetrievePop(userId);

            // Produces "Disposition;AccessWindow", the two-part layout UpdatePop requires.
            return $"{pop.Disposition};{pop.AccessWindow}";
        }

        public string GetForwarding(string userId)
        {
            var fwd = legacyApi.RetrieveForwarding(userId);

            // Produces "Enabled;EmailAddress;Disposition", the three-part layout UpdateForwarding
            // requires.
            return $"{fwd.Enabled};{fwd.EmailAddress};{fwd.Disposition}";
        }

        public List<string> GetDelegates(string userId)
        {
            return GetDelegates(userId, 0).ToList();
        }
        /// <summary>
        /// Retries when the API call throws. Call with count 0; each failure recurses with count +
        /// 1, and the exception is rethrown once count is 5, so the call is tried at most six
        /// times. Any exception type triggers a retry.
        /// </summary>
        public IEnumerable<string> GetDelegates(string userId, int count)
        {
            try
            {
                return legacyApi.GetDelegates(userId).Select(d => d.DelegateEmail);
            }
            catch (Exception)
            {
                if (count > 4)
                {
                    throw;
                }
                return GetDelegates(userId, count + 1);
            }
        }

        public void UpdateImap(string userId, string propertyName, string value)
        {
            // Needs at least four parts, or indexing a[3] throws IndexOutOfRangeException. Each
            // part that does not parse is sent as null. For example, ";;;" sends all four values
            // as null, and "True;False;x;5" sends true, false, "x" and 5.
            var a = value.Split(';');

            bool output;
            bool? enable = null;
            if (bool.TryParse(a[0], out output))
            {
                enable = output;
            }
            bool? autoExpunge = null;
            if (bool.TryParse(a[1], out output))
            {
                autoExpunge = output;
            }

            string expungeBehavior = null;
            if (!string.IsNullOrEmpty(a[2]))
            {
                expungeBehavior = a[2];
            }

            int oPos;
            int? maxSnoopFolderSize = null;
            if (int.TryParse(a[3], out oPos))
            {
                maxSnoopFolderSize = oPos;
            }

            legacyApi.UpdateImap(userId, enable, autoExpunge, expungeBehavior, maxSnoopFolderSize);
        }

        public void UpdatePop(string userId, string propertyName, string value)
        {
            var a = value.Split(';');

            // Any value that does not split into exactly two parts is rejected with
            // GoogleImporterException before the API is called.
            if (a.Length == 2)
            {
                legacyApi.UpdatePop(userId, a[0], a[1]);
            }
            else
            {
                throw new GoogleImporterException("UpdatePop: Value provided does not contains valid POP configuration data");
            }
        }

        public void UpdateOutOfOffice(string userId, InternalOutOfOffice vacation)
        {
            long tmpStart;
            DateTime dtSetting;
            long? startingTime = null;
            // Each time is first read as epoch milliseconds, which is what GetOutOfOffice writes.
            // Failing that, it is read as date text. If both fail, for example on an empty string,
            // the time is sent as null.
            if (long.TryParse(vacation.StartTime, out tmpStart))
            {
                startingTime = tmpStart;
            }
            else if (DateTime.TryParse(vacation.StartTime, out dtSetting))
            {
                startingTime = DateTimeUtility.MillisecondsSinceEpoch(dtSetting);
            }
            long? endingTime = null;
            if (long.TryParse(vacation.EndTime, out tmpStart))
            {
                endingTime = tmpStart;
            }
            else if (DateTime.TryParse(vacation.EndTime, out dtSetting))
            {
                endingTime = DateTimeUtility.MillisecondsSinceEpoch(dtSetting);
            }

            // A Scheduled state is sent as enabled as well, since the API takes only an on/off
            // flag plus the start and end times.
            var oooEnabled = vacation.State == InternalOutOfOffice.OutOfOfficeState.Enabled ||
                             vacation.State == InternalOutOfOffice.OutOfOfficeState.Scheduled;
            // The mapping is Known to contacts only, and any other audience to no restriction.
            var restrictContacts = vacation.Audience == InternalOutOfOffice.ExternalAudience.Known;
            var restrictDomain = false;

            // For a userId of the form local@host, only the part before the first '@' is passed; a
            // userId without '@' is passed whole. An empty subject is sent as "OOO", and only the
            // internal reply bodies are sent.
            legacyApi.UpdateVacation(userId.IndexOf('@') != -1 ? userId.Substring(0, userId.IndexOf('@')) : userId,
                oooEnabled,
                string.IsNullOrEmpty(vacation.Subject) ? "OOO" : vacation.Subject,
                vacation.InternalReply,
                vacation.InternalReplyHtml,
                restrictContacts,
                restrictDomain,
                startingTime,
                endingTime);
        }

        public void UpdateSignature(string userId, string propertyName, string value)
        {
            legacyApi.UpdateSignature(userId, value);
        }
        public void UpdateForwarding(string userId, string propertyName, string value)
        {
            var a = value.Split(';');

            // The value must split into exactly three parts, or GoogleImporterException is thrown.
            if (a.Length == 3)
            {
                bool? enable = null;
                var enableValue = a[0];
                if (!string.IsNullOrEmpty(enableValue))
                {
                    // bool.Parse throws FormatException on any non-empty text other than true or
                    // false, in any letter case; an empty part leaves enable null.
                    enable = bool.Parse(enableValue);
                }

                var forwardingAddresses = a[1];
                // Forwarding addresses are rewritten to their target addresses before the update,
                // just as delegate addresses are in AddDelegate.
                DomainReplacer.ReplaceDomainAddreses(ref forwardingAddresses, DomainReplacementType.ToEmailAddresses,
                     _configuration, null);

                legacyApi.UpdateForwarding(userId, enable, forwardingAddresses, a[2]);
            }
            else
            {
                throw new GoogleImporterException("UpdateForwarding: Value provided does not contains valid Forwarding configuration data");
            }
        }

        public void AddDelegate(string userId, string propertyName, string value)
        {
            // Replaces any occurence of referenced domain addresses
            // with the email addresses to use on the target
            DomainReplacer.ReplaceDomainAddreses(ref value, DomainReplacementType.ToEmailAddresses, _configuration, null);

            legacyApi.AddDelegate(userId, value);
        }

        public void AddFilter(string userId, string propertyName, string value)
        {
            // The value always goes in the same argument position. "ForwardAndDelete" and
            // "ForwardAndArchive" each set one of the two final flags. Any other propertyName is
            // itself passed in the eighth position, with both flags false.
            switch (propertyName)
            {
                case "ForwardAndDelete":
                    legacyApi.CreateFilter(userId, string.Empty, string.Empty, string.Empty, value, string.Empty, null, string.Empty, true, false) ;
                    break;
                case "ForwardAndArchive":
                    legacyApi.CreateFilter(userId, string.Empty, string.Empty, string.Empty, value, string.Empty, null, string.Empty, false, true);
                    break;
                default:
                    legacyApi.CreateFilter(userId, string.Empty, string.Empty, string.Empty, value, string.Empty, null, propertyName, false, false);
                    break;
            }
        }
    }
}
