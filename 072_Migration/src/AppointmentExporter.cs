/*
 * Converts appointments read from a PST file into InternalAppointment records, saved for the user
 * named by the import name. For each appointment, ExportItem skips items already in migration
 * history or already seen by this exporter, then checks whether the target record exists. If it
 * does not, ExportItem builds the record with GetAppointmentMessage, applies the configured date
 * range, and saves it. CreateAddressBook creates the calendar record that ExportItem later names
 * in CalendarName; an empty folder name stands for the main calendar on both sides. Successes and
 * failures are counted on the statistics object passed to ExportItem.
 */
using mireza.Common;
using mireza.Common.DI;
using mireza.Migration.Core;
using mireza.Migration.Pst;
using global::Pri.LongPath;
using Independentsoft.Pst;
using NLog;
using System;
using System.Linq;
using System.Text;
using RecipientType = Independentsoft.Pst.RecipientType;
using Sensitivity = Independentsoft.Pst.Sensitivity;

namespace mireza.Migration.Pst;

internal sealed class AppointmentExporter : PstItemExporterBase<Appointment>
{
    /// <summary>
    /// The import name becomes _userId, which scopes the keys, records and results built below.
    /// </summary>
    public AppointmentExporter(mireza.Migration.Core.Configuration configuration, UserConfiguration user, UserStatistics statistics) : base(configuration)
    {
        _user = user;
        userStatistics = statistics;
        _userId = user.ImportName;
    }

    private static readonly Logger logger = LogManager.GetLogger(StringDecoder.Resolve(-315401476));

    /// <summary>
    /// Holds the item keys handled during this exporter's lifetime, so that a key met a second time
    /// is skipped without writing another result.
    /// </summary>
    private readonly HybridSet<string> replicatedItems = new HybridSet<string>(false);

    /// <summary>
    /// Joins an item identifier and the user id through a resolved format string. ExportItem passes
    /// the base64 entry id to build the history and result key, and item.Id to build the target
    /// record id, so one appointment gets two different keys.
    /// </summary>
    public string BuildItemKey(string entryId, string userId)
    {
        return string.Format(StringDecoder.Resolve(-315401514), entryId, userId);
    }

    public override void CreateAddressBook(Folder folder, string folderName)
    {
        this.InternalExportFolder(folderName);
    }

    public override void ExportItem(Appointment item, UserStatistics statistics, Folder folder, string folderName)
    {
        // Example: entry id bytes 01 02 03 encode to "AQID", which is then combined with _userId.
        string itemKey = this.BuildItemKey(Convert.ToBase64String(item.EntryId), _userId);
        logger.Debug(StringDecoder.Resolve(-315401432), itemKey);
        if (itemKey == null)
        {
            logger.Warn(StringDecoder.Resolve(-315401461));
            return;
        }

        // An item that has a history entry is saved as already migrated, with the statistics
        // passed along, and nothing else is done.
        if (DIProvider.Resolve<IMigrationHistoryWorkerManager>().HadHistoryResult(_configuration, _userId, itemKey))
        {
            logger.Debug(StringDecoder.Resolve(-315401390), itemKey);
            ItemResult.SaveAlreadyMigratedResult(_configuration, statistics, itemKey, _userId, MessageType.Appointment, true, true, StringDecoder.Resolve(-315401328));
            return;
        }

        var appointmentResult = new ItemResultExport(_configuration, _userId);
        appointmentResult.Id = itemKey;
        appointmentResult.UserId = _userId;
        appointmentResult.DetailedType = MessageType.Appointment.ToString();
        // The result object already exists at this point, but a repeated key returns before it is
        // saved, so a duplicate leaves no second result.
        if (!replicatedItems.Add(itemKey))
            return;

        bool doExport = true;
        try
        {
            // Uses the item.Id key that GetAppointmentMessage also assigns as the record id, so an
            // appointment already in the target is not written again.
            if (!this.AppointmentExists(this.BuildItemKey(item.Id.ToString(), _userId), _userId))
            {
                _appointmentMessage = this.GetAppointmentMessage(item, _userId);

                // Do not export this item because it is out of configured export range
                if (!AppointmentFilter.CheckAppointmentDateIsInRange(_configuration, _appointmentMessage))
                {
                    // An out-of-range item returns with no result saved and no statistics change,
                    // and its key stays in replicatedItems.
                    return;
                }

                // An empty folder name maps to the main calendar, matching the calendar that
                // InternalExportFolder creates for that case.
                _appointmentMessage.CalendarName = (folderName == string.Empty) ? InternalCalendar.MAIN_CALENDAR : folderName;
                appointmentResult.Details = string.Format(StringDecoder.Resolve(-315401233), _appointmentMessage.Title);
                doExport = _appointmentMessage.Save();
                contactsCreated++;
            }
            else
            {
                // Code 201 marks an appointment whose record already exists. Because doExport is
                // still true, it is saved and counted as a success.
                appointmentResult.Code = 201;
                appointmentResult.Reason = StringDecoder.Resolve(-315401224);
            }

            if (doExport)
            {
                appointmentResult.Save(true, true);
                statistics.AppointmentExportSuccess++;
            }
        }
        catch (Exception e)
        {
            // Any exception from conversion, filtering or saving becomes a 500 result carrying the
            // exception message, and is counted as a failure.
            statistics.AppointmentExportFailure++;
            appointmentResult.Code = 500;
            appointmentResult.Reason = e.Message;
            appointmentResult.Save(true, true);
            logger.Warn(StringDecoder.Resolve(-315401255), itemKey);
        }
    }

