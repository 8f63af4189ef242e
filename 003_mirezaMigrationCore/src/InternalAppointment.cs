/*
 * Holds an appointment's recipients, Exchange metadata, reminders, duration and related ids while
 * it is migrated, and persists it through the inherited storage accessor. Callers fill the To, Cc
 * and resource lists through AddTo, AddCc and AddResource, which normalize and deduplicate
 * entries. CheckDefaultRecipient then prefix-matches a recipient against the To and Cc lists.
 * Clone gives the copy its own To and Cc lists but leaves every other reference shared. Save
 * writes the object as JSON to the trace log when tracing is on, then hands it to the parent's
 * Save.
 */
using mireza.Common;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using NLog;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;

namespace mireza.Migration.Core
{
    /// <summary>
    /// Implement an event item
    /// </summary>
    [SuppressMessage("TypeDesign", "CA1063:Implement IDisposable Correctly", Justification = "Needs to be implemented")]
    public class InternalAppointment : InternalRepeatingItem
    {

        public const string CtsCalendarId = "CTSCALID";
        public const int StatusAccepted = 0;
        public const int StatusDeclined = 1;
        public const int StatusInvited = 2;
        public const int StatusTentative = 3;
        public const int MaxRecurrenceLength = 4096;
        /// <summary>
        /// Shared by all instances; only Save writes to it, and only at trace level.
        /// </summary>
        private static readonly Logger _logger = LogManager.GetLogger(nameof(InternalAppointment));

        private double _duration = 0;    // to keep track of duration of the appointment
        private double _percentageComplete = 0;
        private List<string> _toList = new List<string>();
        private List<string> _ccList = new List<string>();
        private List<string> _resourceList = new List<string>();
        private string _exchangeCleanGlobalObjectId = string.Empty;   // outlook calendaring specific id
        private bool _exchangeIsMeeting = true;
        private bool _exchangeIsInvitesSent = true;
        private string _exceptions = string.Empty;
        private string _hangoutLink = string.Empty;
        private string _fromName = string.Empty;
        private string _messageId = string.Empty;
        private List<Alarm> _extraReminders = new List<Alarm>();
        private TaskStatus _status = TaskStatus.None;
        private DateTime _completedDate;
        private string _exchangeMessageDeliveryTime = string.Empty;
        private string _exchangeClientSubmitTime = string.Empty;
        private string _exchangeMessageFlags = string.Empty;
        private string _legacyId = string.Empty;

        /// <summary>
        /// Create
        /// </summary>
        /// <param name="configuration"></param>
        /// <param name="userId"></param>
        public InternalAppointment(Configuration configuration, string userId) : base(configuration, userId)
        {
        }

        /// <summary>
        /// When AppointmentCommonUidPrefix is on, AppointmentCommonUidPrefixValue is put in front
        /// of the id, so prefix "X-" with id "abc" gives "X-abc". A null id then yields the prefix
        /// alone, because string concatenation treats null as empty. When the flag is off, a null
        /// id becomes an empty string.
        /// </summary>
        public static string GetCommonId(Configuration configuration, string id)
        {
            if (configuration.AppointmentCommonUidPrefix)
            {
                return configuration.AppointmentCommonUidPrefixValue + id;
            }
            return id ?? string.Empty;
        }

        /// <summary>
        /// Clone this instance
        /// </summary>
        /// <returns></returns>
        public new object Clone()
        {
            // MemberwiseClone is shallow, so every field, including ResourceList and
            // ExtraReminders, still points at the original's objects. Only the two lists replaced
            // below are independent.
            InternalAppointment newInstance = (InternalAppointment)MemberwiseClone();

            // Copying throws ArgumentNullException if ToList or CcList was set to null. The
            // strings themselves are shared, which is harmless because strings are immutable.
            newInstance.ToList = new List<string>(ToList);
            newInstance.CcList = new List<string>(CcList);
            return newInstance;
        }

        /// <summary>
        /// Default dispose method
        /// </summary>
        public new void Dispose() { }

        /// <summary>
        /// To List/Recipients, users and groups from TO: field
        /// </summary>
        public List<string> ToList
        {
            get => _toList;
            set => _toList = value;
        }

        /// <summary>
        /// CC List
        /// </summary>
        public List<string> CcList
        {
            get => _ccList;
            set => _ccList = value;
        }

        /// <summary>
        /// Special resource list
        /// </summary>
        public List<string> ResourceList
        {
            get => _resourceList;
            set => _resourceList = value;
        }

        /// <summary>
        /// Outlook calendaring specific id
        /// </summary>
        public string ExchangeCleanGlobalObjectId
        {
            get => _exchangeCleanGlobalObjectId;
            set => _exchangeCleanGlobalObjectId = value;
        }

        /// <summary>
        /// Exchange is meeting value
        /// </summary>
        public bool ExchangeIsMeeting
        {
            get => _exchangeIsMeeting;
            set => _exchangeIsMeeting = value;
        }

