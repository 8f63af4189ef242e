/*
 * Reads and writes a user's Gmail settings through GoogleMailSettingsApi, converting them to and
 * from the flat values the migration stores. The Get methods flatten IMAP, POP and forwarding
 * settings into semicolon-joined strings, and the matching Update methods split those same strings
 * back into typed arguments, so the field order in each pair must stay in step. Vacation settings
 * travel as an InternalOutOfOffice whose times are epoch-millisecond strings. Forwarding and
 * delegate addresses pass through DomainReplacer before being written. ValueSplitter breaks a
 * colon-separated action, value and constraint triple apart.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using mireza.Common;
using mireza.Migration.Core;
using mireza.Migration.Google;

/// <summary>The mail settings importer.</summary>
internal sealed class SettingsImporter : ServiceBase
{
    /// <summary>The logger.</summary>
    private static readonly NLog.Logger logger =
        NLog.LogManager.GetLogger(nameof(SettingsImporter));

    /// <summary>The settings API.</summary>
    private readonly GoogleMailSettingsApi settingsApi;

    /// <summary>Initializes a new instance of the <see cref="SettingsImporter"/> class.</summary>
    /// <param name="configuration">
    /// The configuration.
    /// </param>
    /// <param name="emailManager">
    /// The email manager.
    /// </param>
    /// <param name="isOauth">
    /// The is oauth.
    /// </param>
    public SettingsImporter(
        Configuration configuration,
        string emailManager,
        bool isOauth)
        : base(configuration)
    {
        // The API client is built once here and every Get and Update method goes through it;
        // isOauth reaches only this client.
        this.settingsApi = new GoogleMailSettingsApi(isOauth, configuration);
    }

    /// <summary>The get labels.</summary>
    /// <param name="customer">The customer.</param>
    /// <returns>The label ids.</returns>
    public Dictionary<string, string> GetLabelMap(string customer)
    {
        var labels = this.settingsApi.RetrieveLabels(customer);

        // Keyed by label name so callers can find an existing label's id from its display name;
        // ToDictionary throws if two labels share a name.
        return labels.ToDictionary(item => item.Name, item => item.Id);
    }

    /// <summary>The create label.</summary>
    /// <param name="customer">The customer.</param>
    /// <param name="labelName">The label name.</param>
    public void CreateLabel(string customer, string labelName)
    {
        this.settingsApi.CreateLabel(customer, labelName);
    }

    /// <summary>The get signature.</summary>
    /// <param name="customer">The customer.</param>
    /// <returns>The signature.</returns>
    public string GetSignature(string customer)
    {
        var signature = this.settingsApi.RetrieveSignature(customer);
        // Only the signature text is returned; the other fields of the retrieved object are
        // dropped.
        return signature.Signature;
    }

    /// <summary>The get out of office.</summary>
    /// <param name="customer">The customer.</param>
    /// <param name="userConfiguration">The configuration of the user.</param>
    /// <returns>The out of office object.</returns>
    public InternalOutOfOffice GetVacationSettings(string customer, UserConfiguration userConfiguration)
    {
        // The API times are nullable epoch milliseconds; startTime and endTime begin as copies and
        // are replaced only when the shift below applies.
        var vacation = this.settingsApi.RetrieveVacation(customer);
        var result = new InternalOutOfOffice(this._configuration);
        var startTime = vacation.StartTime;
        var endTime = vacation.EndTime;

        // Ajust the vacation dates accordingly to the target timezone (in which the vacation responder will be active).
        if (vacation.StartTime.HasValue)
        {
            var startDate = DateTimeUtility.FromEpochMilliseconds(vacation.StartTime.Value);
            // When the target zone is ahead of UTC the start is moved one day later, so a start at
            // midnight UTC in a UTC+2 zone comes back as midnight UTC of the next day. An end is
            // shifted the same way only if it lies after the Unix epoch. When the zone lookup
            // fails the helper answers false and both times are kept.
            if (IsNegativeTimeZoneOffset(startDate, userConfiguration))
            {
                startTime = DateTimeUtility.MillisecondsSinceEpoch(startDate.AddDays(1));

                if (vacation.EndTime.HasValue)
                {
                    var endDate = DateTimeUtility.FromEpochMilliseconds(vacation.EndTime.Value);
                    if (endDate > DateTimeUtility.EpochTime)
                    {
                        endTime = DateTimeUtility.MillisecondsSinceEpoch(endDate.AddDays(1));
                    }
                }
            }
        }

        // A null time formats as an empty string here, which UpdateVacationSettings fails to parse
        // and turns back into null, so absent times survive the round trip.
        result.StartTime = startTime.ToString();
        result.EndTime = endTime.ToString();
        result.InternalReply = vacation.ResponseBodyPlainText ?? string.Empty;
        result.InternalReplyHtml = vacation.ResponseBodyHtml ?? string.Empty;
        result.InternalReplyLanguage = "en";
        // One reply is read, so the same plain and HTML bodies fill both the internal and external
        // replies, each tagged with the fixed language en.
        result.ExternalReply = result.InternalReply;
        result.ExternalReplyHtml = result.InternalReplyHtml;
        result.ExternalReplyLanguage = "en";
        result.Subject = vacation.ResponseSubject;
        // A null EnableAutoReply counts as disabled.
        result.State = vacation.EnableAutoReply.HasValue && vacation.EnableAutoReply.Value
                           ? InternalOutOfOffice.OutOfOfficeState.Enabled
                           : InternalOutOfOffice.OutOfOfficeState.Disabled;
        result.Audience = InternalOutOfOffice.ExternalAudience.All;
        // Audience ends up Known only when contacts are restricted and the domain is not; with
        // both flags true it goes back to All, and with neither it stays All. For example
        // RestrictToContacts true with RestrictToDomain false gives Known.
        if (vacation.RestrictToContacts.HasValue && vacation.RestrictToContacts.Value)
        {
            result.Audience = InternalOutOfOffice.ExternalAudience.Known;
        }

        if (vacation.RestrictToDomain.HasValue && vacation.RestrictToDomain.Value)
        {
            if (vacation.RestrictToContacts.HasValue && vacation.RestrictToContacts.Value)
            {
                result.Audience = InternalOutOfOffice.ExternalAudience.All;
            }
        }

        return result;
    }

    /// <summary>Determines whether [is negative time zone offset] [the specified import date].</summary>
    /// <param name="importDate">The import date.</param>
    /// <param name="userConfiguration">The user configuration.</param>
    /// <returns>True in case the time zone offset (target) is greater than zero.</returns>
    private bool IsNegativeTimeZoneOffset(DateTime importDate, UserConfiguration userConfiguration)
    {
        bool result;

        try
        {
            // A calendar exporter is built on every call just to read the user's main calendar
            // time zone.
            var hybridSet = new HybridSet<string>(true);
            IGoogleCalendarExporter calendarExporter = new GoogleCalendarExporter(
                this._configuration,
                userConfiguration,
                ref hybridSet);
            var timeZone = calendarExporter.GetMainCalendarTimezone();
            // The calendar zone name is looked up in TimeZoneUtil.OlsonMap to get a Windows zone
            // id; an unknown name throws and lands in the catch below.
            var windowsTimeZone =
                TimeZoneInfo.FindSystemTimeZoneById(TimeZoneUtil.OlsonMap[timeZone].WindowsName);
            // The offset is taken at the given instant, so daylight saving counts: a zone at UTC+2
            // gives 120 minutes and true, one at UTC-5 gives -300 and false, and UTC itself gives
            // 0 and false.
            var timeOffset = (TimeZoneInfo.ConvertTimeFromUtc(importDate, windowsTimeZone) - importDate).TotalMinutes;

            result = timeOffset > 0;
        }
        catch (Exception ex)
        {
            logger.Warn("Failed to determine time zone. Will assume that it is a positive one. Reason: " + ex.Message);
            // Any failure, from the calendar call or the zone lookup, yields false, so the
            // vacation dates are returned unshifted.
            result = false;
        }

        return result;
    }

    /// <summary>The get imap.</summary>
    /// <param name="customer">The customer.</param>
    /// <returns>The IMAP settings.</returns>
    public string GetImapSettings(string customer)
    {
        var imap = this.settingsApi.RetrieveImap(customer);
        // The order enabled, auto-expunge, expunge behaviour, max folder size is what
        // UpdateImapSettings reads back by position; a null field becomes an empty part.
        return $"{imap.Enabled};{imap.AutoExpunge};{imap.ExpungeBehavior};{imap.MaxFolderSize}";
    }

    /// <summary>The get pop.</summary>
    /// <param name="customer">The customer.</param>
    /// <returns>The POP settings.</returns>
    public string GetPopSettings(string customer)
    {
        var pop = this.settingsApi.RetrievePop(customer);

        // Two parts, disposition then access window, matching the exact count UpdatePopSettings
        // requires.
        return $"{pop.Disposition};{pop.AccessWindow}";
    }

    /// <summary>The get forward.</summary>
    /// <param name="customer">The customer.</param>
    /// <returns>The forwarding settings.</returns>
    public string GetForwardingSettings(string customer)
    {
        var forwarding = this.settingsApi.RetrieveForwarding(customer);
        var enabled = forwarding.Enabled;
        var emailAddress = forwarding.EmailAddress;
        var disposition = forwarding.Disposition;

        // Three parts, enabled, address and disposition, in the order UpdateForwarding splits
        // them; an address containing a semicolon would add a part and make that method reject the
        // value.
        return $"{enabled};{emailAddress};{disposition}";
    }

    /// <summary>The get delegates.</summary>
    /// <param name="emailManager">The email Manager.</param>
    /// <returns>The delegate email addresses.</returns>
    public List<string> GetDelegates(string emailManager)
    {
        const int RetryNumber = 0;
        return this.GetDelegates(emailManager, RetryNumber).ToList();
    }

    /// <summary>
    /// Retries by recursion with no pause: attempts run with retryCount 0 through 5, so a caller
    /// starting at zero gets six calls before the last failure is rethrown. Only exceptions from
    /// the API call are caught; the Select is evaluated lazily, during the caller's enumeration.
    /// </summary>
    public IEnumerable<string> GetDelegates(string emailManager, int retryCount)
    {
        try
        {
            var delegates = this.settingsApi.GetDelegates(emailManager);
            return delegates.Select(del => del.DelegateEmail);
        }
        catch(System.Exception)
        {
            const int MaxRetries = 4;
            if (retryCount > MaxRetries)
            {
                throw;
            }

            return GetDelegates(emailManager, retryCount + 1);
        }
    }

    /// <summary>The set imap.</summary>
    /// <param name="customer">The customer.</param>
    /// <param name="labelConstraint">The label constraint.</param>
    /// <param name="value">The value.</param>
    public void UpdateImapSettings(string customer, string labelConstraint, string value)
    {
        // Expects the four semicolon-separated parts written by GetImapSettings; fewer than four
        // throws when indexing. Each part that is empty or fails to parse is sent as null, and
        // bool.TryParse accepts the True and False text that bool formatting produces.
        var data = value.Split(';');
        bool enabled;
        bool? isEnabled = null;
        if (bool.TryParse(data[0], out enabled))
        {
            isEnabled = enabled;
        }

        bool autoExpunge;
        bool? isAutoExpunge = null;
        if (bool.TryParse(data[1], out autoExpunge))
        {
            isAutoExpunge = autoExpunge;
        }

        string expungeBehavior = null;
        if (!string.IsNullOrEmpty(data[2]))
        {
            expungeBehavior = data[2];
        }

        int maxFolderSize;
        int? isMaxFolderSize = null;
        if (int.TryParse(data[3], out maxFolderSize))
        {
            isMaxFolderSize = maxFolderSize;
        }

        this.settingsApi.UpdateImap(customer, isEnabled, isAutoExpunge, expungeBehavior, isMaxFolderSize);
    }

    /// <summary>The set pop.</summary>
    /// <param name="customer">The customer.</param>
    /// <param name="labelConstraint">The label constraint.</param>
    /// <param name="value">The value.</param>
    public void UpdatePopSettings(string customer, string labelConstraint, string value)
    {
        // Requires exactly two parts and passes them on as text without parsing; any other count
        // raises a BatchException naming the expected count.
        var data = value.Split(';');
        if (data.Length == 2)
        {
            this.settingsApi.UpdatePop(customer, data[0], data[1]);
        }
        else
        {
            throw new BatchException("Wrong number of arguments when processing Pop (2)");
        }
    }

    /// <summary>The set out of office.</summary>
    /// <param name="customer">The customer.</param>
    /// <param name="oOf">The out of office settings.</param>
    public void UpdateVacationSettings(string customer, InternalOutOfOffice oOf)
    {
        long startTime;
        DateTime startDate;
        long? isStartTime = null;
        // Accepts either epoch milliseconds, as GetVacationSettings writes, or any text
        // DateTime.TryParse understands; anything else, including an empty string, leaves the time
        // null.
        if (long.TryParse(oOf.StartTime, out startTime))
        {
            isStartTime = startTime;
        }
        else if (DateTime.TryParse(oOf.StartTime, out startDate))
        {
            isStartTime = DateTimeUtility.MillisecondsSinceEpoch(startDate);
        }

        long endTime;
        DateTime endDate;
        long? isEndTime = null;
        if (long.TryParse(oOf.EndTime, out endTime))
        {
            isEndTime = endTime;
        }
        else if (DateTime.TryParse(oOf.EndTime, out endDate))
        {
            isEndTime = DateTimeUtility.MillisecondsSinceEpoch(endDate);
        }

        // Both Enabled and Scheduled send true; any other state sends false.
        var isEnabled = oOf.State == InternalOutOfOffice.OutOfOfficeState.Enabled
                        || oOf.State == InternalOutOfOffice.OutOfOfficeState.Scheduled;

        // Mirrors the mapping in GetVacationSettings: Known gives contacts true and domain false,
        // All gives both true, and any other audience gives both false.
        var isAudience = oOf.Audience == InternalOutOfOffice.ExternalAudience.Known
                         || oOf.Audience == InternalOutOfOffice.ExternalAudience.All;
        var isDomain = oOf.Audience == InternalOutOfOffice.ExternalAudience.All;

        // This call takes the local part only: a customer value with an '@' is cut before its
        // first '@', and one without is used as is.
        var account = customer.IndexOf('@') != -1 ? customer.Substring(0, customer.IndexOf('@')) : customer;

        // An empty or null subject is replaced with No subject; the plain and HTML bodies come
        // from the internal reply only.
        this.settingsApi.UpdateVacation(account, isEnabled, string.IsNullOrEmpty(oOf.Subject) ? "No subject" : oOf.Subject, oOf.InternalReply, oOf.InternalReplyHtml, isAudience, isDomain, isStartTime, isEndTime);
    }

    /// <summary>The set signature.</summary>
    /// <param name="customer">The customer.</param>
    /// <param name="labelConstraint">Label constraint.</param>
    /// <param name="value">The value.</param>
    public void UpdateSignature(string customer, string labelConstraint, string value)
    {
        this.settingsApi.UpdateSignature(customer, value);
    }

    /// <summary>The set forward.</summary>
    /// <param name="customer">The customer.</param>
    /// <param name="labelConstraint">The label constraint.</param>
    /// <param name="value">The value.</param>
    public void UpdateForwarding(string customer, string labelConstraint, string value)
    {
        // Needs exactly three parts. An empty enabled part is sent as null, but any other text
        // that is not a boolean makes bool.Parse throw. The forward address is rewritten by
        // DomainReplacer before the call.
        var data = value.Split(';');
        if (data.Length == 3)
        {
            bool? enabled = null;
            var enabledData = data[0];
            if (!string.IsNullOrEmpty(enabledData))
            {
                enabled = bool.Parse(enabledData);
            }

            var forwardAddress = data[1];
            DomainReplacer.ReplaceDomainAddreses(ref forwardAddress, DomainReplacementType.Email, this._configuration, null);
            this.settingsApi.UpdateForwarding(customer, enabled, forwardAddress, data[2]);
        }
        else
        {
            throw new BatchException("Wrong number of arguments when processing Forward (3)");
        }
    }

    /// <summary>The set delegate.</summary>
    /// <param name="customer">The customer.</param>
    /// <param name="labelConstraint">The label constraint.</param>
    /// <param name="value">The value.</param>
    public void AddDelegate(string customer, string labelConstraint, string value)
    {
        DomainReplacer.ReplaceDomainAddreses(ref value, DomainReplacementType.Email, this._configuration, null);
        this.settingsApi.AddDelegate(customer, value);
    }

    /// <summary>The set filter.</summary>
    /// <param name="customer">The customer.</param>
    /// <param name="labelConstraint">The label constraint.</param>
    /// <param name="value">The value.</param>
    public void CreateFilter(string customer, string labelConstraint, string value)
    {
        // Two reserved constraint values pick an action instead of a label: ^Trash makes a filter
        // that trashes matches, ^MarkAsRead one that marks them read, and any other constraint is
        // passed as the label to apply. The value goes into the same argument position in all
        // three calls.
        if (labelConstraint == "^Trash")
        {
            this.settingsApi.CreateFilter(
                customer,
                string.Empty,
                string.Empty,
                string.Empty,
                value,
                string.Empty,
                null,
                string.Empty,
                shouldTrash: true,
                shouldMarkAsRead: false);
        }
        else if (labelConstraint == "^MarkAsRead")
        {
            this.settingsApi.CreateFilter(
                customer,
                string.Empty,
                string.Empty,
                string.Empty,
                value,
                string.Empty,
                null,
                string.Empty,
                shouldTrash: false,
                shouldMarkAsRead: true);
        }
        else
        {
            this.settingsApi.CreateFilter(
                customer,
                string.Empty,
                string.Empty,
                string.Empty,
                value,
                string.Empty,
                null,
                labelConstraint,
                shouldTrash: false,
                shouldMarkAsRead: false);
        }
    }
}

#pragma warning disable 1591

/// <summary>Splits settings values.</summary>
internal static class ValueSplitter
{
    /// <summary>Splits a value into its three parts.</summary>
    /// <param name="input">The input.</param>
    /// <param name="action">The action.</param>
    /// <param name="value">The value.</param>
    /// <param name="constraint">The constraint.</param>
    internal static void SplitTriple(string input, ref string action, ref string value, ref string constraint)
    {
        // Exactly three colon-separated parts fill action, value and constraint in that order, so
        // a:b:c gives action a, value b, constraint c. Any other count, including a value that
        // itself contains a colon, falls back to the whole input as the action with value User and
        // constraint Drafts and Inbox.
        var data = input.Split(':');
        if (data.Length == 3)
        {
            action = data[0];
            value = data[1];
            constraint = data[2];
        }
        else
        {
            value = "User";
            action = input;
            constraint = "Drafts and Inbox";
        }
    }
}

#pragma warning restore 1591
