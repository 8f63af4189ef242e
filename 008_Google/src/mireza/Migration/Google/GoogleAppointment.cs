/*
 * Converts calendar events in both directions between the Google Calendar v3 Event model and the
 * migration's InternalAppointment. CreateInternalAppointmentV3 reads an Event and fills a new
 * InternalAppointment through the Put* helpers that take an Event. CreateAppointmentV3 builds a
 * new Event from an InternalAppointment through the overloads that take an InternalAppointment,
 * mapping addresses through mbox2domain or DomainReplacer. Each factory creates a private
 * GoogleAppointment that holds the Configuration and the object being built, so the helpers write
 * into shared instance state and can only run after that object is assigned. Attendee response
 * states travel as a numeric suffix on address strings, written on import and parsed back on
 * export.
 */
using mireza.Common;
using mireza.Migration.Core;
using mireza.Migration.Core.Enums;
using Google.Apis.Calendar.v3.Data;
using Google.GData.Client;
using Google.GData.Extensions;
using Newtonsoft.Json;
using NLog;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using DateTimeUtility = mireza.Common.DateTimeUtility;

namespace mireza.Migration.Google
{
    internal class GoogleAppointment : IGMailItem
    {
        public static string EXTENSION_ID = "migration_appointment";
        private static readonly Logger _logger = LogManager.GetLogger("Google.AppointmentConverter");
        /// <summary>
        /// Characters stripped from the sender's display name before it becomes the event
        /// organizer's DisplayName; see GetNameWithExcludedChars.
        /// </summary>
        private static readonly char[] NameExcludeChars = new[] { '.', ',', '[', ']', '<', '>', '\\', '@', ':', ';' };

        /// <summary>
        /// Backing field for EntryV3. The export helpers write to it under both names, Event and
        /// EntryV3, so both refer to the same event being built.
        /// </summary>
        private Event Event;
        private string guid;
        private InternalAppointment appointment;
        private readonly Configuration _config;

        public InternalAppointment Appointment
        {
            get => appointment;
            set => appointment = value;
        }
        public Event EntryV3
        {
            get => Event;
            set => Event = value;
        }
        /// <summary>
        /// Always returns null and discards assignments; only EntryV3 is filled by this class.
        /// </summary>
        public AbstractEntry Entry
        {
            get => null;
            set { }
        }
        /// <summary>
        /// Set to item.Id by CreateAppointmentV3 so the caller can link the built event back to the
        /// internal item.
        /// </summary>
        public string Guid
        {
            get => guid;
            set => guid = value;
        }

        /// <summary>
        /// Private, so instances come only from the two factory methods, which assign Appointment
        /// or EntryV3 before any helper that uses them runs.
        /// </summary>
        private GoogleAppointment(Configuration config)
        {
            _config = config;
        }

