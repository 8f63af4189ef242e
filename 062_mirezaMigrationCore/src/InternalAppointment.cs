/*
 * Calendar appointment record that extends the repeating-item base with recipient lists,
 * conference and Exchange-related fields, task-style status fields and extra reminders. AddTo,
 * AddCc and AddResource lowercase each address and skip duplicates. CheckDefaultRecipient then
 * prefix-matches a recipient against the To and Cc lists. Clone copies the object and gives the
 * copy its own To and Cc lists. Save writes a JSON dump when trace logging is on, then hands off
 * to the base save.
 */
using System;
using System.Collections.Generic;
using mireza.Common;
using JetBrains.Annotations;
using Microsoft.Graph;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;

namespace mireza.Migration.Core
{
    public class InternalAppointment : InternalRepeatingItem, ICloneable, IRepeatingItem, IHasAttachments
    {
        public const string CtsCalendarId = "CTSCALID";

        [NotNull]
        public static string GetCommonId([NotNull] Configuration configuration, string id)
        {
            // With the prefix option on, the configured prefix is prepended even to a null id,
            // because concatenation treats null as empty. For example, prefix "X-" and id "42"
            // give "X-42". With the option off, a null id becomes an empty string.
            if (configuration.AppointmentCommonUidPrefix)
            {
                return (configuration.AppointmentCommonUidPrefixValue + id);
            }

            return id ?? string.Empty;
        }

        /// <summary>
        /// Integer codes for an attendee's response status, numbered from 0 to 3.
        /// </summary>
        public const int StatusAccepted = 0;
        public const int StatusDeclined = 1;
        public const int StatusInvited = 2;
        public const int StatusTentative = 3;
        public const int MaxRecurrenceLength = 4096;

        public InternalAppointment([NotNull] Configuration configuration, [CanBeNull] string userId) : base(configuration, userId)
        {
        }

        public object Clone()
        {
            // MemberwiseClone shares every reference field. Only ToList and CcList are replaced
            // with copies, so ResourceList, ExtraReminders and ConferenceData stay shared with the
            // original.
            InternalAppointment returnValue = (InternalAppointment)this.MemberwiseClone();
            returnValue.ToList = new List<string>(this.ToList);
            returnValue.CcList = new List<string>(this.CcList);
            return returnValue;
        }

        [NotNull]
        public List<string> ToList { get; set; } = new List<string>();

        [NotNull]
        public List<string> CcList { get; set; } = new List<string>();

        [NotNull]
        public List<string> ResourceList { get; set; } = new List<string>();

        // Integration to exchange migration fields for future use
        [NotNull]
        public string ExchangeCleanGlobalObjectId { get; set; } = string.Empty;

        [NotNull]
        public bool ExchangeIsMeeting { get; set; } = true;

        [NotNull]
        public bool ExchangeIsInvitesSent { get; set; } = true;

        // Who are we sending it to
        public void AddResource([NotNull] string to)
        {
            // Null or empty input is ignored. The address is lowercased with the invariant culture
            // before the Contains check, so entries that differ only in case are not added twice.
            if (!string.IsNullOrEmpty(to))
            {
                to = to.ToLowerInvariant();

                if (!this.ResourceList.Contains(to))
                {
                    this.ResourceList.Add(to);
                }
            }
        }

        // Who are we sending it to
        public void AddTo([NotNull] string to)
        {
            if (!string.IsNullOrEmpty(to))
            {
                // Follows the same lowercase-then-deduplicate rule as AddResource, but targets
                // ToList.
                to = to.ToLowerInvariant();

                if (!this.ToList.Contains(to))
                {
                    this.ToList.Add(to);
                }
            }
        }

        // Who is copied
        public void AddCc([NotNull] string cc)
        {
            if (!string.IsNullOrEmpty(cc))
            {
                // Lowercasing first makes "AB" and "ab" count as the same Cc entry.
                cc = cc.ToLowerInvariant();

                if (!this.CcList.Contains(cc))
                {
                    this.CcList.Add(cc);
                }
            }
        }

        /// <summary>
        /// Returns true when any To or Cc entry starts with the lowercased recipient; for example,
        /// "AB" matches a stored "abc". ResourceList is not searched, and an empty or null
        /// recipient always gives false.
        /// </summary>
        public bool CheckDefaultRecipient(string recipient)
        {
            if (!string.IsNullOrEmpty(recipient))
            {
                recipient = recipient.ToLower(System.Globalization.CultureInfo.InvariantCulture);

                foreach (var address in this.ToList)
                {
                    if (address.StartsWith(recipient))
                    {
                        return true;
                    }
                }

                foreach (var address in this.CcList)
                {
                    if (address.StartsWith(recipient))
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        // Exception Detail
        [NotNull]
        public string Exception { get; set; } = string.Empty;

        [NotNull]
        public string HangoutLink { get; set; } = string.Empty;

        // Conference Details
        [AllowNull(true)]
        public InternalConferenceData ConferenceData { get; set; }

        // Who is the sender
        [NotNull]
        public string FromName { get; set; } = string.Empty;

        public double Duration { get; set; } = 0;

        // ReSharper disable once InconsistentNaming
#pragma warning disable CA1720 // Identifier contains type name
        [NotNull]
        public string MessageId { get; set; } = string.Empty;
#pragma warning restore CA1720 // Identifier contains type name
        // Reminders
        [NotNull]
        public List<Alarm> ExtraReminders { get; set; } = new List<Alarm>();

        /// <summary>
        /// PercentageComplete, Status and CompletedDate carry the NotPersistable attribute, unlike
        /// the other properties of this class.
        /// </summary>
        [NotNull]
        [NotPersistable]
        public double PercentageComplete { get; set; }

        [NotNull]
        [NotPersistable]
        public TaskStatus Status { get; set; }

        [NotNull]
        [NotPersistable]
        public DateTime CompletedDate
        {
            get;
            set;
        } = DateTime.MinValue;
        [NotNull]
        public string ExchangeMessageDeliveryTime
        {
            get;
            set;
        } = string.Empty;

        // ReSharper disable once InconsistentNaming
        [NotNull]
        public string ExchangeClientSubmitTime
        {
            get;
            set;
        } = string.Empty;

        // ReSharper disable once InconsistentNaming
        [NotNull]
        public string ExchangeMessageFlags
        {
            get;
            set;
        } = string.Empty;

        [NotNull]
        public string LegacyId
        {
            get;
            set;
        } = string.Empty;

        /// <summary>
        /// Within this class, the logger is used only by the trace dump in Save.
        /// </summary>
        private static readonly NLog.Logger Logger = NLog.LogManager.GetLogger("InternalAppointment");

        [NotNull]
        public string CalendarSourceId
        {
            get;
            set;
        } = string.Empty;

        public override bool Save()
        {
            if (Logger.IsTraceEnabled)
            {
                // The serialization cost is paid only when trace is enabled.
                // ExcludeContentContractResolver decides which members appear in the dump.
                Logger.Trace("Save dump: {0}", JsonConvert.SerializeObject(this, new JsonSerializerSettings()
                {
                    ContractResolver = new ExcludeContentContractResolver()
                }));
            }
            return base.Save();
        }
    }
}