    /// <summary>
    /// An empty folderName gives the main calendar, whose id is the import name, a resolved
    /// separator and the configured import domain. Any other name serves as both id and name.
    /// </summary>
    private void InternalExportFolder(string folderName)
    {
        InternalCalendar cal = new InternalCalendar(_configuration, _userId);
        cal.UserId = _userId;
        if (folderName == string.Empty)
        {
            cal.Id = _user.ImportName + StringDecoder.Resolve(-315407261) + _configuration.ImportDomain;
            cal.Name = InternalCalendar.MAIN_CALENDAR;
        }
        else
        {
            cal.Id = folderName;
            cal.Name = folderName;
        }

        cal.Save();
    }

    private bool AppointmentExists(string id, string userId)
    {
        InternalAppointment app = new InternalAppointment(_configuration, userId);
        app.Id = id;
        return app.Exists();
    }

    private InternalAppointment GetAppointmentMessage(Appointment appointment, string userId)
    {
        var inAppointment =
            new InternalAppointment(this._configuration, userId)
            {
                Id = this.BuildItemKey(appointment.Id.ToString(), userId),
                Title = string.IsNullOrEmpty(appointment.Subject) ? appointment.ToString() : appointment.Subject
            };

        if (appointment.Guid != null)
        {
            // A 16-byte Guid is passed in System.Guid string form; any other length is passed as
            // base64. Both go through GetCommonId with the configuration.
            if (appointment.Guid.Length == 16)
            {
                inAppointment.CommonId = InternalAppointment.GetCommonId(
                    _configuration,
                    new System.Guid(appointment.Guid).ToString());
            }
            else
            {
                inAppointment.CommonId = InternalAppointment.GetCommonId(
                    _configuration,
                    Convert.ToBase64String(appointment.Guid));
            }
        }

        // Without a sender address, both From fields are empty strings. With one, a missing sender
        // name falls back to the address.
        if (!string.IsNullOrEmpty(appointment.SenderEmailAddress))
        {
            inAppointment.FromAddress = appointment.SenderEmailAddress;
            inAppointment.FromName = string.IsNullOrEmpty(appointment.SenderName) ? inAppointment.FromAddress : appointment.SenderName;
        }
        else
        {
            inAppointment.FromName = string.Empty;
            inAppointment.FromAddress = string.Empty;
        }

        if (!string.IsNullOrEmpty(appointment.Location))
        {
            inAppointment.Location = appointment.Location;
        }

        // When Body is set, both bodies come from the item. The checks below then fill gaps, so
        // HtmlContent ends as an empty string rather than null when there is no HTML.
        if (appointment.Body != null)
        {
            inAppointment.HtmlContent = appointment.BodyHtmlText;
            inAppointment.TextContent = appointment.Body;
        }

        if (string.IsNullOrEmpty(inAppointment.TextContent) && !string.IsNullOrEmpty(appointment.Body))
        {
            inAppointment.TextContent = appointment.Body;
        }

        if (string.IsNullOrEmpty(inAppointment.HtmlContent))
        {
            inAppointment.HtmlContent = !string.IsNullOrEmpty(appointment.BodyHtmlText) ? appointment.BodyHtmlText : string.Empty;
        }

        inAppointment.AllDay = appointment.IsAllDayEvent;
        inAppointment.StartDate = appointment.StartTime;
        inAppointment.EndDate = appointment.EndTime;

        inAppointment.Private = appointment.Sensitivity == Sensitivity.Private;

        // Accepted, None, Organized and Tentative count as accepted; every other response status
        // sets Accepted to false.
        if (appointment.ResponseStatus == ResponseStatus.Accepted
            || appointment.ResponseStatus == ResponseStatus.None
            || appointment.ResponseStatus == ResponseStatus.Organized
            || appointment.ResponseStatus == ResponseStatus.Tentative)
        {
            inAppointment.Accepted = true;
        }
        else
        {
            inAppointment.Accepted = false;
        }

        if (appointment.Categories != null)
        {
            inAppointment.Categories = appointment.Categories.Select(c => new ColoredCategory { Name = c }).ToList();
        }

        // The reminder is set only when the item overrides the default reminder; the minutes are
        // cast to int.
        if (appointment.ReminderOverrideDefault)
        {
            inAppointment.Reminder = true;
            inAppointment.ReminderTime = (int)appointment.ReminderMinutesBeforeStart;
        }

        // Cc and Bcc recipients both go to the Cc list. Addresses are lowercased and a null
        // address becomes an empty string. Recipient types other than To, Cc, Bcc and Resource are
        // ignored.
        foreach (Recipient recipient in appointment.Recipients)
        {
            if ((recipient.RecipientType == RecipientType.Cc) || (recipient.RecipientType == RecipientType.Bcc))
            {
                inAppointment.AddCc(GetRecipientEmailAddress(recipient));
            }

            if (recipient.RecipientType == RecipientType.To)
            {
                inAppointment.AddTo(GetRecipientEmailAddress(recipient));
            }

            if (recipient.RecipientType == RecipientType.Resource)
            {
                inAppointment.AddResource(GetRecipientEmailAddress(recipient));
            }
        }

        // ShowBusy is true for Busy, OutOfOffice and Tentative, and false for Free and
        // WorkingElsewhere. A status not listed here leaves both fields unset.
        switch (appointment.BusyStatus)
        {
            case BusyStatus.Busy:
                inAppointment.FreeBusyType = FreeBusyType.Busy;
                inAppointment.ShowBusy = true;
                break;

            case BusyStatus.Free:
                inAppointment.FreeBusyType = FreeBusyType.Free;
                inAppointment.ShowBusy = false;
                break;

            case BusyStatus.OutOfOffice:
                inAppointment.FreeBusyType = FreeBusyType.OutOfOffice;
                inAppointment.ShowBusy = true;
                break;

            case BusyStatus.Tentative:
                inAppointment.FreeBusyType = FreeBusyType.Tentative;
                inAppointment.ShowBusy = true;
                break;

            case BusyStatus.WorkingElsewhere:
                inAppointment.FreeBusyType = FreeBusyType.WorkingElsewhere;
                inAppointment.ShowBusy = false;
                break;
        }

        if (appointment.TimeZone != null && !string.IsNullOrEmpty(appointment.TimeZone))
        {
            // Resolution order: take TimeZone as-is if it is a Windows id, otherwise look it up as
            // a display name. If that fails, fall back to the configured export time zone; if that
            // is not a Windows id either, match it against OlsonMap display names. TzId is set
            // only when the final id is a WindowsMap key.
            String winTimeZoneId = TimeZoneUtil.WindowsMap.ContainsKey(appointment.TimeZone) ? appointment.TimeZone : TimeZoneUtil.WindowsIdFromDisplay(appointment.TimeZone);
            if (winTimeZoneId == null)
            {
                winTimeZoneId = this._configuration.Exchange2007WsExportTimeZone;
                if (!TimeZoneUtil.WindowsMap.ContainsKey(winTimeZoneId))
                {
                    // As workaround, map Arbitrary Time Zones on Windows standard values
                    var tzDetail = TimeZoneUtil.OlsonMap.Values.FirstOrDefault(p => p.WindowsDisplayName.Equals(winTimeZoneId));
                    if (tzDetail != null)
                    {
                        winTimeZoneId = tzDetail.WindowsName;
                    }
                }
            }

            inAppointment.WindowsTzId = winTimeZoneId;
            if (TimeZoneUtil.WindowsMap.ContainsKey(inAppointment.WindowsTzId))
            {
                inAppointment.TzId = TimeZoneUtil.WindowsMap[inAppointment.WindowsTzId];
            }
        }

        if (appointment.IsRecurring)
        {
            // Runs only for recurring items with a non-empty recurrence blob. BuildICalRecurrence
            // receives the record after its dates and time zone have been set above.
            byte[] recuranceData = ExtendedPropertyHelper.GetReccurenceBlob(appointment);
            if (recuranceData != null && recuranceData.Length > 0)
            {
                var ewh = new ExchangeWebDavICalHelper();
                RecurrencePatternStruct recurrencePattern = new RecurrenceParser().ParseRecurrence(recuranceData);
                string icalRecurrence = ewh.BuildICalRecurrence(inAppointment, recurrencePattern, false, false);
                if (icalRecurrence != null)
                {
                    StringBuilder recurranceRule = new StringBuilder();
                    recurranceRule.Append(icalRecurrence);
                    var modifiedInstances = ExtendedPropertyHelper.GetModifiedInstances(appointment);
                    // Modified instances append two lists after the rule, each opened by a
                    // resolved prefix and joined by a resolved separator: first the modified times
                    // in GetZTime form, then a line end, then the original times. Both lists
                    // follow the same instance order, so for two instances the output is prefix M1
                    // sep M2, line end, prefix O1 sep O2.
                    if (modifiedInstances.Count > 0)
                    {
                        recurranceRule.Append(StringDecoder.Resolve(-315407253));
                        string separator = string.Empty;
                        foreach (DateTime time in modifiedInstances.Select(i => i.ModifiedDateTime))
                        {
                            recurranceRule.Append(separator);
                            recurranceRule.Append(ICalHelper.GetZTime(time));
                            separator = StringDecoder.Resolve(-315407240);
                        }

                        recurranceRule.AppendWindowsEndOfLine();
                        recurranceRule.Append(StringDecoder.Resolve(-315407296));
                        separator = string.Empty;
                        foreach (DateTime time in modifiedInstances.Select(i => i.OriginalDateTime))
                        {
                            recurranceRule.Append(separator);
                            recurranceRule.Append(ICalHelper.GetZTime(time));
                            separator = StringDecoder.Resolve(-315407240);
                        }
                    }

                    inAppointment.RecurranceRule = recurranceRule.ToString();
                    logger.Debug(StringDecoder.Resolve(-315407274), inAppointment.RecurranceRule);
                }
            }
        }

        // Add attachments
        foreach (Independentsoft.Pst.Attachment attachment in appointment.Attachments)
        {
            // Skips embedded messages and attachments without data. Each remaining attachment is
            // added as non-inline under LongFileName, and a failure is logged without stopping the
            // conversion.
            if (!attachment.Method.Equals(AttachmentMethod.EmailAttachedInMessage) && attachment.Data != null && attachment.Data.Length > 0)
            {
                try
                {
                    logger.Debug(StringDecoder.Resolve(-315407223), attachment.FileName);
                    inAppointment.Attachments.Add(new ItemAttachment
                    {
                        Content = attachment.Data,
                        FileName = attachment.LongFileName,
                        IsInline = false
                    });
                }
                catch (Exception exchangeAttachmentException)
                {
                    logger.Warn(StringDecoder.Resolve(-315407161), attachment.FileName, exchangeAttachmentException.Message);
                }
            }
        }

        return inAppointment;
    }

    private static string GetRecipientEmailAddress(Recipient recipient) => (recipient.EmailAddress ?? string.Empty).ToLowerInvariant();
}