        /// <summary>
        /// Any address ending with the Google resource calendar domain, compared ignoring case,
        /// counts as a resource. Null or empty input logs a debug line and gives false.
        /// </summary>
        private static bool IsResourceAddress(string address)
        {
            if (string.IsNullOrEmpty(address))
            {
                _logger.Debug("IsResourceAddress: null");
                return false;
            }
            return address.EndsWith("resource.calendar.google.com", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Appends every recurrence line followed by a line break, so a two-line Recurrence gives
        /// two lines that each end in Environment.NewLine. A null or empty Recurrence gives an
        /// empty string, which the rest of the code treats as non-recurring.
        /// </summary>
        public static string GetRecurrenceRule(Event appointment)
        {
            var sb = new StringBuilder();
            if (appointment.Recurrence != null && appointment.Recurrence.Count > 0)
            {
                foreach (var r in appointment.Recurrence)
                {
                    sb.AppendLine(r);
                }
                return sb.ToString();
            }
            return string.Empty;
        }

        public static DateTime ParseStartDate(Event appointment)
        {
            return ParseDate(appointment, true);
        }

        public static DateTime ParseEndDate(Event appointment)
        {
            return ParseDate(appointment, false);
        }

        /// <summary>
        /// Prefers the all-day Date string, parsed exactly as year-month-day with the invariant
        /// culture, so it yields midnight of that day. Only when that string is empty does it fall
        /// back to DateTime. When both are missing it throws with a message naming start or end. A
        /// null Start or End is not checked and fails on access.
        /// </summary>
        private static DateTime ParseDate(Event appointment, bool isStart)
        {

            string dateStr;
            DateTime? dateTimeVal;

            if (isStart)
            {
                dateStr = appointment.Start.Date;
                dateTimeVal = appointment.Start.DateTime;
            }
            else
            {
                dateStr = appointment.End.Date;
                dateTimeVal = appointment.End.DateTime;
            }

            if (!string.IsNullOrEmpty(dateStr))
            {
                return DateTime.ParseExact(dateStr, "yyyy'-'MM'-'dd", CultureInfo.InvariantCulture);
            }

            var dateErrorMessage = string.Format("Date is not found for {0}", isStart ? "start" : "end");
            if (dateTimeVal.HasValue)
            {
                return (DateTime)dateTimeVal;
            }
            else
            {
                throw new Exception(dateErrorMessage);
            }
        }

        /// <summary>
        /// Fills a new InternalAppointment from a Google event. Order matters: PutAttendees records
        /// an attendee flagged as organizer in FromAddress, so the sender block below only fills
        /// the sender when no such attendee exists.
        /// </summary>
        public static InternalAppointment CreateInternalAppointmentV3(Configuration config, Event gItem, string userId, string userEmail, string calendarName, string messageId, string legacyId)
        {
            var c = new GoogleAppointment(config);

            // Migrate the appointment item
            c.Appointment = new InternalAppointment(config, userEmail)
            {
                CalendarName = calendarName,
                UserId = userEmail,
                Id = userId,
                MessageId = gItem.Id,
                LegacyId = legacyId,
                Accepted = "accepted".Equals(gItem.Status)
            };

            if (gItem.Summary != null)
            {
                c.Appointment.Title = gItem.Summary;
            }

            if (gItem.HangoutLink != null && config.GoogleExportMigrateHangoutLinks)
            {
                c.Appointment.HangoutLink = gItem.HangoutLink;
            }

            // Attach common uid
            if (!string.IsNullOrEmpty(gItem.ICalUID))
            {
                // When ICalUID is empty, this method leaves CommonId unset.
                c.Appointment.CommonId = InternalAppointment.GetCommonId(config, gItem.ICalUID);
            }

            // Attach message.
            if (gItem.Description != null)
            {
                c.Appointment.TextContent = StringUtil.StripHtmlAgility(gItem.Description);
            }

            // Store values
            c.PutAppointmentReminder(gItem);
            c.PutAppointmentTime(gItem);
            c.PutAppointmentLocation(gItem);
            c.PutAppointmentPrivacy(gItem);
            c.PutAttendees(gItem);


            // Migrate sender
            if (string.IsNullOrEmpty(c.Appointment.FromAddress) && gItem.Organizer != null && !string.IsNullOrEmpty(gItem.Organizer.Email))
            {
                // Outside a GoogleApps import, an organizer on the self domain is replaced by the
                // migrating user's own address and no display name is copied. Otherwise the
                // organizer's address, and its name when present, are kept.
                if (!IsV3NativeMigration(config.MigrationPlatformImport) && gItem.Organizer.Email.EndsWith(MigrationTag.SELF_DOMAIN))
                {
                    c.Appointment.FromAddress = userEmail;
                }
                else
                {
                    c.Appointment.FromAddress = gItem.Organizer.Email;
                    if (!string.IsNullOrEmpty(gItem.Organizer.DisplayName))
                    {
                        c.Appointment.FromName = gItem.Organizer.DisplayName;
                    }
                }
            }

            // An appointment the user owns that has no To or Cc recipients is marked as not a
            // meeting.
            if (c.Appointment.IsOwner && !CheckForOtherOrganizers(c.Appointment))
            {
                c.Appointment.ExchangeIsMeeting = false;
            }
            return c.Appointment;
        }

        /// <summary>
        /// True when there is at least one To or Cc recipient; the resource list is not counted.
        /// </summary>
        private static bool CheckForOtherOrganizers(InternalAppointment appointment)
        {
            return appointment.ToList.Count > 0 || appointment.CcList.Count > 0;
        }

        /// <summary>
        /// Builds a new Google event from an InternalAppointment. PutFromAddress runs first so the
        /// organizer is already in Attendees when PutAttendees and PutRecipients check for
        /// duplicates. PutRecipients runs after PutAttendees so the migrating user is only added
        /// when no earlier step has listed them.
        /// </summary>
        public static GoogleAppointment CreateAppointmentV3(Configuration config, UserConfiguration user, InternalAppointment item, string currentUserKey, string windowsTimeZone, bool UseV3PrivateEvents, Dictionary<string, string> mbox2domain)
        {
            _logger.Debug("Starting CreateAppointment with: " + item.Id);

            var c = new GoogleAppointment(config);

            c.EntryV3 = new Event();

            // The existing common id becomes the iCal UID unless it is empty or equals the
            // configured prefix value on its own. In those cases a fresh GUID is used, so repeated
            // exports of such an item get different UIDs.
            if (!string.IsNullOrEmpty(item.CommonId) && !config.AppointmentCommonUidPrefixValue.Equals(item.CommonId))
            {
                c.EntryV3.ICalUID = item.CommonId;
            }
            else
            {
                // System.Guid is written out in full because, inside this class, Guid names the
                // property.
                c.EntryV3.ICalUID = System.Guid.NewGuid().ToString();
            }

            c.EntryV3.Attendees = new List<EventAttendee>();

            // Figure out From info
            c.PutFromAddress(item, mbox2domain);
            // When a subject tag is configured it is appended after a space; an empty tag leaves
            // the title unchanged.
            c.EntryV3.Summary = item.Title + (!string.IsNullOrEmpty(config.AppointmentSubjectTag) ? " " + config.AppointmentSubjectTag : string.Empty);

            // HTML content wins over text content, and both pass through StripHtmlAgility. When
            // both are empty the description starts empty.
            var txtContent = string.Empty;
            if (!string.IsNullOrEmpty(item.HtmlContent))
            {
                txtContent = StringUtil.StripHtmlAgility(item.HtmlContent);
            }
            else if (!string.IsNullOrEmpty(item.TextContent))
            {
                txtContent = StringUtil.StripHtmlAgility(item.TextContent);
            }

            // The hangout link goes after one blank line. A line break is added first only when
            // the text does not already end with one, then another line break, then the labeled
            // link and a final line break. With empty text, the description therefore begins with
            // two line breaks.
            if (!string.IsNullOrEmpty(item.HangoutLink))
            {
                if (!txtContent.EndsWith(Environment.NewLine))
                {
                    txtContent += Environment.NewLine;
                }
                txtContent += Environment.NewLine;
                txtContent += "Hangout Link: " + item.HangoutLink;
                txtContent = txtContent + Environment.NewLine;
            }

            c.EntryV3.Description = txtContent;

            c.PutAppointmentTime(item, windowsTimeZone);
            c.PutAppointmentPrivacy(item);
            if (!string.IsNullOrEmpty(item.Location))
            {
                c.EntryV3.Location = item.Location;
            }
            c.PutAttendees(item, mbox2domain);

           
            // Set Recipient
            PutRecipients(config, item, currentUserKey, c);
            c.PutAppointmentReminder(item);

            // Store keys.
            c.Guid = item.Id;

            // Colors are set only when GoogleColoredCategories is on, and only from the first
            // category. A positive ColorIndex goes through ColorMapper and is skipped when it maps
            // to null. A zero or negative index instead takes an id derived from the hash code of
            // the category name.
            if (config.GoogleColoredCategories)
            {
                if (item.Categories != null && item.Categories.Count > 0)
                {
                    var cat = item.Categories[0].ColorIndex;
                    if (cat > 0)
                    {
                        var color = ColorMapper.GetGoogleColor(cat);
                        if (color != null)
                        {
                            c.EntryV3.ColorId = color;
                        }
                    }
                    else
                    {
                        c.EntryV3.ColorId = ((item.Categories[0].Name.GetHashCode() & 10) + 1).ToString();
                    }
                }
            }

            // Needed for message ID based delta sync
            c.EntryV3.ExtendedProperties = new Event.ExtendedPropertiesData()
            {
                Private__ = new Dictionary<string, string>
                {
                    { "emailMigrationAppointmentId", item.Id }
                }
            };

            // The event is serialized only when debug logging is enabled, so that cost is not paid
            // otherwise.
            if (_logger.IsDebugEnabled)
            {
                _logger.Debug("Calendar Item Saved", JsonConvert.SerializeObject(c.EntryV3));
            }
            return c;
        }

        /// <summary>
        /// Adds the migrating user as an accepted attendee. The address is currentUserKey when
        /// given, otherwise one derived from item.UserId for export. Nothing is added when that
        /// exact address is already an attendee (case-sensitive match), when a self-domain key
        /// equals the organizer's email, or when item.CheckDefaultRecipient returns true for it.
        /// </summary>
        private static void PutRecipients(Configuration config, InternalAppointment item, string currentUserKey, GoogleAppointment appointment)
        {
            string recipient = currentUserKey != null ? currentUserKey : GoogleAddressUtil.GetEmail(item.UserId, config, Direction.Export);

            if (appointment.EntryV3.Attendees.Any(p => p.Email == recipient))
            {
                return;
            }

            if (!string.IsNullOrEmpty(currentUserKey) && currentUserKey.EndsWith(MigrationTag.SELF_DOMAIN))
            {
                if (!string.IsNullOrEmpty(appointment.EntryV3.Organizer?.Email) && string.Equals(appointment.EntryV3.Organizer.Email, currentUserKey))
                {
                    return;
                }
            }

            if (currentUserKey != null)
            {
                // With a key, the URL-decoded form is checked but the raw key is stored, and its
                // resource flag is computed. The derived address in the else branch is always
                // added as a non-resource.
                if (!item.CheckDefaultRecipient(System.Web.HttpUtility.UrlDecode(recipient)))
                {
                    appointment.EntryV3.Attendees.Add(new EventAttendee()
                    {
                        Email = recipient,
                        ResponseStatus = "accepted",
                        Resource = IsResourceAddress(recipient)
                    });
                }
            }
            else if (!item.CheckDefaultRecipient(recipient))
            {
                appointment.EntryV3.Attendees.Add(new EventAttendee()
                {
                    Email = recipient,
                    ResponseStatus = "accepted",
                    Resource = false
                });
            }
        }

        /// <summary>
        /// Builds a GData Who entry with the organizer relation for the given address. Its status
        /// is set to accepted only when ForceAppointmentAcceptance is on and is left unset
        /// otherwise.
        /// </summary>
        private static Who GetOrganizer(Configuration cfg, string legacyEmailAddress)
        {
            Who newEntry = new Who();
            newEntry.Email = legacyEmailAddress;
            newEntry.Rel = "http://schemas.google.com/g/2005#event.organizer";
            if (cfg.ForceAppointmentAcceptance)
            {
                newEntry.Attendee_Status = new Who.AttendeeStatus();
                newEntry.Attendee_Status.Value = "accepted";
            }
            return newEntry;
        }

        /// <summary>
        /// Returns false as soon as FromAddress ends with one of the configured domains, each
        /// trimmed and compared ignoring case. An empty FromAddress, a null or empty domain list,
        /// or no match all give true.
        /// </summary>
        private static bool IsInternalAppointment(Configuration config, InternalAppointment item)
        {
            if (!string.IsNullOrEmpty(item.FromAddress) && config.InternalAppointmentDomains != null && config.InternalAppointmentDomains.Count > 0)
            {
                foreach (var safeFrom in config.InternalAppointmentDomains)
                {
                    if (item.FromAddress.EndsWith(safeFrom.Trim(), StringComparison.InvariantCultureIgnoreCase))
                        return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Sets the event organizer from item.FromAddress. Self-domain addresses must be found in
        /// mbox2domain, or the method returns without setting an organizer; other addresses go
        /// through domain replacement. An address that fails IsValidEmail after mapping is dropped.
        /// </summary>
        private void PutFromAddress(InternalAppointment item, Dictionary<string, string> mbox2domain)
        {
            if (string.IsNullOrEmpty(item.FromAddress))
            {
                return;
            }
            string fromAddress = item.FromAddress;
            if (fromAddress.EndsWith(MigrationTag.SELF_DOMAIN))
            {
                if (mbox2domain.ContainsKey(fromAddress))
                {
                    _logger.Trace($"({fromAddress}) was found in self-domain map");
                    fromAddress = mbox2domain[fromAddress];
                }
                else
                {
                    _logger.Trace($"ignore missing address: ({fromAddress}) was not found in self-domain map");
                    return;
                }
            }
            else
            {
                // Apply domain flattening.
                DomainReplacer.ReplaceDomainAddreses(ref fromAddress, DomainReplacementType.EmailAddress, _config);
            }
            if (StringUtil.IsValidEmail(fromAddress))
            {
                EntryV3.Organizer = new Event.OrganizerData()
                {
                    Email = fromAddress,
                    DisplayName = string.IsNullOrEmpty(item.FromName) ? null : GetNameWithExcludedChars(item)
                };
                // This tests the mapped address, so a self-domain sender that mbox2domain maps to
                // an outside address is also added as an attendee. The duplicate check ignores
                // case, so an address differing only in case is not added twice.
                if (!fromAddress.EndsWith(MigrationTag.SELF_DOMAIN))
                {
                    if (!EntryV3.Attendees.Any(p => fromAddress.Equals(p.Email, StringComparison.OrdinalIgnoreCase)))
                    {
                        EntryV3.Attendees.Add(new EventAttendee()
                        {
                            Email = fromAddress,
                            ResponseStatus = "accepted",
                            Resource = IsResourceAddress(fromAddress)
                        });
                    }
                }
            }
        }

        /// <summary>
        /// Removes every character in NameExcludeChars from FromName. The caller checks FromName
        /// for null or empty before calling.
        /// </summary>
        private static string GetNameWithExcludedChars(InternalAppointment item) => item.FromName.ReplaceAll(GoogleAppointment.NameExcludeChars, string.Empty);

        /// <summary>
        /// Copies Google attendees into the appointment's To list as lowercased addresses with a
        /// response-code suffix. Invalid addresses are skipped, and self-domain addresses are
        /// skipped unless the import platform is GoogleApps. An attendee flagged as organizer
        /// becomes FromAddress, plus FromName when it has a display name, and is not added to To. A
        /// later organizer attendee overwrites an earlier one.
        /// </summary>
        private void PutAttendees(Event gItem)
        {
            if (gItem.Attendees != null && gItem.Attendees.Count > 0)
            {
                foreach (var a in gItem.Attendees)
                {
                    if (a.Email != null && StringUtil.IsValidEmail(a.Email))
                    {
                        if (IsV3NativeMigration(_config.MigrationPlatformImport) || !a.Email.EndsWith(MigrationTag.SELF_DOMAIN))
                        {
                            string attendee = a.Email.ToLowerInvariant();
                            if (a.Organizer.HasValue)
                            {
                                if (a.Organizer.Value)
                                {
                                    Appointment.FromAddress = attendee;
                                    if (string.IsNullOrEmpty(a.DisplayName))
                                    {
                                        continue;
                                    }

                                    Appointment.FromName = a.DisplayName;
                                    continue;
                                }
                            }

                            // The codes match GetResponseStatusByNumber: accepted 0, declined 1,
                            // needsAction 2, tentative 3. A null status counts as needsAction,
                            // while any other unrecognized status leaves the address without a
                            // suffix.
                            if (a.ResponseStatus != null)
                            {
                                if ("accepted".Equals(a.ResponseStatus))
                                {
                                    attendee += MigrationTag.ATTENDEE_RESPONSE_TYPE_SEPERATOR + 0;
                                }
                                else if ("declined".Equals(a.ResponseStatus))
                                {
                                    attendee += MigrationTag.ATTENDEE_RESPONSE_TYPE_SEPERATOR + 1;
                                }
                                else if ("needsAction".Equals(a.ResponseStatus))
                                {
                                    attendee += MigrationTag.ATTENDEE_RESPONSE_TYPE_SEPERATOR + 2;
                                }
                                else if ("tentative".Equals(a.ResponseStatus))
                                {
                                    attendee += MigrationTag.ATTENDEE_RESPONSE_TYPE_SEPERATOR + 3;
                                }
                            }
                            else
                            {
                                attendee += MigrationTag.ATTENDEE_RESPONSE_TYPE_SEPERATOR + 2;
                            }
                            Appointment.AddTo(attendee);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Adds one recipient string as a Google attendee. The text after the last ':' is read as a
        /// response code unless ForceAppointmentAcceptance is on, in which case every status is
        /// accepted. With no colon, or nothing after it, the status defaults to accepted under that
        /// setting and to needsAction otherwise.
        /// </summary>
        private void AttachAttendeeToRecipients(string recipientEmail, Dictionary<string, string> mbox2domain)
        {
            string recipientAddress = recipientEmail;
            string responseStatus = _config.ForceAppointmentAcceptance ? "accepted" : "needsAction";
            if (string.IsNullOrEmpty(recipientAddress))
            {
                return;
            }

            int i = recipientAddress.LastIndexOf(':');
            // For a value ending in ':3', the status becomes tentative and the address is
            // everything before the colon. A trailing ':' with nothing after it is cut off, and
            // the default status is kept.
            if (i > -1)
            {
                if (i < recipientAddress.Length - 1)
                {
                    responseStatus = _config.ForceAppointmentAcceptance ? "accepted" : GetResponseStatusByNumber(recipientAddress.Substring(i + 1));
                }
                recipientAddress = recipientAddress.Substring(0, i);
            }
            
            // Apply domain flattening.
            if (recipientAddress.EndsWith(MigrationTag.SELF_DOMAIN))
            {
                if (mbox2domain.ContainsKey(recipientAddress))
                {
                    _logger.Trace($"ignore missing address: ({recipientAddress}) was found in self-domain map");
                    recipientAddress = mbox2domain[recipientAddress];
                }
                else
                {
                    _logger.Trace($"ignore missing address: ({recipientAddress}) was not found in self-domain map");
                    return;
                }
            }
            else
            {
                DomainReplacer.ReplaceDomainAddreses(ref recipientAddress, DomainReplacementType.EmailAddress, _config);
            }
            // Invalid emails and addresses already present (ignoring case) are not added, so a
            // person listed in both To and Cc appears once.
            if (!IsValidAttendee(recipientAddress))
            {
                return;
            }
            if (EntryV3.Attendees.Any(p=>recipientAddress.Equals(p.Email, StringComparison.OrdinalIgnoreCase)))
            {
                return;
            }
            EntryV3.Attendees.Add(new EventAttendee()
            {
                Email = recipientAddress,
                ResponseStatus = responseStatus,
                Resource = IsResourceAddress(recipientAddress)
            });
        }

        /// <summary>
        /// Passes To, then resource, then Cc entries to AttachAttendeeToRecipients. An entry is
        /// only processed while Attendees holds fewer than MaxAppointmentAttendees minus one, which
        /// keeps one slot free. With a maximum of 50, at most 49 attendees exist after this loop,
        /// and PutRecipients can then add the user as the 50th.
        /// </summary>
        private void PutAttendees(InternalAppointment item, Dictionary<string, string> mbox2domain)
        {
            List<string> recipients = item.ToList;
            recipients.AddRange(item.ResourceList);
            recipients.AddRange(item.CcList);
            foreach (string recipientAddress in recipients)
            {
                if (EntryV3.Attendees.Count < _config.MaxAppointmentAttendees - 1)
                {
                    AttachAttendeeToRecipients(recipientAddress, mbox2domain);
                }
            }
        }

        /// <summary>
        /// Rejects null, empty or malformed addresses, and addresses already present, the last
        /// compared ignoring case.
        /// </summary>
        private bool IsValidAttendee(string recepientAddress)
        {
            if (string.IsNullOrEmpty(recepientAddress) || !StringUtil.IsValidEmail(recepientAddress)
                || EntryV3.Attendees.FirstOrDefault(p=>recepientAddress.Equals(p.Email, StringComparison.OrdinalIgnoreCase)) != null)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Maps a response number to a Google status: 0 accepted, 1 declined, 2 needsAction, 3
        /// tentative, and any other integer, such as 7, to accepted. Text that is not an integer,
        /// such as 'x', gives needsAction.
        /// </summary>
        private static string GetResponseStatusByNumber(string responseNumber)
        {
            int responseType = 2;
            if (int.TryParse(responseNumber, out responseType))
            {
                if  (responseType == 0)
                {
                    return "accepted";
                }
                else if  (responseType == 1)
                {
                   return "declined";
                }
                else if ( responseType == 2)
                {
                    return "needsAction";
                }
                else if  (responseType == 3)
                {
                    return "tentative";
                }
                else
                {
                    return "accepted";
                }
            }
            else
            {
                return "needsAction";
            }
        }

        /// <summary>
        /// Only the exact visibility 'private' marks the appointment private; 'confidential',
        /// 'public', 'default' or null leave it not private.
        /// </summary>
        private void PutAppointmentPrivacy(Event gItem)
        {
            Appointment.Private = "private".Equals(gItem.Visibility);
        }

        /// <summary>
        /// A configured privacy mode overrides the item. Only Default, or a value not listed,
        /// follows the item's Private flag, and false then maps to public rather than leaving
        /// visibility unset.
        /// </summary>
        private void PutAppointmentPrivacy(InternalAppointment internalItem)
        {
            switch (_config.AppointmentPrivacy)
            {
                case AppointmentPrivacy.PublicDomain:
                    Event.Visibility = "public";
                    break;
                case AppointmentPrivacy.Confidential:
                    Event.Visibility = "confidential";
                    break;
                case AppointmentPrivacy.Private:
                    Event.Visibility = "private";
                    break;
                case AppointmentPrivacy.Default:
                default:
                    // Honor the original entry's privacy
                    if (internalItem.Private)
                    {
                        Event.Visibility = "private";
                    }
                    else
                    {
                        Event.Visibility = "public";
                    }
                    break;
            }
        }

        /// <summary>
        /// Fills the time fields from the Google event. AllDay depends on Start.Date being present,
        /// matching the date-string branch of ParseDate. The Windows zone id is set only when the
        /// start zone is a key in TimeZoneUtil.OlsonMap; the end zone is stored but not mapped.
        /// </summary>
        private void PutAppointmentTime(Event gItem)
        {
            Appointment.RecurranceRule = GetRecurrenceRule(gItem);
            Appointment.StartDate = ParseStartDate(gItem);
            Appointment.TzId = gItem.Start.TimeZone ?? string.Empty;
            Appointment.EndDate = ParseEndDate(gItem);
            Appointment.EndTzId = gItem.End.TimeZone ?? string.Empty;
            Appointment.AllDay = !string.IsNullOrEmpty(gItem.Start.Date);
            if (!string.IsNullOrEmpty(Appointment.TzId) && TimeZoneUtil.OlsonMap.ContainsKey(Appointment.TzId))
            {
                Appointment.WindowsTzId = TimeZoneUtil.OlsonMap[Appointment.TzId].WindowsName;
            }

            // A missing or 'opaque' transparency means busy; any other value, such as
            // 'transparent', means free.
            if (string.IsNullOrEmpty(gItem.Transparency) || "opaque".Equals(gItem.Transparency))
            {
                Appointment.ShowBusy = true;
                Appointment.FreeBusyType = FreeBusyType.Busy;
            }
            else
            {
                Appointment.ShowBusy = false;
                Appointment.FreeBusyType = FreeBusyType.Free;
            }
        }

        /// <summary>
        /// Writes start, end, recurrence and transparency to the event. For all-day items
        /// DateTimeRaw is null and Date holds a year-month-day string; otherwise the RFC 3339 form
        /// of the date and time is used. TimeZone is filled only for recurring items, because
        /// GetOlsonTzIdForAppointment returns null for the rest.
        /// </summary>
        private void PutAppointmentTime(InternalAppointment item, string windowsTimeZone)
        {
            Event.Start = new EventDateTime
            {
                DateTimeRaw = item.AllDay ? null : DateTimeUtility.GetRFC3339String(item.StartDate),
                TimeZone = GetOlsonTzIdForAppointment(item, windowsTimeZone, true)
            };

            if (item.AllDay)
            {
                Event.Start.Date = GetStartOrEndDateString(item.StartDate, windowsTimeZone);
            }

            Event.End = new EventDateTime
            {
                DateTimeRaw = item.AllDay ? null : DateTimeUtility.GetRFC3339String(item.EndDate),
                TimeZone = GetOlsonTzIdForAppointment(item, windowsTimeZone, false)
            };

            if (item.AllDay)
            {
                Event.End.Date = GetStartOrEndDateString(item.EndDate, windowsTimeZone);
            }

            if (!string.IsNullOrEmpty(item.RecurranceRule))
            {
                // The rule is split into non-empty lines, the entries in RecurrenceValuesToRemove
                // are taken out through ICalHelper.RemoveRange, and only lines for the four listed
                // tags are kept in Recurrence.
                var linesToConsole = item.RecurranceRule.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);

                linesToConsole = ICalHelper.RemoveRange(linesToConsole, MigrationTag.RecurrenceValuesToRemove);

                Event.Recurrence = ICalHelper.GetItems(linesToConsole, new[] {
                    MigrationTag.RecurrenceISCalStartTag,
                    MigrationTag.RecurrenceISCalRepeatRule,
                    MigrationTag.RecurrenceISCalEndTag,
                    MigrationTag.RecurrenceISCalExcludedDateTag });
            }

            // ShowBusy true gives opaque and false gives transparent, mirroring the mapping the
            // Event overload applies on import.
            Event.Transparency = item.ShowBusy ? "opaque" : "transparent";
        }

        /// <summary>
        /// Returns the date as year-month-day. A value at exactly midnight is returned as it is.
        /// Otherwise, when the passed id is a key in OlsonMap, the date is first converted to that
        /// entry's Windows zone, so a time late or early in the day can land on a different
        /// calendar date. Without a map entry the unconverted date is used.
        /// </summary>
        private string GetStartOrEndDateString(DateTime date, string windowTzId)
        {
            var s = date.ToString("yyyy'-'MM'-'dd");
            if (date.TimeOfDay.Ticks == 0)
            {
                return s;
            }
            if (!TimeZoneUtil.OlsonMap.ContainsKey(windowTzId))
            {
                return s;
            }
            var tzd = TimeZoneUtil.OlsonMap[windowTzId];
            return DateTimeUtility.ConvertTime(date, tzd.WindowsName).ToString("yyyy'-'MM'-'dd");
        }

        /// <summary>
        /// Picks the zone name for a recurring event. The start uses TzId; the end uses EndTzId,
        /// falling back to TzId. When that name is not a key in OlsonMap, the value of the start
        /// tag in the recurrence text is tried, and failing that the passed windowTzId is returned
        /// without checking it.
        /// </summary>
        private static string GetOlsonTzIdForAppointment(InternalAppointment item, string windowTzId, bool isStart)
        {
            // Don't need anything else for non-recurring
            if (string.IsNullOrEmpty(item.RecurranceRule))
            {
                return null;
            }

            string tzId = null;
            if (isStart)
            {
                tzId = item.TzId;
            }
            else
            {
                tzId = string.IsNullOrEmpty(item.EndTzId) ? item.TzId : item.EndTzId;
            }
            if (string.IsNullOrEmpty(tzId) || !TimeZoneUtil.OlsonMap.ContainsKey(tzId))
            {
                // Try to get it from the recurrence
                string recurranceTzId = ICalHelper.GetICalItemValue(item.RecurranceRule.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries),
                    MigrationTag.RecurrenceISCalStartTag);

                if (!string.IsNullOrEmpty(recurranceTzId) && TimeZoneUtil.OlsonMap.ContainsKey(recurranceTzId))
                {
                    return recurranceTzId;
                }
                else
                {
                    return windowTzId;
                }
            }
            return TimeZoneUtil.OlsonMap.ContainsKey(tzId) ? tzId : windowTzId;
        }

        /// <summary>
        /// A null location leaves the appointment's Location untouched.
        /// </summary>
        private void PutAppointmentLocation(Event entryV3)
        {
            if (entryV3.Location != null)
            {
                Appointment.Location = entryV3.Location;
            }
        }

        /// <summary>
        /// Reads reminders from the event. With UseDefault true, the appointment gets a 10-minute
        /// reminder and any overrides are ignored. Otherwise the first override sets ReminderTime,
        /// and every override, including that first one, is added to ExtraReminders; a missing
        /// minutes value becomes 10. With neither, nothing changes.
        /// </summary>
        private void PutAppointmentReminder(Event appointment)
        {
            if (appointment.Reminders == null)
            {
                return;
            }

            if (appointment.Reminders.UseDefault.HasValue && appointment.Reminders.UseDefault.Value)
            {
                Appointment.Reminder = true;
                Appointment.ReminderTime = 10;
            }
            else if (appointment.Reminders.Overrides != null && appointment.Reminders.Overrides.Count > 0)
            {
                Appointment.Reminder = true;
                Appointment.ReminderTime = appointment.Reminders.Overrides[0].Minutes ?? 10;

                // Add any extra reminders to appointment.ExtraReminders
                foreach (var reminder in appointment.Reminders.Overrides)
                {
                    Appointment.ExtraReminders.Add(new Alarm()
                    {
                        AlarmMinutes = reminder.Minutes ?? 10,
                        AlarmType = reminder.Method
                    });
                }
            }
        }

        /// <summary>
        /// Writes reminders only when Reminder is on and ReminderTime is positive; otherwise
        /// Reminders stays unset. When extra reminders exist they become explicit overrides and
        /// ReminderTime itself is not written; when none exist the calendar default is used.
        /// </summary>
        private void PutAppointmentReminder(InternalAppointment appointment)
        {
            if (appointment.Reminder && appointment.ReminderTime > 0)
            {
                if (appointment.ExtraReminders != null && appointment.ExtraReminders.Count > 0)
                {
                    // Any value whose magnitude is 40320 or more becomes 40320, so 50000 and
                    // -50000 both give 40320, while -30 passes through unchanged.
                    EntryV3.Reminders = new Event.RemindersData()
                    {
                        UseDefault = false,
                        Overrides = appointment.ExtraReminders.Select(r => new EventReminder()
                        {
                            Method = r.AlarmType,
                            Minutes = Math.Abs(r.AlarmMinutes) >=  40320 ? 40320 : r.AlarmMinutes // 4 weeks max offset
                        }).ToList()
                    };
                }
                else
                {
                    EntryV3.Reminders = new Event.RemindersData()
                    {
                        UseDefault = true
                    };
                }
            }
        }

        /// <summary>
        /// Only a GoogleApps import counts as native. On import this keeps self-domain attendees
        /// and organizers as they are instead of skipping or replacing them.
        /// </summary>
        private static bool IsV3NativeMigration(MigrationPlatformImport platform)
        {
            return platform == MigrationPlatformImport.GoogleApps;
        }
    }
}