        /// <summary>
        /// Exchange is invites sent value
        /// </summary>
        public bool ExchangeIsInvitesSent
        {
            get => _exchangeIsInvitesSent;
            set => _exchangeIsInvitesSent = value;
        }

        public void AddResource(string to)
        {
            if (!string.IsNullOrEmpty(to))
            {
                to = to.ToLowerInvariant();
                if (!ResourceList.Contains(to))
                {
                    ResourceList.Add(to);
                }
            }
        }

        public void AddTo(string to)
        {
            if (!string.IsNullOrEmpty(to))
            {
                to = to.ToLowerInvariant();
                if (!ToList.Contains(to))
                {
                    ToList.Add(to);
                }
            }
        }

        public void AddCc(string cc)
        {
            if (!string.IsNullOrEmpty(cc))
            {
                cc = cc.ToLowerInvariant();
                if (!CcList.Contains(cc))
                {
                    CcList.Add(cc);
                }
            }
        }

        /// <summary>
        /// TO is at the starting point user or group
        /// </summary>
        /// <param name="recipient"></param>
        /// <returns></returns>
        public bool CheckDefaultRecipient(string recipient)
        {
            if (!string.IsNullOrEmpty(recipient))
            {
                // Only the argument is lower-cased and stored entries are compared as they are.
                // Entries added through AddTo or AddCc therefore match, while uppercase entries
                // set through the ToList or CcList setters may not.
                recipient = recipient.ToLower(CultureInfo.InvariantCulture);
                foreach (string item in ToList)
                {
                    // This is a prefix match, not equality: "room" matches "room-101@…" and also
                    // "roommate@…". StartsWith(string) uses the current culture's comparison.
                    if (item.StartsWith(recipient))
                    {
                        return true;
                    }
                }

                // Cc entries are checked only after no To entry matched, and the first match in
                // either list returns true.
                foreach (string item in CcList)
                {
                    if (item.StartsWith(recipient))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Exception
        /// </summary>
        public string Exception
        {
            get => _exceptions;
            set => _exceptions = value;
        }

        /// <summary>
        /// Hangout link
        /// </summary>
        public string HangoutLink
        {
            get => _hangoutLink;
            set => _hangoutLink = value;
        }

        /// <summary>
        /// From name aka organizer
        /// </summary>
        public string FromName
        {
            get => _fromName;
            set => _fromName = value;
        }

        /// <summary>
        /// Duration of the appointment
        /// </summary>
        public double Duration
        {
            get => _duration;
            set => _duration = value;
        }

        /// <summary>
        /// MessageId or iCalUId
        /// </summary>
        public string MessageId
        {
            get => _messageId;
            set => _messageId = value;
        }

        /// <summary>
        /// Extra reminders
        /// </summary>
        public List<Alarm> ExtraReminders
        {
            get => _extraReminders;
            set => _extraReminders = value;
        }

        /// <summary>
        /// PercentageComplete, Status and CompletedDate are the only properties in this class
        /// marked NotPersistable.
        /// </summary>
        [NotPersistable]
        public double PercentageComplete { get => _percentageComplete; set => _percentageComplete = value; }

        /// <summary>
        /// Exchange status needed for meeting responses
        /// </summary>
        [NotPersistable]
        public TaskStatus Status
        {
            get => _status;
            set => _status = value;
        }

        /// <summary>
        /// DateTime on which the meeting was last updated or cancelled.  Currently required only for Exchange
        /// </summary>
        [NotPersistable]
        public DateTime CompletedDate
        {
            get => _completedDate;
            set => _completedDate = value;
        }

        public string ExchangeMessageDeliveryTime
        {
            get => _exchangeMessageDeliveryTime;
            set => _exchangeMessageDeliveryTime = value;
        }

        public string ExchangeClientSubmitTime
        {
            get => _exchangeClientSubmitTime;
            set => _exchangeClientSubmitTime = value;
        }

        public string ExchangeMessageFlags
        {
            get => _exchangeMessageFlags;
            set => _exchangeMessageFlags = value;
        }

        public string LegacyId { get => _legacyId; set => _legacyId = value; }

        public override bool Save()
        {
            if (_logger.IsTraceEnabled)
            {
                // The whole object is serialized only when tracing is enabled, so the cost is paid
                // only then. IgnoreIsSpecifiedMembers makes Json.NET drop its XxxSpecified
                // convention, so every property is written whatever such companion members hold.
                _logger.Trace("Saving appointment {event}", JsonConvert.SerializeObject(this, new JsonSerializerSettings()
                {
                    ContractResolver = new DefaultContractResolver() { IgnoreIsSpecifiedMembers = true }
                }));
            }
            // Persistence itself is left to the parent class's Save.
            return base.Save();
        }

    }
}
