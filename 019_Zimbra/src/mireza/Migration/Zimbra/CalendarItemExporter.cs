/*
 * Turns one Zimbra calendar item into an InternalAppointment for migration. Initialize must run
 * first: it stores the service and creates AppointmentMessage under the given message id. When
 * eventIndex is 0, CanMigrate downloads the item, splits its iCalendar data into one ZimbraItem
 * per event and folds them into the first appointment. Any other index makes it parse only the
 * content of the item it was built with. FetchAppointmentItems tries a MIME download with
 * attachments and falls back to a second download path, and ParseAppointment applies the date
 * filter and ownership rule for both routes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using mireza.Migration.Core;
using mireza.Migration.Zimbra;

namespace mireza.Migration.Zimbra
{
    internal sealed class CalendarItemExporter : ExporterItemBase, IMessageMigrator
    {
        // Fields
        private static readonly NLog.Logger Logger = NLog.LogManager.GetLogger("ZimbraAppointment");
        /// <summary>
        /// Set only when FetchAppointmentItems takes the MIME route on this instance.
        /// ParseAppointment copies these into the appointment when present, so on the fallback
        /// route it stays null.
        /// </summary>
        private List<ItemAttachment> attachments;
        private mireza.Migration.Zimbra.ZimbraService service;
        /// <summary>
        /// Events split from the downloaded content, one per event returned by ParseICalEvents.
        /// CanMigrate fills it when eventIndex is 0; SetItems can also inject it.
        /// </summary>
        private List<ZimbraItem> items;
        private ZimbraUser zimbraUser;
        /// <summary>
        /// Zero means this exporter downloads and merges every event of the item. Any other value
        /// means it parses only its own item's content and tags CommonId with the index.
        /// </summary>
        private readonly int eventIndex;
        /// <summary>
        /// Set when the item has several events but the first carries no recurrence rule, so the
        /// others cannot be folded in as exceptions of one series. CanMigrate then returns false.
        /// </summary>
        private bool recurrenceUnresolved;

        // Methods
        public CalendarItemExporter(Configuration configuration, ZimbraItem item, ZimbraUser zimbraUser, UserConfiguration userConfiguration, ZimbraFolder folder, ZimbraRestClient restClient, int eventIndex) : base(configuration, item, userConfiguration, folder, restClient)
        {
            this.zimbraUser = zimbraUser;
            this.eventIndex = eventIndex;
        }

        internal List<ZimbraItem> GetItems()
        {
            return this.items;
        }

        internal void SetItems(List<ZimbraItem> items)
        {
            this.items = items;
        }

        public bool IsRecurrenceUnresolved()
        {
            return this.recurrenceUnresolved;
        }

        /// <summary>
        /// Must be called before CanMigrate, which dereferences AppointmentMessage and, through
        /// FetchAppointmentItems, the stored service.
        /// </summary>
        public void Initialize(mireza.Migration.Zimbra.ZimbraService service, string messageId)
        {
            this.service = service;
            this.MessageType = MessageType.Appointment;
            this.AppointmentMessage = new InternalAppointment(base._configuration, this._userId) {
                Id = messageId,
                MessageId = messageId,
                UserId = this._userId
            };
            this._messageId = messageId;
        }

        public bool CanMigrate(UserStatistics statistics)
        {
            Logger.Debug("Starting Appointments->IterateID(" + _messageId);
            // The default calendar folder maps to the main calendar; any other folder keeps its
            // own name as the target calendar.
            this.AppointmentMessage.CalendarName = aue.FolderType == BasicFolderType.Calendar ? InternalCalendar.MAIN_CALENDAR : aue.Name;
            try
            {
                // Example: an item holding three events yields three items. The first is parsed
                // fully into AppointmentMessage, and the second and third only contribute
                // exception text.
                if (eventIndex == 0)
                {
                    items = FetchAppointmentItems();
                    var first = true;
                    foreach (ZimbraItem info in this.items)
                    {
                        // Only the first event writes into AppointmentMessage. Later events get a
                        // throwaway appointment, so parsing them cannot overwrite the main one's
                        // fields.
                        var parser = new ICalParser(base._configuration, base._user, first ? AppointmentMessage : new InternalAppointment(_configuration,_userId), _messageId);
                        if (!first)
                        {
                            var exceptionText = parser.ParseRecurrenceExceptions(info.Content);
                            if (!string.IsNullOrEmpty(exceptionText))
                            {
                                // Exception text is appended as-is to the rule from the first
                                // event, so item order decides the order of the fragments.
                                AppointmentMessage.RecurranceRule = AppointmentMessage.RecurranceRule + exceptionText;
                            }
                        }
                        else
                        {
                            if (!ParseAppointment(parser, info.Content))
                            {
                                return false;
                            }
                            // Checked right after the first event, before any later event is
                            // looked at.
                            if ((items.Count > 1) && string.IsNullOrEmpty(AppointmentMessage.RecurranceRule))
                            {
                                recurrenceUnresolved = true;
                                return false;
                            }
                        }
                        first = false;
                    }
                    return true;
                }
                // Non-zero index: the constructor's item content is parsed directly, with no
                // download or splitting.
                var info2 = new ICalParser(base._configuration, base._user, AppointmentMessage, _messageId);
                var info3 = ParseAppointment(info2, this.aud.Content);
                // The suffix keeps split events apart: CommonId "abc" with eventIndex 2 becomes
                // "abc_-_2".
                AppointmentMessage.CommonId = AppointmentMessage.CommonId + "_-_" + eventIndex;
                return info3;
            }
            catch (Exception exception)
            {
                // Logged and rethrown, so failures reach the caller as exceptions, while a false
                // result still means a filtered or unparseable appointment.
                Logger.Warn("Encountered issue while constructing appointment objects for  " + _messageId + ", Reason:" + exception.Message);
                throw;
            }
        }

        /// <summary>
        /// Returns false when parsing fails or the configured date range excludes the appointment;
        /// in those cases attachments and IsOwner are left untouched.
        /// </summary>
        private bool ParseAppointment(ICalParser parser, string content)
        {
            if (!parser.ParseICalEvent(content))
            {
                return false;
            }
            if (!(AppointmentFilter.CheckAppointmentDateIsInRange(_configuration, AppointmentMessage)))
            {
                return false;
            }
            if (attachments != null)
            {
                foreach (var attachment in attachments)
                {
                    AppointmentMessage.Attachments.Add(attachment);
                }
            }
            // The user counts as owner when there is no organizer address, when the lowercased
            // address is among the user's mail addresses, or when it equals the export user name
            // ignoring case.
            AppointmentMessage.IsOwner = string.IsNullOrEmpty(AppointmentMessage.FromAddress) || zimbraUser.MailAddresses.Contains(AppointmentMessage.FromAddress.ToLowerInvariant()) || zimbraUser.ExportUserName.Equals(AppointmentMessage.FromAddress, StringComparison.OrdinalIgnoreCase);
            return true;
        }

        /// <summary>
        /// Throws ZimbraExporterException when neither route yields content, and rethrows failures
        /// of the fallback download. Failures of the invite check and of the MIME route are only
        /// logged.
        /// </summary>
        public List<ZimbraItem> FetchAppointmentItems()
        {
            string content = null;
            bool hasInvite = false;
            try
            {
                // Only the presence of an invt element in the returned XML matters; the loop stops
                // at the first one.
                foreach (var element in XDocument.Parse(service.GetMailboxSize(mireza.Migration.Zimbra.ZimbraSoap.GetSoapUrl(this._configuration, this._configuration.ZimbraServerAddress), this.aud.Id)).Descendants(ZimbraFolder.ZimbraNamespace + "invt"))
                {
                    hasInvite = true;
                    break;
                }
            }
            catch (Exception exception)
            {
                Logger.Warn("Failed to iterate over the appointment content to check if it is a MIME message for " + _messageId + ", Reason:" + exception.Message + ".  Will retry using legacy process");
            }
            if (hasInvite)
            {
                try
                {
                    // Failures here are logged. If content is still empty afterwards, the fallback
                    // below runs.
                    var info = MimeUtils.GetMimeObject(auk(1));
                    content = MimeUtils.GetAppointmentContent(info);
                    if (string.IsNullOrEmpty(content))
                    {
                        throw new ZimbraExporterException("No appointment was found in the mime data");
                    }
                    Logger.Trace("Appointment content:" + Environment.NewLine + content);
                    this.attachments = MimeUtils.GetAttachments(info);
                }
                catch (Exception exception2)
                {
                    Logger.Warn("Failed to parse potential MIME formatted appointment " + _messageId + ", Reason:" + exception2.Message + ".  Will retry using legacy process");
                }
            }
            if (string.IsNullOrEmpty(content))
            {
                try
                {
                    // Fallback download, used when no invite was found or the MIME route produced
                    // no content.
                    content = auj(null);
                    Logger.Trace("Appointment content:" + Environment.NewLine + content);
                }
                catch (Exception exception3)
                {
                    Logger.Warn("Encountered issue while downloading appointment MIME for " + _messageId + ", Reason:" + exception3.Message);
                    throw;
                }
            }
            if (string.IsNullOrEmpty(content))
            {
                throw new ZimbraExporterException("Unable to download the appointment due to missing MIME content.");
            }
            return this.SplitEvents(content);
        }

        /// <summary>
        /// Each parsed event becomes a copy of the source item's metadata with its own content and
        /// a numbered Id: Id "123" gives "123_Event1", "123_Event2". Uid stays shared across all
        /// copies, and no events give an empty list.
        /// </summary>
        private List<ZimbraItem> SplitEvents(string content)
        {
            var info = new ICalParser();
            var collection = new List<ZimbraItem>();
            var events = info.ParseICalEvents(content);
            var idSuffix = string.Empty;
            var eventNumber = 1;
            foreach (var @event in events)
            {
                idSuffix = "_Event" + eventNumber++;
                collection.Add(new ZimbraItem { 
                    Date = aud.Date,
                    Id = aud.Id + idSuffix,
                    IsRead = aud.IsRead,
                    MessageType = aud.MessageType,
                    Subject = aud.Subject,
                    Tags = aud.Tags,
                    Uid = aud.Uid,
                    Content = @event.Content
                });
            }
            return collection;
        }

        /// <summary>
        /// These explicit interface members forward to the base class unchanged.
        /// </summary>
        bool IMessageMigrator.ShouldSkip(string id)
        {
            return base.ItemHasBeenProcessed(id);
        }

        bool IMessageMigrator.Save(UserStatistics statistics, bool force)
        {
            return base.Save(statistics, force);
        }

        string IMessageMigrator.GetDisplayName()
        {
            return base.GetItemDetails();
        }

        long IMessageMigrator.OriginalSize
        {
            get { return base.OriginalSize; }
        }

        string IMessageMigrator.MessageId
        {
            get
            {
                return base.MessageId;
            }
        }
    }
}
